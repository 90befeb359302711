/*
 * Names a popup's two choices; the crash popup maps Escape to Secondary.
 */
namespace WELLEBEX.Popups
{
    public enum PopupChoice
    {
        Primary,
        Secondary
    }
}
