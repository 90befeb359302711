/*
 * Button placement options; Center, being zero, is the default value.
 */
namespace WELLEBEX.Settings
{
    public enum ButtonAlignment
    {
        Center,
        Right,
        Left,
        Fill
    }
}
