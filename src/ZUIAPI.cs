using WELLEBEX.PauseMenu;
using WELLEBEX.Panels;
using WELLEBEX.Screens;

namespace WELLEBEX
{
    /// <summary>
    /// Public API for controlling WELLEBEX-Lib components externally.
    /// </summary>
    public static class ZUIAPI
    {
        /// <summary>
        /// Returns true if the pause menu is currently open.
        /// </summary>
        public static bool IsPauseMenuOpen => WELLEBEXPauseMenu.IsOpen;

        /// <summary>
        /// Returns true if a WELLEBEX panel is open.
        /// </summary>
        public static bool IsPanelOpen => WELLEBEXPanel.CurrentOpenPanel != null;

        /// <summary>
        /// Returns true if a WELLEBEX screen is open.
        /// </summary>
        public static bool IsScreenOpen => WELLEBEXScreen.CurrentOpenScreen != null;

        /// <summary>
        /// Closes all currently open WELLEBEX UI elements (panels, screens, pause menu).
        /// </summary>
        public static void CloseAll()
        {
            // Panels and screens close before the pause menu, so nothing opened from the pause
            // menu stays up after it is gone.
            WELLEBEXPanel.CloseActive();
            WELLEBEXScreen.CloseActive();
            WELLEBEXPauseMenu.Close();
        }

        /// <summary>
        /// Closes the pause menu.
        /// </summary>
        public static void ClosePauseMenu()
        {
            // Only the pause menu closes; any panel or screen opened from it stays up.
            WELLEBEXPauseMenu.Close();
        }

        /// <summary>
        /// Closes the currently open panel.
        /// </summary>
        public static void CloseActivePanel()
        {
            // Takes no id; whichever panel is current is the one that closes.
            WELLEBEXPanel.CloseActive();
        }

        /// <summary>
        /// Closes the currently open screen.
        /// </summary>
        public static void CloseActiveScreen()
        {
            WELLEBEXScreen.CloseActive();
        }
    }
}
