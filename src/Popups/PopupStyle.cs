/*
 * Four popup kinds; Confirmation, being zero, is the default value.
 */
namespace WELLEBEX.Popups
{
    public enum PopupStyle
    {
        Confirmation,
        Alert,
        AcceptDecline,
        Loading
    }
}
