/*
 * Defines how a menu item behaves (a plain entry, a volume setting, an on/off switch, a multiple
 * choice or unselectable text) and gives every item an ID across the main, play, options and
 * shared menus.
 */
namespace Xbox360Game2
{
    public enum MenuType
    {
        MENU_TYPE_NORMAL,
        MENU_TYPE_VOLUME,
        MENU_TYPE_ON_OFF,
        MENU_TYPE_MULTI,
        MENU_TYPE_TEXT_UNSELECTABLE
    }

    /// <summary>
    /// Values count up from zero in declaration order, so menu_ignore is 0 and the group comments
    /// don't change the numbering.
    /// </summary>
    public enum menu_IDs
    {
        //Main menu
        menu_ignore,
        menu_pressStart,
        menu_start,
        menu_options,
        menu_help,
        menu_buy,
        menu_exit,

        // Play menu
        menu_num_players,
        menu_ai_difficulty,
        menu_powerups_on_off,
        menu_score_limit,
        menu_go,
        menu_trial_message,

        // Options
        menu_music,
        menu_SFX,
        menu_screen,
        menu_vibration,

        //Common
        menu_back,
        menu_resume,
        menu_goto_title,

        //Common slection
        menu_no,
        menu_yes
    }
}
