/*
 * Drives the in-game pause menu: after StartGame, Escape opens pausePanel, whose MORE button swaps
 * the vanilla buttons for WELLEBEX_PauseSlot_ entries filled from a stack of drawers. Each Escape
 * closes only the topmost layer (a popup, a panel, a screen or a drawer level) and finally the
 * pause menu itself. Leaving a drawer that has a right panel brings the vanilla players list back.
 * Mods reach the menu through static WELLEBEXPauseMenu calls such as RegisterButton,
 * RegisterSubmenu, RootDrawer, PushDrawer and SetMode. The checks compare these calls with the
 * shown slot labels and the log, and ids registered here are unregistered in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.PauseMenu;
using WELLEBEX.Popups;
using Xunit;

namespace WELLEBEX.Tests
{
    public class PauseMenuTests
    {
        /// <summary>
        /// Slots, the pagination row and the breadcrumb bar are created inside this vanilla buttons
        /// container.
        /// </summary>
        private const string Buttons = "InGameUICanvas/pausePanel/Buttons/Buttons";
        private const string More = Buttons + "/WELLEBEX_PauseMoreButton";
        private const string Breadcrumb = Buttons + "/WELLEBEX_PauseBreadcrumbBar/BreadcrumbText";
        /// <summary>
        /// The vanilla players list and a drawer's custom right panel are siblings, and these tests
        /// expect only one of them to be active at a time.
        /// </summary>
        private const string Players = "InGameUICanvas/pausePanel/Players/Players";
        private const string RightPanel = "InGameUICanvas/pausePanel/Players/WELLEBEX_CustomRightPanel";

        /// <summary>
        /// Unlike the main menu's helper, SlotLabels drops the " [off]" marker, so a disabled slot
        /// reads like an enabled one and its state is checked in the tree text instead.
        /// </summary>
        private static string Slot(int i) => Buttons + "/WELLEBEX_PauseSlot_" + i;

        // The labels of the filled slots, top to bottom.
        private static string[] SlotLabels(GameSession game) =>
            Regex.Matches(game.Tree(Buttons), "WELLEBEX_PauseSlot_\\d( \\[off\\])?\\s+Text \"([^\"]+)\"")
                .Select(m => m.Groups[2].Value).ToArray();

        // Plugin.Awake builds a new WELLEBEX-Lib drawer each session, but its Debug submenu is added once a process.
        private static GameSession SessionWithDebugDrawer()
        {
            // Clears the private static flag so this session's Debug setup adds the submenu again
            // and the lib drawer lists DEBUG. The field is looked up by name, so if it were
            // renamed, GetField would return null and SetValue would throw.
            typeof(WELLEBEX.Debug.WELLEBEXDebug).GetField("_debugDrawerInitialized", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, false);
            return new GameSession();
        }

        [Fact]
        public void Escape_OpensPauseMenuWithMore_DrawersAndDebugPages_EachEscapeStepsBack_ReopenShowsVanilla()
        {
            using (var game = SessionWithDebugDrawer())
            {
                game.StartGame();
                game.Do("key Escape");
                // The vanilla tree is kept so the state Escape returns to can be compared with it
                // as a whole.
                string vanilla = game.Tree(Buttons);
                Assert.Contains("ContinueButton", vanilla);
                Assert.Contains("WELLEBEX_PauseMoreButton\n    Text \"MORE\"", vanilla);

                game.Do("click " + More);
                Assert.DoesNotContain("ContinueButton", game.Tree(Buttons));
                Assert.Contains("WELLEBEX-LIB", SlotLabels(game));

                // The slot index is looked up by label because other registrations can shift where
                // WELLEBEX-LIB sits.
                game.Do("click " + Slot(Array.IndexOf(SlotLabels(game), "WELLEBEX-LIB")));
                Assert.Equal(new[] { "ABOUT", "SETTINGS", "DEBUG" }, SlotLabels(game));

                game.Do("click " + Slot(2));
                // The breadcrumb shows the whole path from MORE: ancestors in grey, separators in
                // darker grey, and the current DEBUG level in its own colour #4FC3F7.
                Assert.Contains("\"<color=#888888>MORE</color> <color=#555555>/</color> <color=#888888>WELLEBEX-LIB</color> " +
                    "<color=#555555>/</color> <color=#4FC3F7>DEBUG</color>\"", game.Tree(Breadcrumb));
                Assert.Contains("\"< WELLEBEX-LIB\"", game.Tree(More));
                string[] page1 = SlotLabels(game);
                Assert.Contains("PAGE 1 / 2", game.Tree(Buttons));
                game.Do("click " + Buttons + "/WELLEBEX_PausePaginationRow/NextPageButton");
                string[] page2 = SlotLabels(game);
                Assert.Contains("PAGE 2 / 2", game.Tree(Buttons));
                // The two pages together hold ten distinct labels, so no entry appears on both
                // pages.
                Assert.Equal(10, page1.Concat(page2).Distinct().Count());
                // On the last page NEXT is disabled, and game.Do reports that there is nothing to
                // click.
                Assert.Contains("nothing to click", game.Do("click " + Buttons + "/WELLEBEX_PausePaginationRow/NextPageButton"));
                game.Do("click " + Buttons + "/WELLEBEX_PausePaginationRow/PrevPageButton");
                Assert.Equal(page1, SlotLabels(game));

                // Each Escape pops one level: DEBUG to the lib drawer, then to the MORE list, then
                // to the unchanged vanilla buttons, and then the pause menu closes.
                game.Do("key Escape");
                Assert.Equal(new[] { "ABOUT", "SETTINGS", "DEBUG" }, SlotLabels(game));
                game.Do("key Escape");
                Assert.Contains("\"<color=#FFFFFF>MORE</color>\"", game.Tree(Breadcrumb));
                game.Do("key Escape");
                Assert.Equal(vanilla, game.Tree(Buttons));
                game.Do("key Escape");
                Assert.False(game.IsActive("InGameUICanvas/pausePanel"));

                // Closed while in a drawer, the pause menu opens again on its vanilla buttons.
                game.Do("key Escape", "click " + More, "click " + Slot(0));
                // Closed while two levels down, the menu reopens on the vanilla buttons, not on
                // the drawer it was closed in.
                WELLEBEXPauseMenu.Close();
                game.Do("key Escape");
                Assert.Equal(vanilla, game.Tree(Buttons));
            }
        }

        [Fact]
        public void AnotherMod_RegistersButtonsAndDrawers_RootDrawerButtonsListed_AndDrivesTheMenu()
        {
            var clicks = new List<string>();
            bool betaVisible = false;
            using (var game = new GameSession())
            {
                try
                {
                    game.StartGame();
                    // Order by priority: ROOT BUTTON -300, ROOT SUB -200, MOD DRAWER -150,
                    // WELLEBEX-LIB, then the -50 entries by label. This root list shows five
                    // entries per page.
                    var zeta = WELLEBEXPauseMenu.RegisterButton("t_api_zeta", "Zeta", () => clicks.Add("zeta"), -50);
                    WELLEBEXPauseMenu.RegisterButton(new PauseMenuButtonRegistration("t_api_beta", "Beta", () => clicks.Add("beta"), -50)
                        { VisibilityCondition = () => betaVisible });
                    WELLEBEXPauseMenu.RootDrawer.AddButton("t_api_root", "Root Button", () => clicks.Add("root"), -300);
                    // Arguments: not paginated, priority -200.
                    var rootSub = WELLEBEXPauseMenu.RootDrawer.AddSubmenu("t_api_rootsub", "Root Sub", false, -200);
                    rootSub.AddButton("t_api_throw", "Throws", () => throw new InvalidOperationException("boom"));
                    rootSub.AddButton("t_api_inner", "Inner", () => clicks.Add("inner"));
                    // Arguments: paginated, priority -150, breadcrumb colour #FF0000.
                    var drawer = WELLEBEXPauseMenu.RegisterSubmenu("t_api_drawer", "Mod Drawer", true, -150, "#FF0000");
                    // Within a drawer a lower priority comes first, so Early (1) shows before Late
                    // (5).
                    drawer.AddButton("t_api_late", "Late", () => { }, 5);
                    drawer.AddButton("t_api_early", "Early", () => { }, 1);

                    // IsOpen turns true only through Open; adding entries leaves the menu shut.
                    Assert.False(WELLEBEXPauseMenu.IsOpen);
                    WELLEBEXPauseMenu.Open();
                    Assert.True(WELLEBEXPauseMenu.IsOpen);
                    WELLEBEXPauseMenu.SetMode(PauseMenuMode.Tabbed);
                    Assert.Equal(new[] { "ROOT BUTTON", "ROOT SUB", "MOD DRAWER", "WELLEBEX-LIB", "ZETA" }, SlotLabels(game));

                    betaVisible = true;
                    zeta.Interactable = false;
                    WELLEBEXPauseMenu.RefreshUI();
                    // BETA, now visible, has the same priority as ZETA and sorts ahead of it by
                    // label, which pushes ZETA to slot 0 of page 2.
                    Assert.Equal(new[] { "ROOT BUTTON", "ROOT SUB", "MOD DRAWER", "WELLEBEX-LIB", "BETA" }, SlotLabels(game));
                    game.Do("click " + Buttons + "/WELLEBEX_PausePaginationRow/NextPageButton");
                    // Interactable=false on the returned registration shows as " [off]" after the
                    // RefreshUI above, and that slot cannot be clicked.
                    Assert.Contains("WELLEBEX_PauseSlot_0 [off]\n    Text \"ZETA\"", game.Tree(Buttons));
                    Assert.Contains("nothing to click", game.Do("click " + Slot(0)));
                    // A second unregister of the same id returns false.
                    Assert.True(WELLEBEXPauseMenu.UnregisterButton("t_api_zeta"));
                    Assert.False(WELLEBEXPauseMenu.UnregisterButton("t_api_zeta"));
                    Assert.DoesNotContain("ZETA", SlotLabels(game));

                    // Back on page 1, slot 0 runs ROOT BUTTON's callback, and slot 1 then opens
                    // ROOT SUB.
                    game.Do("click " + Buttons + "/WELLEBEX_PausePaginationRow/PrevPageButton", "click " + Slot(0));
                    game.Do("click " + Slot(1));
                    Assert.Same(rootSub, WELLEBEXPauseMenu.CurrentDrawer);
                    // Equal priorities keep the order in which buttons were added: THROWS was
                    // added before INNER, though INNER sorts first by name.
                    Assert.Equal(new[] { "THROWS", "INNER" }, SlotLabels(game));
                    // The exception from THROWS is caught and logged with its type and message,
                    // and the next click still runs, so "inner" follows "root".
                    game.Do("click " + Slot(0), "click " + Slot(1));
                    Assert.Contains("[WELLEBEXPauseMenu] Error executing button 't_api_throw' callback: System.InvalidOperationException: boom", game.Log);
                    Assert.Equal(new[] { "root", "inner" }, clicks);

                    // PopDrawer returns to the root list, and PushDrawer opens a drawer directly
                    // without clicking its entry.
                    WELLEBEXPauseMenu.PopDrawer();
                    Assert.Same(WELLEBEXPauseMenu.RootDrawer, WELLEBEXPauseMenu.CurrentDrawer);
                    WELLEBEXPauseMenu.PushDrawer(drawer);
                    Assert.Equal(new[] { "EARLY", "LATE" }, SlotLabels(game));
                    Assert.Contains("<color=#FF0000>MOD DRAWER</color>", game.Tree(Breadcrumb));
                    // RemoveButton on the shown drawer updates the slots at once.
                    Assert.True(drawer.RemoveButton("t_api_early"));
                    Assert.Equal(new[] { "LATE" }, SlotLabels(game));

                    // Vanilla mode brings ContinueButton back, and Close then hides pausePanel and
                    // clears IsOpen.
                    WELLEBEXPauseMenu.SetMode(PauseMenuMode.Vanilla);
                    Assert.Contains("ContinueButton", game.Tree(Buttons));
                    WELLEBEXPauseMenu.Close();
                    Assert.False(WELLEBEXPauseMenu.IsOpen);
                    Assert.False(game.IsActive("InGameUICanvas/pausePanel"));
                }
                finally
                {
                    // Unregistering an id that is already gone returns false, as checked above, so
                    // zeta can stay in this list.
                    foreach (var id in new[] { "t_api_zeta", "t_api_beta", "t_api_drawer" }) WELLEBEXPauseMenu.UnregisterButton(id);
                    // RootDrawer entries are removed through the drawer, not through
                    // UnregisterButton.
                    WELLEBEXPauseMenu.RootDrawer.RemoveButton("t_api_root");
                    WELLEBEXPauseMenu.RootDrawer.RemoveButton("t_api_rootsub");
                }
            }
        }

        [Fact]
        public void DrawerSlots_NotPaginatedShowsSixAndWarnsOnTheSeventh_PagedDrawerClampsItsPageWhenButtonsGo()
        {
            using (var game = new GameSession())
            {
                try
                {
                    game.StartGame();
                    // Priority -500 puts this drawer in slot 0 of the root list, and the paged
                    // drawer at -400 takes slot 1.
                    var six = WELLEBEXPauseMenu.RegisterSubmenu("t_slots_six", "Six", false, -500);
                    var paged = WELLEBEXPauseMenu.RegisterSubmenu("t_slots_paged", "Paged", true, -400);
                    for (int i = 1; i <= 7; i++)
                    {
                        six.AddButton("t_six_" + i, "S" + i, () => { });
                        paged.AddButton("t_paged_" + i, "P" + i, () => { });
                    }
                    // The seventh add to the non-paginated drawer logs this warning because it
                    // already holds six buttons.
                    Assert.Contains("[WELLEBEXPauseMenu] Drawer 't_slots_six' has Paginated=false but already contains 6 buttons.", game.Log);

                    game.Do("key Escape", "click " + More, "click " + Slot(0));
                    // Only six slots show, and the pagination row is inactive.
                    Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5", "S6" }, SlotLabels(game));
                    Assert.False(game.IsActive(Buttons + "/WELLEBEX_PausePaginationRow"));

                    game.Do("key Escape", "click " + Slot(1), "click " + Buttons + "/WELLEBEX_PausePaginationRow/NextPageButton");
                    // Five buttons fit per page, so page 2 holds P6 and P7.
                    Assert.Equal(new[] { "P6", "P7" }, SlotLabels(game));
                    paged.RemoveButton("t_paged_6");
                    paged.RemoveButton("t_paged_7");
                    // Once page 2 is empty the drawer falls back to page 1, and the count reads 1
                    // / 1.
                    Assert.Equal(new[] { "P1", "P2", "P3", "P4", "P5" }, SlotLabels(game));
                    Assert.Contains("\"PAGE 1 / 1\"", game.Tree(Buttons));
                }
                finally
                {
                    WELLEBEXPauseMenu.UnregisterButton("t_slots_six");
                    WELLEBEXPauseMenu.UnregisterButton("t_slots_paged");
                }
            }
        }

        [Fact]
        public void DrawerRightPanel_ReplacesPlayersList_WithHeaderCardsEntriesButtons_AndLeavingBringsPlayersBack()
        {
            var clicks = new List<string>();
            using (var game = new GameSession())
            {
                try
                {
                    game.StartGame();
                    var drawer = WELLEBEXPauseMenu.RegisterSubmenu("t_rp_drawer", "Roster", true, -500);
                    // A second drawer with its own right-panel card, used later to show one
                    // drawer's cards replacing another's.
                    WELLEBEXPauseMenu.RegisterSubmenu("t_rp_other", "Other", true, -499).RightPanel.AddCard("other", "Other");
                    // Sets the header text, count text and title colour; the call returns the
                    // panel, so further calls chain on it.
                    var panel = drawer.RightPanel.SetHeader("TEAM", "(1/8)", "#FFD700");
                    // The card gets an id, title, subtitle, a null fourth argument, a click
                    // callback and height 60; its left button shows only while hovered because
                    // alwaysVisible is false.
                    var card = panel.AddCard("alpha", "Alpha", "Leader", null, () => clicks.Add("card"), 60f)
                        .AddRightButton("r", null, "Kick", () => clicks.Add("right"))
                        .AddLeftButton("l", null, "Locate", () => clicks.Add("left"), alwaysVisible: false)
                        .SetRightText("LV 3", "#00FF00");
                    // An entry given a 4x4 sprite shows a PlayerIcon before its name.
                    panel.AddEntry("beta", "Beta", null, Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero));
                    var button = panel.AddButton("go", "Go Now", () => clicks.Add("button"));

                    game.Do("key Escape", "click " + More, "click " + Slot(0));
                    // Entering a drawer with right-panel content hides the players list.
                    Assert.False(game.IsActive(Players));
                    string shown = game.Tree(RightPanel);
                    Assert.Contains("ConnectedPlayers \"<color=#FFD700>TEAM</color>\"", shown);
                    Assert.Contains("ConnectedPlayersCountIndicatorText \"(1/8)\"", shown);
                    // The subtitle goes on a second line of the same text, in grey, smaller and
                    // with tighter line height.
                    Assert.Contains("PlayerName \"Alpha\\n<line-height=85%><size=72%><color=#AAAAAA>Leader</color></size></line-height>\"", shown);
                    Assert.Contains("WELLEBEX_RightText \"<color=#00FF00>LV 3</color>\"", shown);
                    Assert.Contains("WELLEBEX_CardBtn_r", shown);
                    // The left button is absent from the tree until the card is hovered.
                    Assert.DoesNotContain("WELLEBEX_CardLeftBtn_l", shown);
                    Assert.Contains("WELLEBEX_RightCard_beta\n    PlayerIcon\n    PlayerName \"Beta\"", shown);
                    Assert.Contains("WELLEBEX_RightBtn_go\n    Text \"GO NOW\"", shown);
                    Assert.DoesNotContain("EscapePlayerUI", shown);

                    string alpha = RightPanel + "/WELLEBEX_RightCard_alpha";
                    // Hovering shows the left button, and leaving hides it again.
                    game.Do("hover " + alpha);
                    Assert.True(game.IsActive(alpha + "/WELLEBEX_CardLeftBtn_l"));
                    game.Do("click " + alpha + "/WELLEBEX_CardLeftBtn_l", "leave " + alpha, "click " + alpha + "/WELLEBEX_CardBtn_r",
                        "click " + alpha, "click " + RightPanel + "/WELLEBEX_RightBtn_go");
                    Assert.False(game.IsActive(alpha + "/WELLEBEX_CardLeftBtn_l"));
                    // Each control fires only its own callback, in click order.
                    Assert.Equal(new[] { "left", "right", "card", "button" }, clicks);

                    // Items changed while shown.
                    button.SetInteractable(false).SetLabel("Later");
                    // These setters chain and take effect while the panel is shown.
                    card.SetText("Alpha Prime").SetRightText("LV 4").SetHeight(90f).SetSelected(true, "#336699");
                    var alphaObject = game.Find(alpha);
                    // What shows is the image under the button's tint.
                    Color Shown() => alphaObject.GetComponent<Image>().color * alphaObject.GetComponent<Button>().colors.normalColor;
                    // #336699 gives 0x33/255 = 0.2, 0x66/255 = 0.4 and 0x99/255 = 0.6.
                    Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), Shown());
                    Assert.Equal(90f, alphaObject.GetComponent<LayoutElement>().preferredHeight);
                    card.SetBackgroundColor("#FF0000");
                    // A background colour set after the selection is the colour that shows.
                    Assert.Equal(Color.red, Shown());
                    panel.RemoveElement("beta");
                    panel.AddCard("gamma", "Gamma");
                    // A title set without a colour shows as plain text.
                    panel.SetTitle("SQUAD", "(2/8)");
                    var art = new GameObject("Art", typeof(RectTransform));
                    panel.SetCustomContent(art);
                    // The wait lets the removed entry's object go before the tree is read.
                    game.Do("wait 0.1");
                    shown = game.Tree(RightPanel);
                    Assert.Contains("WELLEBEX_RightBtn_go [off]\n    Text \"LATER\"", shown);
                    Assert.Contains("PlayerName \"Alpha Prime\"", shown);
                    Assert.Contains("WELLEBEX_RightText \"<color=#00FF00>LV 4</color>\"", shown);
                    Assert.DoesNotContain("beta", shown);
                    Assert.Contains("WELLEBEX_RightCard_gamma", shown);
                    Assert.Contains("ConnectedPlayers \"SQUAD\"\n    ConnectedPlayersCountIndicatorText \"(2/8)\"", shown);
                    Assert.Contains("WELLEBEX_RightCustomContent_Art", shown);
                    var badge = new GameObject("Badge", typeof(RectTransform));
                    card.AttachCustomContent(badge);

                    game.Do("key Escape");
                    Assert.False(game.IsActive(RightPanel));
                    Assert.True(art != null && !art.activeSelf); // the mod's own content is set aside, not destroyed
                    string players = game.Tree(Players);
                    // The vanilla header and count come back as the game set them.
                    Assert.Contains("ConnectedPlayers \"CONNECTED PLAYERS\"\n    ConnectedPlayersCountIndicatorText \"(2/4)\"", players);
                    Assert.Contains("EscapePlayerUI_Friend", players);

                    // A drawer without right-panel content keeps the players list.
                    game.Do("click " + Slot(Array.IndexOf(SlotLabels(game), "WELLEBEX-LIB")));
                    // WELLEBEX-LIB has no right-panel content, so the players list stays.
                    Assert.True(game.IsActive(Players));

                    // Another drawer's panel replaces these cards; a card's own content is set aside with them and comes back.
                    game.Do("key Escape", "click " + Slot(1), "key Escape", "click " + Slot(0));
                    // The badge is back under the alpha card and active.
                    Assert.True(badge != null && badge.activeInHierarchy && badge.transform.parent.name == "WELLEBEX_RightCard_alpha");
                }
                finally
                {
                    WELLEBEXPauseMenu.UnregisterButton("t_rp_drawer");
                    WELLEBEXPauseMenu.UnregisterButton("t_rp_other");
                }
            }
        }

        [Fact]
        public void EscapeClosesTopmostFirst_PopupOverPanel_ScreenPopup_Screen_ThenTabs_ThenPause_EnterAnswersPopupOverPanel()
        {
            using (var game = new GameSession())
            {
                game.StartGame();
                // Slot 0 opens WELLEBEX-LIB, and slot 1 opens its SETTINGS, which is the lib's
                // panel.
                game.Do("key Escape", "click " + More, "click " + Slot(0), "click " + Slot(1));
                const string panel = "InGameUICanvas/WELLEBEX_Panel_wellebex_lib_settings";
                Assert.True(game.IsActive(panel));

                // Enter answers a popup even while a panel is open.
                bool yes = false;
                WELLEBEXPopup.ShowInfo("Hello", "Over the panel", "OK", () => yes = true, dismissOnEscape: true);
                // Return answers the top popup and runs its callback, while the panel stays open.
                game.Do("key Return");
                Assert.True(yes);
                Assert.Equal(0, InitUI.PopupManager.GetPopupCount);
                Assert.True(game.IsActive(panel));

                // A popup over a panel is closed first, then the panel; the pause menu stays in its drawer.
                WELLEBEXPopup.ShowInfo("Hello", "Over the panel", "OK", null, dismissOnEscape: true);
                // The first Escape closes only the popup, and the second closes the panel.
                game.Do("key Escape");
                Assert.Equal(0, InitUI.PopupManager.GetPopupCount);
                Assert.True(game.IsActive(panel));
                game.Do("key Escape");
                Assert.False(game.IsActive(panel));
                // After the panel closes, the pause menu is still on the lib drawer level.
                Assert.Contains("<color=#FFFFFF>WELLEBEX-LIB</color>", game.Tree(Breadcrumb));

                // The example screen (opened from the pause menu) with its popup: popup, then screen.
                game.Do("click " + More);
                // EXAMPLES is found by label, and its slot 3 opens the example screen.
                game.Do("click " + Slot(Array.IndexOf(SlotLabels(game), "EXAMPLES")), "click " + Slot(3));
                const string screen = "InGameUICanvas/WELLEBEX_CustomScreen_wellebex_example_screen";
                // The screen's first slot shows a popup.
                game.Do("click " + screen + "/Buttons/Buttons/WELLEBEX_ScreenSlot_0");
                Assert.Equal(1, InitUI.PopupManager.GetPopupCount);
                game.Do("key Escape");
                Assert.Equal(0, InitUI.PopupManager.GetPopupCount);
                Assert.True(game.IsActive(screen));
                game.Do("key Escape");
                Assert.False(game.IsActive(screen));
                // Closing the screen leaves the game unpaused instead of returning to the pause
                // menu.
                Assert.False(InGameUI.IsGamePaused);

                // Tabs step back before the pause menu closes.
                game.Do("key Escape", "click " + More, "click " + Slot(0));
                // Escape from a drawer goes back to the root list, whose slot 0 is active.
                game.Do("key Escape");
                Assert.True(game.IsActive(Slot(0)));
                game.Do("key Escape");
                // The next Escape returns to the vanilla buttons, and the one after unpauses and
                // hides pausePanel.
                Assert.True(game.IsActive(Buttons + "/ContinueButton"));
                game.Do("key Escape");
                Assert.False(InGameUI.IsGamePaused);
                Assert.False(game.IsActive("InGameUICanvas/pausePanel"));
            }
        }
    }
}
