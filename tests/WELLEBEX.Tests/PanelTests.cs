/*
 * Opens settings panels through the menus or through the static WELLEBEXPanel API, then checks
 * their rows, pending changes and callbacks. Each panel sits under InGameUICanvas as
 * WELLEBEX_Panel_<id>/Panel, with its rows under the scroll view's content, each row named by its
 * own id. A changed control only makes the panel pending: Apply runs the callbacks and commits,
 * Revert restores the values, and closing while changes are pending first asks in a DISCARD
 * CHANGES popup. Only one panel shows at a time, and the registry outlives a session, so tests
 * unregister what they register.
 */
using System.Collections.Generic;
using WELLEBEX.Panels;
using Xunit;

namespace WELLEBEX.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// The lib's own panel uses the id wellebex_lib_settings and follows the same
        /// WELLEBEX_Panel_&lt;id&gt;/Panel path as any other panel.
        /// </summary>
        private const string Lib = "InGameUICanvas/WELLEBEX_Panel_wellebex_lib_settings/Panel";
        private const string LibRows = Lib + "/Scroll View/Viewport/Content";

        /// <summary>
        /// The enum's value names become the dropdown's options, and the chosen value reaches the
        /// callback, as in "quality Low".
        /// </summary>
        private enum Quality { Low, High }

        // Each start's Plugin.Awake adds the lib panel's rows again to the panel registered by the earlier starts of this
        // test process; dropping it first gives this start a panel of its own rows only, as the game has.
        private static GameSession FreshStart()
        {
            WELLEBEXPanel.Unregister("wellebex_lib_settings");
            return new GameSession();
        }

        // MORE > WELLEBEX-LIB > SETTINGS, in the main menu or (paused) in game.
        private static void OpenLibSettings(GameSession game, bool inGame = false)
        {
            // In game the pause menu has to be open first, and Escape opens it.
            if (inGame) game.Do("key Escape");
            // Each prefix is joined with "MoreButton" or a slot name: the main menu gives
            // WELLEBEX_MoreButton and WELLEBEX_ModSlot_0, and in game the result is
            // WELLEBEX_PauseMoreButton and WELLEBEX_PauseSlot_0.
            string menu = inGame ? "InGameUICanvas/pausePanel/Buttons/Buttons/WELLEBEX_Pause" : "MainMenuCanvas/Buttons/WELLEBEX_";
            string slot = inGame ? "Slot_" : "ModSlot_";
            // Slot 0 of the root list is WELLEBEX-LIB, and slot 1 of its drawer is SETTINGS.
            game.Do($"click {menu}MoreButton", $"click {menu}{slot}0", $"click {menu}{slot}1");
        }

        // The path of the popup on screen (popups get a random suffix).
        private static string Popup(GameSession game) =>
            "InitUI/PopupCanvas/" + game.Find("InitUI/PopupCanvas").transform.GetChild(0).name;

        [Fact]
        public void LibSettings_ShowsItsRows_AppliesTheToggle_AndExports()
        {
            using (var game = FreshStart())
            {
                OpenLibSettings(game);
                string panel = game.Tree(Lib);
                // A toggle row shows its state as " off" or " on" after its id, and ApplyButton
                // starts disabled because nothing is pending.
                foreach (string shown in new[] { "Title \"WELLEBEX-LIB SETTINGS\"", "\"Core Preferences\"", "wellebex_pref_verbose off",
                    "\"Verbose Logging\"", "\"Interface Scale\"", "ValueText \"1.0x\"", "WELLEBEX_Divider_", "\"Diagnostics & Inspection\"",
                    "\"Hierarchy Dump\"", "Text \"EXPORT\"", "ApplyButton [off]", "Text \"BACK\"" })
                    Assert.Contains(shown, panel);

                // Both changes only make the panel pending, though the slider's value text updates
                // at once.
                game.Do($"click {LibRows}/wellebex_pref_verbose", $"slide {LibRows}/wellebex_pref_ui_scale 1.5");
                Assert.Contains("ValueText \"1.5x\"", game.Tree(LibRows + "/wellebex_pref_ui_scale"));
                Assert.DoesNotContain("[off]", game.Tree(Lib + "/ApplyButton"));
                // Apply commits: the verbose preference is set and logged, and Apply disables
                // again.
                game.Do($"click {Lib}/ApplyButton");
                Assert.Contains("[WELLEBEX-Lib] Verbose logging preference set to: True", game.Log);
                Assert.Contains("[off]", game.Tree(Lib + "/ApplyButton"));

                // A button row's clickable child is named by the row id plus "_Btn".
                game.Do($"click {LibRows}/wellebex_pref_dump/wellebex_pref_dump_Btn");
                Assert.Contains("HIERARCHY DUMP", game.Log);
                Assert.Contains("Title \"Diagnostics Exported\"", game.Tree("InitUI/PopupCanvas"));
                // With nothing pending, BACK closes the panel at once, with no discard prompt.
                game.Do($"click {Popup(game)}/Buttons/YesButton", $"click {Lib}/BackButton");
                Assert.False(game.IsActive(Lib));

                game.Do("key Escape", "key Escape"); // out of the drawers, back to the main menu's own buttons
                game.StartGame();
                OpenLibSettings(game, inGame: true);
                // Opened again in game after StartGame, the panel still shows the applied toggle
                // and scale.
                Assert.Contains("wellebex_pref_verbose on", game.Tree(LibRows + "/wellebex_pref_verbose"));
                Assert.Contains("ValueText \"1.5x\"", game.Tree(LibRows + "/wellebex_pref_ui_scale"));
            }
        }

        [Fact]
        public void ClosingWithPendingChanges_AsksFirst_CancelKeeps_DiscardReverts_WithoutChangesClosesAtOnce()
        {
            using (var game = FreshStart())
            {
                game.StartGame();
                OpenLibSettings(game, inGame: true);
                // BACK with a pending toggle opens a DISCARD CHANGES popup instead of closing.
                game.Do($"click {LibRows}/wellebex_pref_verbose", $"click {Lib}/BackButton");
                Assert.Contains("Title \"DISCARD CHANGES\"", game.Tree("InitUI/PopupCanvas"));
                // NoButton cancels: the panel stays open and keeps its pending value.
                game.Do($"click {Popup(game)}/Buttons/NoButton");
                Assert.True(game.IsActive(Lib));
                Assert.Contains("wellebex_pref_verbose on", game.Tree(LibRows + "/wellebex_pref_verbose"));

                // Escape asks in the same way, and the pause panel stays active under the popup.
                game.Do("key Escape");
                Assert.Contains("\"Discard\"", game.Tree("InitUI/PopupCanvas"));
                Assert.True(game.IsActive("InGameUICanvas/pausePanel"));
                // YesButton discards: the panel closes without applying, and the pause menu stays
                // open.
                game.Do($"click {Popup(game)}/Buttons/YesButton");
                Assert.False(game.IsActive(Lib));
                Assert.True(game.IsActive("InGameUICanvas/pausePanel"));

                // Slot 1 of the drawer opens SETTINGS again, and the toggle is back at its stored
                // off value.
                game.Do("click InGameUICanvas/pausePanel/Buttons/Buttons/WELLEBEX_PauseSlot_1");
                Assert.Contains("wellebex_pref_verbose off", game.Tree(LibRows + "/wellebex_pref_verbose"));
                // With nothing pending, Escape closes at once and adds no popup. Apply never ran,
                // so the verbose log line is absent.
                game.Do("key Escape");
                Assert.False(game.IsActive(Lib));
                Assert.Equal(0, game.Find("InitUI/PopupCanvas").transform.childCount);
                Assert.DoesNotContain("Verbose logging preference set to", game.Log);
            }
        }

        [Fact]
        public void AnotherModsPanel_BuildsItsRows_WithARevertButton_AndRunsItsCallbacks()
        {
            using (var game = new GameSession())
            {
                var said = new List<string>();
                var panel = WELLEBEXPanel.Register("test_mod_panel", "My Mod");
                try
                {
                    // Registering an existing id again, in any case, returns the same panel.
                    Assert.Same(panel, WELLEBEXPanel.Register("TEST_MOD_PANEL", "My Mod"));
                    Assert.Same(panel, WELLEBEXPanel.Get("test_mod_panel"));
                    panel.ShowRevertButton = true;
                    panel.OnOpened = () => said.Add("opened");
                    panel.OnClosed = () => said.Add("closed");
                    panel.OnApplied = () => said.Add("applied");
                    panel.AddHeader("Audio Header");
                    panel.AddCategory("Levels Category");
                    panel.AddText("Some plain words");
                    panel.AddSpace();
                    panel.AddDivider("test_divider");
                    var mute = panel.AddToggle("test_mute", "Mute", false, v => said.Add("mute " + v));
                    // The slider runs from 0 to 10 and starts at 5; with no formatter its value
                    // text shows "5".
                    panel.AddSlider("test_volume", "Volume", 0f, 10f, 5f, true, null, v => said.Add("volume " + v));
                    // The formatter's string becomes the value text, so 1 shows as "1.0
                    // semitones".
                    panel.AddSlider("test_pitch", "Pitch", 0f, 2f, 1f, false, v => v.ToString("0.0") + " semitones");
                    // Index 1 selects "High" at start.
                    panel.AddDropdown("test_voice", "Voice", new[] { "Low", "High" }, 1);
                    panel.AddDropdown("test_quality", "Quality", Quality.High, q => said.Add("quality " + q));
                    panel.AddButton("test_reset", "Reset all", "RESET", () => said.Add("reset"), 200f, 40f,
                        Settings.ButtonAlignment.Left, "#808080", "#FFFFFF", 18f);

                    WELLEBEXPanel.Open("test_mod_panel");
                    // A row added while the panel is open is built into it at once.
                    panel.AddToggle("test_late", "Added While Open", true);
                    string root = "InGameUICanvas/WELLEBEX_Panel_test_mod_panel/Panel", rows = root + "/Scroll View/Viewport/Content";
                    string shown = game.Tree(root);
                    foreach (string text in new[] { "Title \"MY MOD\"", "\"Audio Header\"", "\"Levels Category\"", "\"Some plain words\"",
                        "test_divider", "test_mute off", "\"Mute\"", "Slider 5", "ValueText \"5\"", "ValueText \"1.0 semitones\"",
                        "Label \"High\"", "\"Quality\"", "\"Reset all\"", "test_reset_Btn", "Text \"RESET\"", "test_late on",
                        "\"Added While Open\"", "ApplyButton [off]", "RevertButton [off]\n    Text \"REVERT\"", "Text \"APPLY\"" })
                        Assert.Contains(text, shown);

                    // The colour tint multiplies onto its graphic: together they show the button's own colour.
                    var reset = game.Find($"{rows}/test_reset/test_reset_Btn").GetComponent<UnityEngine.UI.Button>();
                    Assert.Equal(Core.UIUtils.ParseColor("#808080"), reset.targetGraphic.color * reset.colors.normalColor);
                    // A button row runs its callback on click, not at Apply, so "reset" is
                    // recorded right away. Moving the slider to 8 only becomes pending, which
                    // enables Revert.
                    game.Do($"click {rows}/test_reset/test_reset_Btn", $"slide {rows}/test_volume 8");
                    Assert.DoesNotContain("[off]", game.Tree(root + "/RevertButton"));
                    // Revert puts the slider back at 5 without a callback and leaves nothing
                    // pending, so Apply disables.
                    game.Do($"click {root}/RevertButton");
                    Assert.Contains("Slider 5", game.Tree(rows + "/test_volume"));
                    Assert.Contains("[off]", game.Tree(root + "/ApplyButton"));

                    // Apply runs each changed row's callback and then OnApplied: "volume 8",
                    // "quality Low", "applied".
                    game.Do($"slide {rows}/test_volume 8", $"select {rows}/test_quality 0", $"click {root}/ApplyButton");
                    // A row property changed after the row is built shows only after RefreshUI.
                    mute.Label = "Silence";
                    panel.RefreshUI();
                    Assert.Contains("\"Silence\"", game.Tree(rows + "/test_mute"));
                    panel.Close();
                    // Reopening shows 8, the applied value.
                    WELLEBEXPanel.Open(panel);
                    Assert.Contains("Slider 8", game.Tree(rows + "/test_volume"));
                    WELLEBEXPanel.CloseAll();
                    Assert.False(game.IsActive(root));
                    // The full order is: open, the reset click, the two apply callbacks,
                    // OnApplied, close, reopen, and the close from CloseAll.
                    Assert.Equal(new[] { "opened", "reset", "volume 8", "quality Low", "applied", "closed", "opened", "closed" }, said);
                }
                finally
                {
                    // Unregister returns true for a registered id.
                    Assert.True(WELLEBEXPanel.Unregister("test_mod_panel"));
                }
                Assert.Null(WELLEBEXPanel.Get("test_mod_panel"));
                // The panel's object is gone only after this wait.
                game.Do("wait 0.1");
                Assert.Null(game.Find("InGameUICanvas/WELLEBEX_Panel_test_mod_panel"));
            }
        }

        [Fact]
        public void OnePanelAtATime_OpeningAnotherHidesTheFirst_KeepingItsPendingChange()
        {
            using (var game = new GameSession())
            {
                var closed = new List<string>();
                var first = WELLEBEXPanel.Register("test_first", "First");
                var second = WELLEBEXPanel.Register("test_second", "Second");
                try
                {
                    first.OnClosed = () => closed.Add("first");
                    second.OnClosed = () => closed.Add("second");
                    first.AddToggle("test_first_toggle", "Toggle", false);
                    first.Open();
                    game.Do("click InGameUICanvas/WELLEBEX_Panel_test_first/Panel/Scroll View/Viewport/Content/test_first_toggle");
                    second.Open();
                    // Opening a second panel hides the first and fires its OnClosed, with no
                    // discard popup even though the first had a pending toggle.
                    Assert.False(game.IsActive("InGameUICanvas/WELLEBEX_Panel_test_first"));
                    Assert.True(game.IsActive("InGameUICanvas/WELLEBEX_Panel_test_second"));
                    Assert.Same(second, WELLEBEXPanel.CurrentOpenPanel);
                    Assert.Equal(0, game.Find("InitUI/PopupCanvas").transform.childCount);
                    Assert.Equal(new[] { "first" }, closed);

                    WELLEBEXPanel.Open("test_first");
                    // The hidden panel kept its pending change: the toggle is on and Apply is
                    // enabled.
                    Assert.Contains("test_first_toggle on", game.Tree("InGameUICanvas/WELLEBEX_Panel_test_first"));
                    Assert.DoesNotContain("ApplyButton [off]", game.Tree("InGameUICanvas/WELLEBEX_Panel_test_first"));
                    // CloseActive asks first when changes are pending.
                    WELLEBEXPanel.CloseActive();
                    Assert.Contains("DISCARD CHANGES", game.Tree("InitUI/PopupCanvas"));

                    WELLEBEXPanel.Open("test_nowhere");
                    Assert.Contains("Cannot open panel 'test_nowhere': not registered.", game.Log);
                }
                finally
                {
                    WELLEBEXPanel.Unregister("test_first");
                    WELLEBEXPanel.Unregister("test_second");
                }
            }
        }

        [Fact]
        public void RowsAddedAtRunTime_AfterASceneChange_AreBuiltIntoTheNewScenesPanel()
        {
            using (var game = new GameSession())
            {
                var panel = WELLEBEXPanel.Register("test_scenes", "Scenes");
                try
                {
                    panel.AddToggle("test_before", "Before", false);
                    panel.Open();
                    // Open and Close before StartGame build the panel in the first scene.
                    panel.Close();
                    game.StartGame();
                    panel.Open();
                    // This row is added after reopening in the new scene, and its dropdown starts
                    // at index 1, "Two".
                    panel.AddDropdown("test_after", "After", new[] { "One", "Two" }, 1);
                    string shown = game.Tree("InGameUICanvas/WELLEBEX_Panel_test_scenes");
                    Assert.Contains("\"Before\"", shown);
                    Assert.Contains("\"After\"", shown);
                    Assert.Contains("Label \"Two\"", shown);
                    // Exactly one dropdown sits under the content, so the late row is built only
                    // once.
                    Assert.Single(game.Find("InGameUICanvas/WELLEBEX_Panel_test_scenes/Panel/Scroll View/Viewport/Content")
                        .GetComponentsInChildren<TMPro.TMP_Dropdown>());
                }
                finally
                {
                    WELLEBEXPanel.Unregister("test_scenes");
                }
            }
        }
    }
}
