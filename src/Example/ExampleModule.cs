using UnityEngine;
using WELLEBEX.Core;
using WELLEBEX.Dialogue;
using WELLEBEX.MainMenu;
using WELLEBEX.Notifications;
using WELLEBEX.PauseMenu;
using WELLEBEX.Popups;
using WELLEBEX.Screens;
using WELLEBEX.Settings;

namespace WELLEBEX.Example
{
    /// <summary>
    /// The library's short example, loaded by Plugin.LoadModules unless EnableExampleModules is
    /// false: an "Examples" submenu on the main menu and on the pause menu whose buttons each make
    /// one call of the public API as another mod would, and one toggle in the game's settings menu.
    /// </summary>
    public class ExampleModule : IZUIModule
    {
        public string Name => "Example";

        public void Initialize()
        {
            MainMenuDrawer mainMenu = WELLEBEXMainMenu.RegisterSubmenu("wellebex_examples", "Examples");
            mainMenu.AddButton("example_confirm", "Confirm", ShowConfirmation);
            mainMenu.AddButton("example_accept_decline", "Accept/Decline", ShowAcceptDecline);
            mainMenu.AddButton("example_loading", "Loading", ShowLoading);

            PauseMenuDrawer pauseMenu = WELLEBEXPauseMenu.RegisterSubmenu("wellebex_examples", "Examples");
            pauseMenu.AddButton("example_confirm", "Confirm", ShowConfirmation);
            pauseMenu.AddButton("example_accept_decline", "Accept/Decline", ShowAcceptDecline);
            pauseMenu.AddButton("example_loading", "Loading", ShowLoading);

            // A screen is registered once, filled, and opened by its button.
            WELLEBEXScreen screen = WELLEBEXScreen.Register("wellebex_example_screen", "Example Screen");
            screen.AddCard("example_card", "Example Card", "Cards and entries fill the right panel.");
            screen.RootDrawer.AddButton("example_screen_button", "Button", () =>
                WELLEBEXPopup.ShowInfo("Example Screen", "This button sits in the screen's left column.", "OK", null, "#64B5F6", dismissOnEscape: true));
            pauseMenu.AddButton("example_screen", "Screen", screen.Open);

            pauseMenu.AddButton("example_info", "Info Banner", () =>
                WELLEBEXInfoText.Show("Hello from the example module!", 3f, true, true));
            pauseMenu.AddButton("example_subtitle", "Subtitle", () =>
                WELLEBEXSubtitle.Show("Example", "This is a subtitle."));
            pauseMenu.AddButton("example_dialogue", "Dialogue", () =>
                WELLEBEXDialogueSequence.Create()
                    .AddLine("Example", "A dialogue sequence shows its lines one after another.")
                    .AddLine("Example", "This is its last line.")
                    .Play());

            WELLEBEXSettings.AddToggle("example_toggle", "Example Toggle", false,
                (value) => Plugin.Log.LogInfo($"[Example] Example Toggle applied: {value}"));
        }

        private static void ShowConfirmation() =>
            WELLEBEXPopup.ShowConfirmation("Confirm", "Do you want to continue?", "Yes", "No",
                () => Plugin.Log.LogInfo("[Example] Confirmed"), () => Plugin.Log.LogInfo("[Example] Not confirmed"), "#64B5F6");

        private static void ShowAcceptDecline() =>
            WELLEBEXPopup.ShowAcceptDecline("Invitation", "Accept the example invitation?", "Accept", "Decline",
                () => Plugin.Log.LogInfo("[Example] Accepted"), () => Plugin.Log.LogInfo("[Example] Declined"), "#64B5F6");

        private static void ShowLoading()
        {
            // The popup closes by itself once its WaitUntil is true, here two seconds from now.
            float end = Time.time + 2f;
            WELLEBEXPopup.ShowLoading("Loading", "This closes by itself in two seconds.",
                new WaitUntil(() => Time.time >= end), () => Plugin.Log.LogInfo("[Example] Loading finished"), "#64B5F6");
        }
    }
}
