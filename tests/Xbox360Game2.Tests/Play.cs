using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

// Every test drives one real game, and the game keeps itself and the keyboard in statics.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Xbox360Game2.Tests
{
    /// <summary>
    /// Runs a real Game1 as Program.Main does, one frame at a time, and presses keys the way a
    /// player would. Each instance starts like a new process of the game.
    /// </summary>
    sealed class Play : IDisposable
    {
        public const string SaveContainer = "QuadaFen", SaveFile = "ObnoRel.sav";

        public readonly Game1 Game;

        public Play(bool keepSave = false)
        {
            if (!keepSave)
                DeleteSave();
            typeof(Menu_system).GetField("s_bFirstTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            Guide.IsTrialMode = true;
            // MonoGame closes the audio device when a game is disposed but keeps its flag set.
            FieldInfo audio = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            audio.SetValue(null, Enum.ToObject(audio.FieldType, 0));
            Game = new Game1();
            Frame();
        }

        public StateMachine Fsm { get { return Game.GetFSM(); } }
        public BaseGameState State { get { return Fsm.getState(); } }

        public void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>Runs frames until the condition holds or the time is up; returns the condition.</summary>
        public bool Until(Func<bool> condition, double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    return false;
                Frame();
            }
            return true;
        }

        public void Seconds(double seconds)
        {
            Until(() => false, seconds);
        }

        public void Hold(params Keys[] keys)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
        }

        /// <summary>Presses and releases each key in turn.</summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                Hold(key);
                Frame(2);
                Hold();
                Frame(2);
            }
        }

        /// <summary>Skips the logo and waits for the title, as a player pressing Escape.</summary>
        public void ToTitle()
        {
            Press(Keys.Escape);
            Until(() => State == Fsm.TitleState, 5);
            Frame(2);
        }

        /// <summary>Past the logo and the press-start row, to the main menu.</summary>
        public void ToMainMenu()
        {
            ToTitle();
            Press(Keys.Space);
        }

        public Menu_system MenuSystem
        {
            get
            {
                if (State == Fsm.MainState)
                    return Get<Menu_system>(Fsm.MainState, "m_PauseMenu");
                return Get<Menu_system>(Fsm.TitleState, "m_theMenu");
            }
        }

        public Menu Menu { get { return Get<Menu>(MenuSystem, "currentMenu"); } }
        public Menu_item Selected { get { return Menu.getSelectedItem(); } }

        /// <summary>Moves the cursor down, or else up, to the row and selects it.</summary>
        public void Choose(menu_IDs id)
        {
            for (int i = 0; i < 8 && Selected.ID != id; i++)
                Press(Keys.Down);
            for (int i = 0; i < 8 && Selected.ID != id; i++)
                Press(Keys.Up);
            Xunit.Assert.Equal(id, Selected.ID);
            Press(Keys.Space);
        }

        /// <summary>From the title's press-start row to a match with the stored setup.</summary>
        public void BeginMatch()
        {
            ToMainMenu();
            Choose(menu_IDs.menu_start);
            Choose(menu_IDs.menu_go);
            Until(() => State == Fsm.MainState, 2);
        }

        public T Main<T>(string field)
        {
            return Get<T>(Fsm.MainState, field);
        }

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        public static void Set(object owner, string field, object value)
        {
            owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(owner, value);
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(owner, args);
        }

        public static void DeleteSave()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(Path.Combine(SaveContainer, SaveFile)))
                    store.DeleteFile(Path.Combine(SaveContainer, SaveFile));
            }
        }

        public static Game1.SaveGameData ReadSave()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(Path.Combine(SaveContainer, SaveFile), FileMode.Open))
            {
                return (Game1.SaveGameData)new XmlSerializer(typeof(Game1.SaveGameData)).Deserialize(stream);
            }
        }

        /// <summary>A save as the game writes it, with the given version and music volume.</summary>
        public static void WriteSave(int version, int musicVol)
        {
            Game1.SaveGameData data = new Game1.SaveGameData();
            data.iVersion = version;
            data.iMusicVol = musicVol;
            data.iSoundVol = 100;
            data.bVibration = true;
            data.xScreenDimUnit = Microsoft.Xna.Framework.Vector2.One;
            data.iAISelection = 1;
            data.iScoreSelection = 1;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(SaveContainer);
                using (Stream stream = store.CreateFile(Path.Combine(SaveContainer, SaveFile)))
                    new XmlSerializer(typeof(Game1.SaveGameData)).Serialize(stream, data);
            }
        }

        public void Dispose()
        {
            Hold();
            MediaPlayer.Stop();
            Game.Dispose();
        }
    }
}
