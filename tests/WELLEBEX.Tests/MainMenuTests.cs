/*
 * Drives the main menu by path through a GameSession: game.Do clicks or presses keys, and
 * game.Tree returns an indented text dump of a subtree, where a disabled object carries " [off]"
 * and a text child shows as Text "…". The MORE button swaps the vanilla buttons for numbered
 * WELLEBEX_ModSlot_ objects filled from the current drawer, so every check reads those slots.
 * WELLEBEXMainMenu is reached through static members, so tests that add entries take them back
 * out, mostly in finally blocks.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using WELLEBEX.MainMenu;
using Xunit;

namespace WELLEBEX.Tests
{
    public class MainMenuTests
    {
        /// <summary>
        /// Slots, the pagination row and the breadcrumb bar are all children of this vanilla
        /// buttons object, so one Tree of it shows the whole menu state.
        /// </summary>
        private const string Buttons = "MainMenuCanvas/Buttons";
        /// <summary>
        /// Inside a drawer this same button is the back button: it reads "&lt; MAIN MENU" on the
        /// root list and "&lt; MORE" one level down, and a click steps up one level.
        /// </summary>
        private const string More = Buttons + "/WELLEBEX_MoreButton";
        private const string Popups = "InitUI/PopupCanvas";

        /// <summary>
        /// Slot(0) is the top slot of the current page, so the same index names a different entry
        /// after a page turn.
        /// </summary>
        private static string Slot(int i) => Buttons + "/WELLEBEX_ModSlot_" + i;

        // The labels of the filled slots, top to bottom ("[off]" kept for disabled ones).
        private static string[] SlotLabels(GameSession game) =>
            Regex.Matches(game.Tree(Buttons), "WELLEBEX_ModSlot_\\d( \\[off\\])?\\s+Text \"([^\"]+)\"")
                .Select(m => m.Groups[2].Value + m.Groups[1].Value).ToArray();

        /// <summary>
        /// Takes the last child, the popup added most recently; with no popup open, GetChild is
        /// given -1 and throws, so call this only while a popup is shown.
        /// </summary>
        private static string TopPopup(GameSession game) =>
            Popups + "/" + game.Find(Popups).transform.GetChild(game.Find(Popups).transform.childCount - 1).name;

        [Fact]
        public void More_ListsEntries_LibDrawerHoldsAboutAndSettings_AboutPopup_BackAndEscapeStepOut()
        {
            using (var game = new GameSession())
            {
                game.Do("click " + More);
                string root = game.Tree(Buttons);
                Assert.Equal(new[] { "WELLEBEX-LIB", "EXAMPLES" }, SlotLabels(game));
                Assert.DoesNotContain("StartHostButton", root);
                // Two entries fit on one page, so the count reads 1 / 1 and NEXT is disabled.
                Assert.Contains("\"PAGE 1 / 1\"", root);
                Assert.Contains("NextPageButton [off]", root);
                Assert.Contains("\"< MAIN MENU\"", root);
                Assert.Contains("BreadcrumbText \"<color=#FFFFFF>MORE</color>\"", root);

                game.Do("click " + Slot(0));
                string drawer = game.Tree(Buttons);
                Assert.Equal(new[] { "ABOUT", "SETTINGS" }, SlotLabels(game));
                // Slot 3 still exists though only two slots carry text, so unused slots stay in
                // the tree without a label and SlotLabels skips them; this drawer shows no page
                // count.
                Assert.Contains("WELLEBEX_ModSlot_3", drawer);
                Assert.DoesNotContain("PAGE", drawer);
                Assert.Contains("\"< MORE\"", drawer);
                Assert.Contains("<color=#FFFFFF>WELLEBEX-LIB</color>", drawer);

                game.Do("click " + Slot(0));
                string about = game.Tree(TopPopup(game));
                Assert.Contains("Title \"WELLEBEX-Lib\"", about);
                Assert.Contains("WELLEBEX-Lib v0.1.0", about);
                // The newline and deeper indent put Text one level under YesButton, so the
                // button's own label is "Awesome".
                Assert.Contains("YesButton\n      Text \"Awesome\"", about);
                Assert.DoesNotContain("NoButton", about);
                Assert.DoesNotContain("CloseButton", about);
                Assert.Equal("64B5F6", ColorUtility.ToHtmlStringRGB(game.Find(TopPopup(game) + "/Title").GetComponent<TMP_Text>().color));
                game.Do("click " + TopPopup(game) + "/Buttons/YesButton");
                Assert.Equal(0, game.Find(Popups).transform.childCount);

                // In the lib drawer the More button acts as back, so this click returns to the
                // root list instead of opening MORE again.
                game.Do("click " + More);
                Assert.Equal(new[] { "WELLEBEX-LIB", "EXAMPLES" }, SlotLabels(game));
                // Escape after opening EXAMPLES steps back one level only, to the root list.
                game.Do("click " + Slot(1), "key Escape");
                Assert.Equal(new[] { "WELLEBEX-LIB", "EXAMPLES" }, SlotLabels(game));
                // A second Escape leaves MORE: the vanilla buttons return, the More button reads
                // "MORE" again and no slot is left in the tree.
                game.Do("key Escape");
                string vanilla = game.Tree(Buttons);
                foreach (string button in new[] { "StartHostButton", "FindGameButton", "SettingsButton", "QuitGameButton" })
                    Assert.Contains(button, vanilla);
                Assert.Contains("WELLEBEX_MoreButton\n    Text \"MORE\"", vanilla);
                Assert.DoesNotContain("WELLEBEX_ModSlot", vanilla);
            }
        }

        [Fact]
        public void AnotherMod_RegistersButtonsSubmenusAndRootDrawerButtons_TheyShowPagedAndNavigate()
        {
            // Each callback adds a different power of ten, so the total shows which ones ran: 101
            // is MOD BUTTON plus ZZ ROOT DRAWER, and 111 adds LEAF.
            int clicks = 0;
            try
            {
                using (var game = new GameSession())
                {
                    WELLEBEXMainMenu.RegisterButton("t_mm_button", "Mod Button", () => clicks += 1);
                    MainMenuDrawer sub = WELLEBEXMainMenu.RegisterSubmenu("t_mm_sub", "Mod Sub", paginated: false);
                    MainMenuDrawer nested = sub.AddSubmenu("t_mm_nested", "Nested", breadcrumbHex: "#FF8800");
                    nested.AddButton("t_mm_leaf", "Leaf", () => clicks += 10);
                    WELLEBEXMainMenu.RootDrawer.AddButton("t_mm_rootdrawer", "Zz Root Drawer", () => clicks += 100);

                    game.Do("click " + More);
                    // Registered buttons, submenus and RootDrawer entries share one root list,
                    // shown in upper case. Five entries at three per page need two pages:
                    // WELLEBEX-LIB first, then EXAMPLES, MOD BUTTON, MOD SUB and ZZ ROOT DRAWER by
                    // name.
                    Assert.Equal(new[] { "WELLEBEX-LIB", "EXAMPLES", "MOD BUTTON" }, SlotLabels(game));
                    Assert.Contains("\"PAGE 1 / 2\"", game.Tree(Buttons));
                    game.Do("click " + Slot(2), "click " + Buttons + "/WELLEBEX_PaginationRow/NextPageButton");
                    Assert.Equal(new[] { "MOD SUB", "ZZ ROOT DRAWER" }, SlotLabels(game));
                    Assert.Contains("\"PAGE 2 / 2\"", game.Tree(Buttons));
                    // Slot 1 on page 2 is ZZ ROOT DRAWER, so clicks goes from 1 to 101.
                    game.Do("click " + Slot(1));
                    Assert.Equal(101, clicks);

                    game.Do("click " + Slot(0), "click " + Slot(0));
                    Assert.Same(nested, WELLEBEXMainMenu.CurrentDrawer);
                    Assert.Equal(new[] { "LEAF" }, SlotLabels(game));
                    Assert.Contains("\"< MOD SUB\"", game.Tree(More));
                    // Ancestors show in grey #888888 with #555555 separators, and the current
                    // level shows in the breadcrumbHex given to AddSubmenu.
                    Assert.Contains("<color=#888888>MOD SUB</color> <color=#555555>/</color> <color=#FF8800>NESTED</color>",
                        game.Tree(Buttons + "/WELLEBEX_BreadcrumbBar"));
                    game.Do("click " + Slot(0));
                    Assert.Equal(111, clicks);
                }
            }
            finally
            {
                WELLEBEXMainMenu.RootDrawer.RemoveButton("t_mm_rootdrawer");
            }
        }

        [Fact]
        public void Registrations_SortByPriorityThenLabel_HideDisableAndReplaceByIdInAnyCase()
        {
            bool visible = false;
            try
            {
                using (var game = new GameSession())
                {
                    MainMenuDrawer drawer = WELLEBEXMainMenu.RegisterSubmenu("t_mm_rules", "Rules", priority: -200);
                    drawer.AddButton("a", "First", () => { });
                    drawer.AddButton("b", "Second", () => { });
                    WELLEBEXMainMenu.RegisterButton("t_mm_b", "Beta", () => { });
                    WELLEBEXMainMenu.RegisterButton("t_mm_a", "alpha", () => { });
                    WELLEBEXMainMenu.RegisterButton(new MainMenuButtonRegistration("t_mm_hidden", "Hidden", () => { }) { VisibilityCondition = () => visible });
                    WELLEBEXMainMenu.RegisterButton(new MainMenuButtonRegistration("t_mm_off", "Off", () => { }, -150) { Interactable = false });

                    game.Do("click " + More);
                    // RULES (-200) comes before OFF (-150), which comes before WELLEBEX-LIB.
                    // HIDDEN is missing because its condition is false, and OFF is marked "
                    // [off]".
                    Assert.Equal(new[] { "RULES", "OFF [off]", "WELLEBEX-LIB" }, SlotLabels(game));
                    Assert.Contains("nothing to click", game.Do("click " + Slot(1)));

                    // An upper-case id removes the entry registered as "t_mm_off", so ids match in
                    // any case.
                    WELLEBEXMainMenu.UnregisterButton("T_MM_OFF");
                    // This id differs from the submenu "t_mm_rules" only in case, so the plain
                    // button replaces that submenu entry.
                    WELLEBEXMainMenu.RegisterButton("T_MM_RULES", "Rules Again", () => { }, -200);
                    visible = true;
                    WELLEBEXMainMenu.RefreshUI();
                    // Labels compare ignoring case: "alpha" before "Beta" before "EXAMPLES" before
                    // "Hidden". WELLEBEX-LIB sorts ahead of all of them, so a page of three splits
                    // the list after ALPHA.
                    Assert.Equal(new[] { "RULES AGAIN", "WELLEBEX-LIB", "ALPHA" }, SlotLabels(game));
                    game.Do("click " + Buttons + "/WELLEBEX_PaginationRow/NextPageButton");
                    Assert.Equal(new[] { "BETA", "EXAMPLES", "HIDDEN" }, SlotLabels(game));

                    WELLEBEXMainMenu.PushDrawer(drawer);
                    // Id "A" replaces "a", and the shown slots update without a RefreshUI call.
                    drawer.AddButton("A", "First Replaced", () => { });
                    Assert.True(drawer.RemoveButton("B"));
                    Assert.Equal(new[] { "FIRST REPLACED" }, SlotLabels(game));
                }
            }
            finally
            {
                foreach (string id in new[] { "t_mm_a", "t_mm_b", "t_mm_hidden", "t_mm_rules" }) WELLEBEXMainMenu.UnregisterButton(id);
            }
        }

        [Fact]
        public void ThrowingClick_GoesToCrashHandler_ModeAndDrawerCallsDriveTheView()
        {
            using (var game = new GameSession())
            {
                MainMenuDrawer drawer = WELLEBEXMainMenu.RegisterSubmenu("t_mm_calls", "Calls", priority: -200);
                drawer.AddButton("t_mm_throw", "Throw", () => throw new MissingMethodException("Method not found: 'void Some.Mod.Call()'"));

                WELLEBEXMainMenu.PushDrawer(drawer);
                Assert.Same(drawer, WELLEBEXMainMenu.CurrentDrawer);
                Assert.Equal(new[] { "THROW" }, SlotLabels(game));
                game.Do("click " + Slot(0));
                Assert.Contains("[WELLEBEXMainMenu] Error executing button 't_mm_throw' callback", game.Log);
                Assert.Contains("[WELLEBEXCrashHandler] Compatibility crash caught in MainMenu button 't_mm_throw'", game.Log);
                Assert.Contains("Title \"WELLEBEX-LIB CRASH\"", game.Tree(TopPopup(game)));

                WELLEBEXMainMenu.PopDrawer();
                Assert.Same(WELLEBEXMainMenu.RootDrawer, WELLEBEXMainMenu.CurrentDrawer);
                Assert.Contains("CALLS", SlotLabels(game));
                // Vanilla mode shows the vanilla buttons again; Tabbed hides them and brings back
                // the root list's slots.
                WELLEBEXMainMenu.SetMode(MainMenuMode.Vanilla);
                Assert.True(game.IsActive(Buttons + "/StartHostButton"));
                WELLEBEXMainMenu.SetMode(MainMenuMode.Tabbed);
                Assert.False(game.IsActive(Buttons + "/StartHostButton"));
                Assert.Contains("CALLS", SlotLabels(game));
                WELLEBEXMainMenu.UnregisterButton("t_mm_calls");
            }
        }
    }
}
