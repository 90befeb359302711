/*
 * Lists two pause menu modes; Vanilla, being zero, is the default.
 */
namespace WELLEBEX.PauseMenu
{
    public enum PauseMenuMode
    {
        Vanilla,
        Tabbed
    }
}
