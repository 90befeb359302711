/*
 * Adds rows of every kind through WELLEBEXSettings and checks where the game's settings panel
 * draws them, and how pending values, Apply and Back treat them. Rows are registered before the
 * panel opens and must appear after the game's own rows, in both the main-menu and the in-game
 * panel. Each row must appear once, however often the panel is reopened. The tests press the
 * game's own Apply and Back buttons to show that change callbacks run on every edit and apply
 * callbacks only on Apply. They also show that Back restores the last applied value.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using WELLEBEX.Settings;
using Xunit;

namespace WELLEBEX.Tests
{
    // WELLEBEXSettings' rows are cleared when the plug-in shuts down (GameSession.Dispose), so the rows added here
    // do not outlive their test.
    public class SettingsTests
    {
        private const string Menu = "InGameUICanvas/settingsPanel/Panel";
        /// <summary>
        /// The rows sit inside the panel's scroll content, and each interactive row is named by its
        /// setting id.
        /// </summary>
        private const string Rows = Menu + "/Scroll View/Viewport/Content";
        private const string PauseSettings = "InGameUICanvas/pausePanel/Buttons/Buttons/SettingsButton";

        /// <summary>
        /// Enum rows take their labels from the member names, so Fast is shown as "Fast".
        /// </summary>
        private enum Speed { Slow, Fast }

        /// <summary>
        /// Counts literal occurrences; Regex.Escape makes quotes and other characters match as
        /// plain text, so Count(tree, "test_set_toggle") is 1 when the row was built once.
        /// </summary>
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void AnotherModsRows_ShowAfterTheVanillaRows_InTheMainMenuAndInGame()
        {
            using (var game = new GameSession())
            {
                WELLEBEXSettings.AddHeader("Mod Header");
                WELLEBEXSettings.AddHeader("Red Header", Color.red);
                WELLEBEXSettings.AddCategory("Mod Category");
                WELLEBEXSettings.AddText("Mod text line");
                WELLEBEXSettings.AddSpace();
                WELLEBEXSettings.AddSpacer(30f);
                WELLEBEXSettings.AddDivider("test_set_divider");
                WELLEBEXSettings.AddToggle("test_set_toggle", "Mod Toggle", true);
                // The formatter turns the default of 0.5 into "50%" for the value text.
                WELLEBEXSettings.AddSlider("test_set_slider", "Mod Slider", 0f, 1f, 0.5f, false, v => $"{v * 100:0}%");
                // The default index is 1, so the label shows "Beta".
                WELLEBEXSettings.AddDropdown("test_set_list", "Mod List", new[] { "Alpha", "Beta" }, 1);
                WELLEBEXSettings.AddDropdown("test_set_enum", "Mod Speed", Speed.Fast);
                WELLEBEXSettings.AddButton("test_set_button", "Mod Button", "PRESS", () => { });
                WELLEBEXSettings.AddItem(new ToggleSettingItem("test_set_item", "Mod Item", false));

                Assert.NotNull(game.Find(Rows + "/example_toggle")); // built by the polling routine at start
                game.Do("click MainMenuCanvas/Buttons/SettingsButton");
                string menu = game.Tree(Rows);
                // The expected top-to-bottom order: the game's VSync row, the example toggle, then
                // this test's rows in the order they were added.
                string[] inOrder = { "OptionText \"VSync\"", "example_toggle off", "\"Mod Header\"", "\"Red Header\"", "\"Mod Category\"",
                    "\"Mod text line\"", "test_set_divider", "test_set_toggle on", "\"Mod Toggle\"", "\"Mod Slider\"", "ValueText \"50%\"",
                    "\"Mod List\"", "Label \"Beta\"", "\"Mod Speed\"", "Label \"Fast\"", "\"Mod Button\"", "Text \"PRESS\"", "test_set_item off", "\"Mod Item\"" };
                // Each search starts at the previous match, so an item found only before its
                // predecessor fails as out of order.
                int at = 0;
                foreach (string text in inOrder)
                {
                    int found = menu.IndexOf(text, at);
                    Assert.True(found >= 0, $"{text} missing or out of order in:\n{menu}");
                    at = found;
                }

                game.Do($"click {Menu}/BackButton", "click MainMenuCanvas/Buttons/SettingsButton");
                // Reopening the panel must not build the rows a second time.
                Assert.Equal(1, Count(game.Tree(Rows), "test_set_toggle"));

                game.Do($"click {Menu}/BackButton");
                game.StartGame();
                // Entering the game rebuilds the in-game panel with the same registered rows and
                // values.
                Assert.NotNull(game.Find(Rows + "/test_set_slider"));
                game.Do("key Escape", $"click {PauseSettings}");
                menu = game.Tree(Rows);
                Assert.Equal(1, Count(menu, "\"Mod Toggle\""));
                Assert.Contains("ValueText \"50%\"", menu);
                Assert.Contains("Label \"Fast\"", menu);
            }
        }

        [Fact]
        public void ExampleToggle_EnablesTheGamesApply_ApplyCommitsIt_BackDiscardsIt()
        {
            using (var game = new GameSession())
            {
                // Flipping the example toggle marks a pending change, which enables the game's
                // Apply button (its tree loses "[off]").
                game.Do("click MainMenuCanvas/Buttons/SettingsButton", $"click {Rows}/example_toggle");
                Assert.DoesNotContain("[off]", game.Tree(Menu + "/ApplyButton"));
                game.Do($"click {Menu}/ApplyButton");
                Assert.Contains("[Example] Example Toggle applied: True", game.Log);
                // After Apply, the value is committed through the row's apply callback and the
                // button is disabled again.
                Assert.Contains("[off]", game.Tree(Menu + "/ApplyButton"));

                // Flipping the toggle back and pressing Back discards the pending change, so the
                // reopened panel still shows the applied "on".
                game.Do($"click {Rows}/example_toggle", $"click {Menu}/BackButton", "click MainMenuCanvas/Buttons/SettingsButton");
                Assert.Contains("example_toggle on", game.Tree(Rows));
                Assert.Contains("ApplyButton [off]", game.Tree(Menu));

                // Applying a change to one of the game's own rows must not run the example row's
                // apply callback again, so the count stays 1.
                game.Do($"click {Rows}/subtitlesToggle", $"click {Menu}/ApplyButton");
                Assert.Equal(1, Count(game.Log, "Example Toggle applied"));
            }
        }

        [Fact]
        public void InGame_BackPutsPendingValuesBackWithoutOnApply_ApplyCommits_ReopeningShowsTheAppliedValues()
        {
            using (var game = new GameSession())
            {
                var said = new List<string>();
                game.StartGame();
                // Range 0 to 10 with default 2, no formatter, then apply and change callbacks in
                // that order.
                WELLEBEXSettings.AddSlider("test_rv_slider", "Level", 0f, 10f, 2f, true, null, v => said.Add("apply " + v), v => said.Add("change " + v));
                WELLEBEXSettings.AddDropdown("test_rv_enum", "Speed", Speed.Slow, s => said.Add("apply " + s), s => said.Add("change " + s));
                // Two slider moves and selecting index 1 (Fast) are all pending when Back is
                // pressed.
                game.Do("key Escape", $"click {PauseSettings}", $"slide {Rows}/test_rv_slider 7", $"slide {Rows}/test_rv_slider 8",
                    $"select {Rows}/test_rv_enum 1", $"click {Menu}/BackButton", $"click {PauseSettings}");
                string menu = game.Tree(Rows);
                Assert.Contains("Slider 2", menu);
                Assert.Contains("ValueText \"2\"", menu);
                Assert.Contains("Label \"Slow\"", menu);
                // Each edit ran its change callback but no apply callback, and Back put the slider
                // back to 2 and the dropdown back to Slow.
                Assert.Equal(new[] { "change 7", "change 8", "change Fast" }, said);

                said.Clear();
                game.Do($"slide {Rows}/test_rv_slider 9", $"select {Rows}/test_rv_enum 1", $"click {Menu}/ApplyButton",
                    $"click {Menu}/BackButton", $"click {PauseSettings}");
                menu = game.Tree(Rows);
                Assert.Contains("ValueText \"9\"", menu);
                Assert.Contains("Label \"Fast\"", menu);
                // Apply runs the apply callbacks with the pending values after the change
                // callbacks, and the reopened panel shows 9 and Fast.
                Assert.Equal(new[] { "change 9", "change Fast", "apply 9", "apply Fast" }, said);
            }
        }
    }
}
