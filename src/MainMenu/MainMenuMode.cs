/*
 * Lists two main menu modes; Vanilla, being zero, is the default.
 */
namespace WELLEBEX.MainMenu
{
    public enum MainMenuMode
    {
        Vanilla,
        Tabbed
    }
}
