/*
 * Screen identifiers handed to the analytics logger. Values count up from 0 in declaration order,
 * so inserting a member shifts every later stored value.
 */
namespace ELLEDEX
{
    public enum ScreenType
    {
        splash_screen,
        main_menu_screen,
        map_screen,
        paintshop_screen,
        minigame_screen,
        get_full_version_screen,
        for_parents_screen,
        other_games_screen,
        NULL,
        like_screen,
        calculator_screen,
        loading_screen,
        other_screen,
        Game,
        Menu,
        Others
    }
}
