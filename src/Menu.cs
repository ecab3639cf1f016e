/*
 * Holds one list of menu entries with a single highlighted index, turns direction and select input
 * into changes to the highlighted entry, and draws the list centred on screen. Each Menu_item
 * carries the fields of every entry kind, and eType decides which of them GetItemText turns into
 * the shown line. Navigation skips disabled entries and never goes above the leading text entries.
 * Volume changes reach the game's audio at once, while other value changes are read back by the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Xbox360Game2
{
    /// <summary>
    /// One menu entry; only the fields that match eType matter, for example iVolume for volume
    /// entries and multiItems with iCurrMultiItem for multi-choice entries.
    /// </summary>
    class Menu_item
    {
        public MenuType eType;
        public menu_IDs ID;
        public string label;
        public int iVolume;
        public bool bState;
        /// <summary>
        /// Left null by Menu.addMultiItem; the caller must fill it before the entry is drawn or
        /// changed, since both index into it.
        /// </summary>
        public List<string> multiItems;
        public int iCurrMultiItem;
        /// <summary>
        /// Set after a left, right or select change to a multi-choice entry so a held input changes
        /// it only once; Menu.clearInput resets it.
        /// </summary>
        public bool bInputLastFrame;
        /// <summary>
        /// Disabled entries are skipped by selectPrevious and selectNext but still take their row
        /// when drawn.
        /// </summary>
        public bool bEnabled;
        /// <summary>
        /// When false, a disabled entry is drawn in the normal grey instead of being ghosted.
        /// </summary>
        public bool bAllowGhosting;

        public float fSpaceAbove;

        public string szTempNameChange;
        /// <summary>
        /// Seconds left to show szTempNameChange instead of the label; GetItemText counts it down
        /// each time the entry is drawn.
        /// </summary>
        public float fTempNameChange;

        public Menu_item()
        {
            bEnabled = true;
            bAllowGhosting = true;
            fSpaceAbove = 0.0f;
            fTempNameChange = 0.0f;
        }
    }

    /// <summary>
    /// Ordered list of entries with one highlighted index; callers build it with the add methods
    /// and then drive it once per update with the select and input methods.
    /// </summary>
    class Menu
    {
        List<Menu_item> items;
        /// <summary>
        /// Index of the highlighted entry; methods that index items with it throw on an empty menu.
        /// </summary>
        int currentItem;
        /// <summary>
        /// Counts addText calls; selectPrevious stops at this index, which matches the first
        /// selectable entry only when text entries are added first.
        /// </summary>
        int m_iFirstSelectableItem;

        public Menu()
        {
            items = new List<Menu_item>();
            currentItem = 0;
            m_iFirstSelectableItem = 0;
        }

        public menu_IDs getSelected()
        {
            Game1.GetApp().PlaySound("MenuSelect");

            return items[currentItem].ID;
        }

        /// <summary>
        /// Linear search that returns the first entry with the ID, or null if none matches, so
        /// duplicate IDs resolve to the earliest entry.
        /// </summary>
        public Menu_item getItemByID(menu_IDs eID)
        {
            int iCount = items.Count();
            for (int i = 0; i < iCount; i++)
            {
                if (items[i].ID == eID)
                {
                    return items[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Highlights the first entry with the ID without checking bEnabled; an unknown ID leaves
        /// the highlight unchanged.
        /// </summary>
        public void selectItemByID(menu_IDs eID)
        {
            int iCount = items.Count();
            for (int i = 0; i < iCount; i++)
            {
                if (items[i].ID == eID)
                {
                    currentItem = i;
                    return;
                }
            }
        }

        public void enableItem(menu_IDs eID, bool bEnable)
        {
            Menu_item item = getItemByID(eID);
            if (item == null)
            {
                return;
            }

            item.bEnabled = bEnable;
        }

        public Menu_item getSelectedItem()
        {
            return items[currentItem];
        }

        public bool toggleSelected()
        {
            items[currentItem].bState = !items[currentItem].bState;
            return items[currentItem].bState;
        }

        /// <summary>
        /// Returns the new entry so the caller can set fields such as fSpaceAbove or bEnabled.
        /// </summary>
        public Menu_item addItem(string text, menu_IDs newID)
        {
            Menu_item item = new Menu_item();
            item.eType = MenuType.MENU_TYPE_NORMAL;
            item.ID = newID;
            item.label = text;
            items.Add(item);

            return item;
        }

        public void addText(string text, menu_IDs newID)
        {
            Menu_item item = new Menu_item();
            item.eType = MenuType.MENU_TYPE_TEXT_UNSELECTABLE;
            item.ID = newID;
            item.label = text;
            items.Add(item);

            m_iFirstSelectableItem++;

            // When the highlight sits on the text entry just added, move it to the next slot; in
            // an empty menu it goes from 0 to 1, so the next entry added starts highlighted.
            if (currentItem == (items.Count - 1))
            {
                currentItem++;
            }
        }

        public void addVolumeItem(string text, menu_IDs newID, int iCurrVal)
        {
            Menu_item item = new Menu_item();
            item.eType = MenuType.MENU_TYPE_VOLUME;
            item.ID = newID;
            item.label = text;
            item.iVolume = iCurrVal;
            items.Add(item);
        }
        
        public void addOnOffItem(string text, menu_IDs newID, bool bCurrVal)
        {
            Menu_item item = new Menu_item();
            item.eType = MenuType.MENU_TYPE_ON_OFF;
            item.ID = newID;
            item.label = text;
            item.bState = bCurrVal;
            items.Add(item);
        }

        /// <summary>
        /// The caller assigns the option list and may set iCurrMultiItem afterwards.
        /// </summary>
        public Menu_item addMultiItem(string text, menu_IDs newID)
        {
            Menu_item item = new Menu_item();
            item.eType = MenuType.MENU_TYPE_MULTI;
            item.ID = newID;
            item.label = text;
            item.iCurrMultiItem = 0;
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Scans toward the first selectable index for the nearest enabled entry; if none is found
        /// the highlight stays and no sound plays.
        /// </summary>
        public void selectPrevious()
        {
            for (int i = currentItem-1; i >= m_iFirstSelectableItem; i--)
            {
                if (items[i].bEnabled)
                {
                    currentItem = i;
                    Game1.GetApp().PlaySound("MenuMove");
                    return;
                }
            }
        }

        /// <summary>
        /// Scans toward the end for the nearest enabled entry; past the last enabled entry it does
        /// nothing, so the list does not wrap.
        /// </summary>
        public void selectNext()
        {
            for (int i = currentItem + 1; i < items.Count; i++)
            {
                if (items[i].bEnabled)
                {
                    currentItem = i;
                    Game1.GetApp().PlaySound("MenuMove");
                    return;
                }
            }
        }

        /// <summary>
        /// Draws each entry as a centred line, starting at the vertical middle of the viewport and
        /// moving down; the shared sprite batch must already be begun.
        /// </summary>
        public void draw(GameTime gameTime)
        {
            int count = items.Count;
            Viewport size = Game1.GetApp().GetGDM().GraphicsDevice.Viewport;

            Vector2 cursor = new Vector2(size.Width/2, 
                                         Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height / 2);

            for (int i = 0; i < count; i++)
            {
                Menu_item item = items[i];
                // Grey for ordinary entries; the highlight check comes first, so a highlighted
                // disabled entry is still drawn red.
                Color color = new Color(146, 146, 146);
                Color black = Color.Black;

                string text = GetItemText(item, gameTime);

                // if the option is highlighted, give it a unique color
                // plus indicators
                if (i == currentItem)
                {
                    color = Color.Red;
                    text = "> " + text + " <";
                }
                // if the item is disabled we either don't show it, or show it greyed out
                else if (!item.bEnabled && item.bAllowGhosting)
                {
                    // Ghosting zeroes every channel of the text colour and lowers the shadow's
                    // alpha to 40.
                    color.R = 0;
                    color.G = 0;
                    color.B = 0;
                    color.A = 0;
                    black.A = 40;
                }

                // measure string to center it
                Vector2 textSize = Game1.GetApp().GetGlobalFontScale() * Game1.GetApp().DDFont().MeasureString(text);
                // Centres the scaled width, markers included; a 1280-wide viewport and 200-pixel
                // text give X = 640 - 100 = 540.
                cursor.X = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width/2 - textSize.X/2;
                cursor.Y += item.fSpaceAbove;

                // draw shadow
                Vector2 shadow = cursor;
                // The shadow sits 2 pixels right and down and is drawn first, so the text covers
                // it.
                shadow.X += 2;
                shadow.Y += 2;
                Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), text, shadow, black, 0,
                                                           Vector2.Zero, Game1.GetApp().GetGlobalFontScale(),
                                                           SpriteEffects.None, 0.5f);

                // draw text
                Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), text, cursor, color, 0, 
                                                           Vector2.Zero, Game1.GetApp().GetGlobalFontScale(), 
                                                           SpriteEffects.None, 0.5f);

                // Row height is 55 pixels times the global font scale, so a scale of 0.5 gives
                // 27.5-pixel rows.
                cursor.Y += 55 * Game1.GetApp().GetGlobalFontScale();
            }
        }

        /// <summary>
        /// Normal and text entries show the label or an active temporary name; the other kinds
        /// append ': ' and their value, such as 'music volume: 50'.
        /// </summary>
        string GetItemText(Menu_item item, GameTime gameTime)
        {
            switch (item.eType)
            {
                default:
                    // check for temp name changes
                    if (item.fTempNameChange > 0.0f)
                    {
                        // Counts down only while drawn, by each frame's elapsed time; 2.0 seconds
                        // at 60 frames a second lasts about 120 frames.
                        item.fTempNameChange -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        return item.szTempNameChange;
                    }

                    return item.label;

                case MenuType.MENU_TYPE_ON_OFF:
                    string sText = item.label;
                    sText += ": ";
                    if (item.bState)
                    {
                        sText += "on";
                    }
                    else
                    {
                        sText += "off";
                    }

                    return sText;

                case MenuType.MENU_TYPE_VOLUME:
                    string txt = item.label;
                    txt += ": ";
                    txt += item.iVolume;

                    return txt;

                case MenuType.MENU_TYPE_MULTI:
                    string szFinal = item.label;
                    szFinal += ": ";
                    szFinal += item.multiItems[item.iCurrMultiItem];

                    return szFinal;
            }
        }

        /// <summary>
        /// Resets the highlighted entry's once-per-press flag so its next left, right or select is
        /// accepted.
        /// </summary>
        public void clearInput()
        {
            items[currentItem].bInputLastFrame = false;
        }

        /// <summary>
        /// Volume entries drop by one on every call with no press gating; multi-choice entries step
        /// back once per press and stop at the first option.
        /// </summary>
        public void inputLeft()
        {
            if (MenuType.MENU_TYPE_VOLUME == items[currentItem].eType)
            {
                items[currentItem].iVolume--;
                if (items[currentItem].iVolume < 0)
                {
                    items[currentItem].iVolume = 0;
                }

                // update the sound engine
                if (menu_IDs.menu_music == items[currentItem].ID)
                {
                    Game1.GetApp().SetMusicVol(items[currentItem].iVolume);
                }
                else if (menu_IDs.menu_SFX == items[currentItem].ID)
                {
                    Game1.GetApp().SetSoundVol(items[currentItem].iVolume);
                }
            }
            else if (MenuType.MENU_TYPE_MULTI == items[currentItem].eType)
            {
                if (!(items[currentItem].bInputLastFrame))
                {
                    items[currentItem].iCurrMultiItem--;
                    if (items[currentItem].iCurrMultiItem < 0)
                    {
                        items[currentItem].iCurrMultiItem = 0;
                    }
                    items[currentItem].bInputLastFrame = true;
                }
            }
        }

        /// <summary>
        /// Mirror of inputLeft: volume is capped at 100, and multi-choice entries stop at the last
        /// option, count - 1.
        /// </summary>
        public void inputRight()
        {
            if (MenuType.MENU_TYPE_VOLUME == items[currentItem].eType)
            {
                items[currentItem].iVolume++;
                if (items[currentItem].iVolume > 100)
                {
                    items[currentItem].iVolume = 100;
                }

                // update the sound engine
                if (menu_IDs.menu_music == items[currentItem].ID)
                {
                    Game1.GetApp().SetMusicVol(items[currentItem].iVolume);
                }
                else if (menu_IDs.menu_SFX == items[currentItem].ID)
                {
                    Game1.GetApp().SetSoundVol(items[currentItem].iVolume);
                }
            }
            else if (MenuType.MENU_TYPE_MULTI == items[currentItem].eType)
            {
                if (!(items[currentItem].bInputLastFrame))
                {
                    int count = items[currentItem].multiItems.Count();
                    items[currentItem].iCurrMultiItem++;
                    if (items[currentItem].iCurrMultiItem >= count)
                    {
                        items[currentItem].iCurrMultiItem = count - 1;
                    }

                    items[currentItem].bInputLastFrame = true;
                }
            }    
        }

        /// <summary>
        /// Select cycles a multi-choice entry forward and wraps: with three options, index 2
        /// becomes 3, equal to the count, so it resets to 0.
        /// </summary>
        public void inputSelect()
        {
            if (MenuType.MENU_TYPE_MULTI == items[currentItem].eType)
            {
                if (!(items[currentItem].bInputLastFrame))
                {
                    int count = items[currentItem].multiItems.Count();
                    items[currentItem].iCurrMultiItem++;
                    if (items[currentItem].iCurrMultiItem >= count)
                    {
                        items[currentItem].iCurrMultiItem = 0;
                    }

                    items[currentItem].bInputLastFrame = true;
                }
            }   
        }
    }
}
