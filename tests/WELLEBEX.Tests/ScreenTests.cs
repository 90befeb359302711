/*
 * Drives a running game through scripted key presses, clicks and waits, and checks
 * WELLEBEXScreen's registry, layout and navigation by reading parts of the UI tree back as text.
 * Each test owns a GameSession in a using block and calls StartGame before it expects a screen to
 * open, because screens refuse to open outside the game. A screen is reached either through the
 * static registry (Register, Open, Toggle, CloseActive, Unregister) or by clicking through the
 * pause menu. After each step the test reads back the active objects, the open screen, the cursor
 * lock and the callback log.
 */
using System.Collections.Generic;
using UnityEngine;
using WELLEBEX.PauseMenu;
using WELLEBEX.Screens;
using Xunit;

namespace WELLEBEX.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Container that holds the pause panel's buttons; the More button and the numbered pause
        /// slots are its children.
        /// </summary>
        private const string Pause = "InGameUICanvas/pausePanel/Buttons/Buttons";
        /// <summary>
        /// Custom screens are rooted under the in-game canvas as the prefix plus their id, so this
        /// is the root object of the screen registered as wellebex_example_screen.
        /// </summary>
        private const string Example = "InGameUICanvas/WELLEBEX_CustomScreen_wellebex_example_screen";

        /// <summary>
        /// Path to a screen's left button column; for example, Left("t_inv") gives
        /// "InGameUICanvas/WELLEBEX_CustomScreen_t_inv/Buttons/Buttons".
        /// </summary>
        private static string Left(string id) => "InGameUICanvas/WELLEBEX_CustomScreen_" + id + "/Buttons/Buttons";

        /// <summary>
        /// Order matters: Escape opens the pause panel, More shows the extra slots, and slots 1
        /// then 3 lead to the example screen, so a change in pause slot order breaks every test
        /// that uses this.
        /// </summary>
        private static void OpenExampleScreen(GameSession game) => game.Do("key Escape", $"click {Pause}/WELLEBEX_PauseMoreButton",
            $"click {Pause}/WELLEBEX_PauseSlot_1", $"click {Pause}/WELLEBEX_PauseSlot_3");

        [Fact]
        public void AModsScreen_ShowsWhatItRegistered_RunsItsButtons_AndUnregisterClosesIt()
        {
            using (var game = new GameSession())
            {
                game.StartGame();
                var log = new List<string>();
                var screen = WELLEBEXScreen.Register("t_inv", "Inventory", true, "#FF0000");
                // Registering the same id again returns the existing instance even with different
                // letter case, so ids are matched case-insensitively and are never duplicated.
                Assert.Same(screen, WELLEBEXScreen.Register("T_INV", "Inventory", true, "#FF0000"));
                Assert.Same(screen, WELLEBEXScreen.Get("t_inv"));
                screen.CloseButtonLabel = "Done";
                screen.SetRightHeader("ITEMS", "3/9");
                screen.AddCard("c1", "Sword", "Sharp");
                screen.AddEntry("e1", "Shield");
                screen.AddRightButton("rb", "Sell", () => log.Add("sell"));
                screen.SetContent(new GameObject("Mine", typeof(RectTransform)));
                screen.RootDrawer.AddButton("b1", "Use", () => log.Add("use"));
                screen.RootDrawer.AddButton("gone", "Gone", () => { });
                // Removed before Open, so the tree must not contain "GONE" below.
                screen.RootDrawer.RemoveButton("gone");
                screen.OnOpened = () => log.Add("opened");
                screen.OnClosed = () => log.Add("closed");
                screen.Open();

                string tree = game.Tree("InGameUICanvas/WELLEBEX_CustomScreen_t_inv");
                // Labels are drawn upper-cased, and the title is wrapped in a colour tag built
                // from the hex passed to Register.
                foreach (string shown in new[] { "Header \"<color=#FF0000>INVENTORY</color>\"", "Text \"USE\"", "Text \"DONE\"",
                    "\"ITEMS\"", "\"3/9\"", "Sword", "Sharp", "\"Shield\"", "Text \"SELL\"", "WELLEBEX_RightCustomContent_Mine" })
                    Assert.Contains(shown, tree);
                Assert.DoesNotContain("GONE", tree);
                // Slot 0 is the first left-column button ("Use"), and right buttons live under
                // Players/Players, so the log gains "use" and then "sell" in that order.
                game.Do($"click {Left("t_inv")}/WELLEBEX_ScreenSlot_0",
                    "click InGameUICanvas/WELLEBEX_CustomScreen_t_inv/Players/Players/WELLEBEX_RightBtn_rb");

                // Both changes are made while the screen is open and are expected to show at once:
                // the left header is hidden and the new title appears in the breadcrumb bar.
                screen.ShowLeftHeader = false;
                screen.SetTitle("Bag");
                Assert.False(game.IsActive(Left("t_inv") + "/Header"));
                Assert.Contains("BAG", game.Tree(Left("t_inv") + "/WELLEBEX_ScreenBreadcrumbBar"));

                // Unregister returns true for a known id, closes the open screen (firing OnClosed)
                // and drops it from the registry; the short wait lets the removal reach the scene
                // before Find runs.
                Assert.True(WELLEBEXScreen.Unregister("t_inv"));
                game.Do("wait 0.1");
                Assert.Null(WELLEBEXScreen.Get("t_inv"));
                Assert.Null(game.Find("InGameUICanvas/WELLEBEX_CustomScreen_t_inv"));
                // The order proves OnOpened ran before any button and that OnClosed ran last, from
                // Unregister.
                Assert.Equal("opened,use,sell,closed", string.Join(",", log));
            }
        }

        [Fact]
        public void ExampleScreen_OpensOverThePauseMenu_FreesTheCursor_AndEscapeAfterClosingPauses()
        {
            using (var game = new GameSession())
            {
                game.StartGame();
                OpenExampleScreen(game);
                // Opening a screen from the pause menu hides the pause panel and frees the cursor
                // while the screen is up.
                Assert.False(game.IsActive("InGameUICanvas/pausePanel"));
                Assert.Contains("Header \"EXAMPLE SCREEN\"", game.Tree(Example));
                Assert.Contains("Example Card", game.Tree(Example));
                Assert.Equal(CursorLockMode.None, Cursor.lockState);

                // The back button closes both the screen and the pause state and re-locks the
                // cursor, so the next Escape opens the pause panel instead of returning to the
                // screen.
                game.Do($"click {Example}/Buttons/Buttons/WELLEBEX_ScreenBackButton");
                Assert.False(game.IsActive(Example));
                Assert.False(WELLEBEXPauseMenu.IsOpen);
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
                game.Do("key Escape");
                Assert.True(game.IsActive("InGameUICanvas/pausePanel"));
            }
        }

        [Fact]
        public void Escape_StepsOutOfASubmenu_ThenClosesTheScreen_AndPagesTurn()
        {
            using (var game = new GameSession())
            {
                game.StartGame();
                var screen = WELLEBEXScreen.Register("t_nav", "Nav");
                var sub = screen.AddSubmenu("t_sub", "Deeper");
                sub.AddButton("inner", "Inner", () => { });
                sub.RightPanel.AddCard("sub_card", "Sub Card");
                // The submenu entry comes first, followed by six buttons, which makes seven left
                // entries; on page 2 the entries shown are items 5 and 6.
                for (int i = 1; i <= 6; i++) screen.AddButton("b" + i, "Item " + i, () => { });
                int closed = 0;
                screen.OnClosed = () => closed++;
                WELLEBEXScreen.Open("t_nav");
                string left = Left("t_nav");

                game.Do($"click {left}/WELLEBEX_ScreenPaginationRow/NextPageButton");
                string page2 = game.Tree(left);
                Assert.Contains("PAGE 2 / 2", page2);
                Assert.Contains("Text \"ITEM 5\"", page2);
                Assert.Contains("Text \"ITEM 6\"", page2);

                // After returning to page 1, slot 0 is the submenu entry, so clicking it steps
                // into "Deeper".
                game.Do($"click {left}/WELLEBEX_ScreenPaginationRow/PrevPageButton", $"click {left}/WELLEBEX_ScreenSlot_0");
                string inner = game.Tree("InGameUICanvas/WELLEBEX_CustomScreen_t_nav");
                Assert.Contains("Text \"INNER\"", inner);
                // Inside a submenu, the back button is labelled with the parent title, and the
                // breadcrumb shows parent and child in separate colour tags.
                Assert.Contains("Text \"< NAV\"", inner);
                Assert.Contains("<color=#888888>NAV</color> <color=#555555>/</color> <color=#FFFFFF>DEEPER</color>", inner);
                Assert.Contains("Sub Card", inner);

                // The first Escape only leaves the submenu, so the screen stays open and OnClosed
                // has not run; the second Escape closes the screen without opening the pause
                // panel.
                game.Do("key Escape");
                Assert.Contains("Text \"ITEM 1\"", game.Tree(left));
                Assert.Equal(0, closed);
                game.Do("key Escape");
                Assert.False(game.IsActive(left));
                Assert.Equal(1, closed);
                Assert.False(game.IsActive("InGameUICanvas/pausePanel"));
            }
        }

        [Fact]
        public void OnlyOneScreenIsOpen_ToggleAndCloseActiveHideIt_AndNoScreenOpensOutsideTheGame()
        {
            using (var game = new GameSession())
            {
                var a = WELLEBEXScreen.Register("t_a", "A");
                var b = WELLEBEXScreen.Register("t_b", "B");
                // Before StartGame, Open is refused with a log line rather than an exception.
                a.Open();
                Assert.False(WELLEBEXScreen.IsAnyScreenOpen);
                Assert.Contains("Cannot open screen 't_a'", game.Log);

                game.StartGame();
                var log = new List<string>();
                a.OnClosed = () => log.Add("a closed");
                b.OnOpened = () => log.Add("b opened");
                a.Open();
                // Only one screen may be open: toggling b closes a first, so a's OnClosed runs
                // before b's OnOpened.
                WELLEBEXScreen.Toggle("t_b");
                game.Do("wait 0.1");
                Assert.False(game.IsActive("InGameUICanvas/WELLEBEX_CustomScreen_t_a"));
                Assert.True(game.IsActive("InGameUICanvas/WELLEBEX_CustomScreen_t_b"));
                Assert.Same(b, WELLEBEXScreen.CurrentOpenScreen);
                Assert.Equal("a closed,b opened", string.Join(",", log));

                // Toggle on an open screen closes it.
                b.Toggle();
                Assert.False(b.IsOpen);
                WELLEBEXScreen.Open("t_a");
                // CloseActive closes whichever screen is open, and the game must end up unpaused.
                WELLEBEXScreen.CloseActive();
                game.Do("wait 0.1");
                Assert.False(game.IsActive("InGameUICanvas/WELLEBEX_CustomScreen_t_a"));
                Assert.False(WELLEBEXScreen.IsAnyScreenOpen);
                Assert.False(InGameUI.IsGamePaused);

                // An unknown id is reported in the log rather than thrown.
                WELLEBEXScreen.Open("t_none");
                Assert.Contains("Screen with ID 't_none' is not registered.", game.Log);
            }
        }

        [Fact]
        public void APopupOverAScreen_TakesEnterAndEscape_WhileTheScreenStaysOpen()
        {
            using (var game = new GameSession())
            {
                game.StartGame();
                OpenExampleScreen(game);
                // Return alone does nothing to an open screen.
                game.Do("key Return");
                Assert.True(game.IsActive(Example));

                // The same check runs once per key: either key must dismiss the popup and leave
                // the screen open beneath it.
                foreach (string key in new[] { "Return", "Escape" })
                {
                    // The example's first left button opens a popup, which is built under
                    // InitUI/PopupCanvas rather than under the screen.
                    game.Do($"click {Example}/Buttons/Buttons/WELLEBEX_ScreenSlot_0");
                    Assert.Contains("This button sits in the screen's left column.", game.Tree("InitUI/PopupCanvas"));
                    game.Do("key " + key);
                    Assert.DoesNotContain("WELLEBEX_Popup", game.Tree("InitUI/PopupCanvas"));
                    Assert.True(game.IsActive(Example));
                }
            }
        }
    }
}
