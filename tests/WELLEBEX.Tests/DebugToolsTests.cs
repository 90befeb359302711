/*
 * Exercises the Debug submenu that the library adds to the in-game pause menu: fake player cards,
 * test action buttons, username cycling, the info banner, hierarchy dumps and a deliberate API
 * crash. Each test gets its session from DebugMenu, which first resets static state left by
 * earlier sessions and then usually opens the submenu; Press selects the right page and clicks a
 * button by its label. Results are read from the InfoBanner tree, the player-card tree, the popup
 * canvas and the log.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using WELLEBEX.PauseMenu;
using Xunit;
using DebugTools = WELLEBEX.Debug.WELLEBEXDebug;

namespace WELLEBEX.Tests
{
    public class DebugToolsTests
    {
        private const string Menu = "InGameUICanvas/pausePanel/Buttons/Buttons/";
        private const string Players = "InGameUICanvas/pausePanel/Players/Players/";
        private const string Popups = "InitUI/PopupCanvas";
        /// <summary>
        /// Must follow the submenu's own order: Press turns a position into a page of five and a
        /// slot, so ADD FAKE PLAYER is page 1 slot 0 and TEST INFO TEXT, index 7, is page 2 slot 2.
        /// </summary>
        private static readonly string[] Buttons = { "ADD FAKE PLAYER", "REMOVE FAKE PLAYER", "CLEAR FAKE PLAYERS", "ADD TEST ACTION BTN",
            "CLEAR TEST ACTION BTNS", "RANDOM FAKE NAME LEN", "CYCLE TEST USERNAME", "TEST INFO TEXT", "DUMP HIERARCHY", "TEST API CRASH" };

        /// <summary>
        /// Removing with no fake players only gives a message; two adds name the second Bot_2 and
        /// count 2, each card gets an icon, a name and a voice slider at 1, hovering shows a kick
        /// button that leaving hides, and kicking removes the row.
        /// </summary>
        [Fact]
        public void FakePlayers_AreAdded_ShowKickOnHover_AndAreKickedRemovedRenamedAndCleared()
        {
            using (var game = DebugMenu())
            {
                Press(game, "REMOVE FAKE PLAYER");
                Assert.Contains("No fake players to remove.", Banner(game));
                Press(game, "ADD FAKE PLAYER");
                Press(game, "ADD FAKE PLAYER");
                Assert.Contains("Spawned fake player 'Bot_2' (2 active)", Banner(game));
                Assert.Contains("EscapePlayerUI_Fake_Bot_1\n    PlayerIcon\n    PlayerName \"Bot_1\"\n    VoiceSide\n      VoiceIcon\n      VoiceChatSlider 1\n", game.Tree(Players));
                // The log must show the new volume with two decimals, 1.5 as 1.50.
                game.Do($"slide {Players}EscapePlayerUI_Fake_Bot_1/VoiceSide/VoiceChatSlider 1.5");
                Assert.Contains("[WELLEBEX Debug] Bot_1 volume: 1.50", game.Log);

                game.Do($"hover {Players}EscapePlayerUI_Fake_Bot_2");
                Assert.True(game.IsActive(Players + "EscapePlayerUI_Fake_Bot_2/KickButton"));
                game.Do($"leave {Players}EscapePlayerUI_Fake_Bot_2");
                Assert.False(game.IsActive(Players + "EscapePlayerUI_Fake_Bot_2/KickButton"));
                game.Do($"hover {Players}EscapePlayerUI_Fake_Bot_2", $"click {Players}EscapePlayerUI_Fake_Bot_2/KickButton");
                Assert.Contains("Kicked Bot_2 (Fake Player)!", Banner(game));
                Assert.DoesNotContain("Bot_2", game.Tree(Players));

                // Only Bot_1 is left after the kick, so one player is renamed, and its name is no
                // longer Bot_1.
                Press(game, "RANDOM FAKE NAME LEN");
                Assert.Contains("Randomized name lengths for 1 fake player(s).", Banner(game));
                Assert.DoesNotContain("PlayerName \"Bot_1\"", game.Tree(Players));
                Press(game, "REMOVE FAKE PLAYER");
                Assert.Contains("Removed fake player. Remaining: 0", Banner(game));
                // Pressed with no fake players left; the single ADD after it is expected to report
                // 2 active.
                Press(game, "RANDOM FAKE NAME LEN");
                Press(game, "ADD FAKE PLAYER");
                Assert.Contains("(2 active)", Banner(game));
                Press(game, "CLEAR FAKE PLAYERS");
                Assert.Contains("Cleared all fake player rows.", Banner(game));
                Assert.DoesNotContain("Fake", game.Tree(Players));
            }
        }

        /// <summary>
        /// With one action, the fake card's tree holds the button with a sprite, and the action
        /// also works on the Friend card; with four actions, the card's tree has no action buttons
        /// until hovered, then shows them a page at a time with a next arrow (action 3 on the first
        /// page, action 4 on the next) and no voice slider.
        /// </summary>
        [Fact]
        public void TestActions_GoOnEveryCard_ShowOnHoverWithPages_AndTheSpeakerTakesTheSlidersRoom()
        {
            using (var game = DebugMenu())
            {
                try
                {
                    Press(game, "ADD FAKE PLAYER");
                    Press(game, "ADD TEST ACTION BTN");
                    Assert.Contains("Added 'Test Action 1' (", Banner(game));
                    Assert.NotNull(game.Find(Players + "EscapePlayerUI_Fake_Bot_1/WELLEBEX_ActionBtn_dbg_action_1").GetComponent<UnityEngine.UI.Image>().sprite);
                    game.Do($"hover {Players}EscapePlayerUI_Friend", $"click {Players}EscapePlayerUI_Friend/WELLEBEX_ActionBtn_dbg_action_1");
                    Assert.Contains("Test Action #1 clicked on Friend!", Banner(game));

                    for (int i = 2; i <= 4; i++) Press(game, "ADD TEST ACTION BTN");
                    const string fake = Players + "EscapePlayerUI_Fake_Bot_1";
                    Assert.DoesNotContain("ActionBtn", game.Tree(fake));
                    game.Do($"hover {fake}");
                    Assert.Contains("WELLEBEX_NextArrow", game.Tree(fake));
                    Assert.Contains("WELLEBEX_ActionBtn_dbg_action_3", game.Tree(fake));
                    game.Do($"click {fake}/WELLEBEX_NextArrow");
                    Assert.Contains("WELLEBEX_ActionBtn_dbg_action_4", game.Tree(fake));
                    Assert.DoesNotContain("dbg_action_3", game.Tree(fake));
                    Assert.DoesNotContain("VoiceChatSlider", game.Tree(fake));
                    // With the slider gone, clicking the speaker icon opens a volume popup titled
                    // with the player's name in capitals.
                    game.Do($"leave {fake}", $"click {fake}/VoiceSide/VoiceIcon");
                    Assert.Contains("BOT_1 - VOICE VOLUME", game.Tree(Popups));
                    game.Do($"click {Popups}/{TopPopup(game)}/Buttons/YesButton");

                    Press(game, "CLEAR TEST ACTION BTNS");
                    Assert.Contains("Cleared dynamic test action buttons.", Banner(game));
                    Assert.DoesNotContain("dbg_action", game.Tree(Players));
                }
                finally
                {
                    // Removed through the public API even when an assertion fails, so no
                    // dbg_action buttons stay registered for later tests.
                    for (int i = 1; i <= 4; i++) WELLEBEXPauseMenu.RemovePlayerActionButton("dbg_action_" + i);
                }
            }
        }

        /// <summary>
        /// The first press may land on any of the four names, so the test finds it from the banner
        /// and then expects the next one, wrapping: if the first is the fourth name, the second
        /// press gives the first; the new name reaches both the card and PlayerData.username.
        /// </summary>
        [Fact]
        public void CycleTestUsername_RenamesTheLocalPlayer_ThroughItsNames()
        {
            string[] names = { "Telvivan", "Player_123", "Sir_LongUsername_The_Third", "JALNODOR" };
            using (var game = DebugMenu())
            {
                Press(game, "CYCLE TEST USERNAME");
                // The closing quote stops a name from matching a longer one that starts with it;
                // FindIndex gives -1 if none matches, and names[-1] then throws.
                int first = Array.FindIndex(names, n => Banner(game).Contains("Local username set to: " + n + "\""));
                Assert.Contains($"PlayerName \"{names[first]}\"", game.Tree(Players));
                Press(game, "CYCLE TEST USERNAME");
                Assert.Contains($"PlayerName \"{names[(first + 1) % 4]}\"", game.Tree(Players));
                Assert.Equal(names[(first + 1) % 4], PlayerController.PlayerClient.Value.PlayerData.username);
            }
        }

        /// <summary>
        /// The banner's canvas overrides sorting with a positive order so it draws on top; 2.9 s
        /// and 3.1 s bracket its three-second life.
        /// </summary>
        [Fact]
        public void TestInfoText_ShowsTheBannerOnTop_ForThreeSeconds()
        {
            using (var game = DebugMenu())
            {
                Press(game, "TEST INFO TEXT");
                Assert.Contains("InfoText \"[WELLEBEX Debug] Top-layer InfoText banner test (", Banner(game));
                Canvas canvas = game.Find("InGameUICanvas/InfoBanner").GetComponent<Canvas>();
                Assert.True(canvas.overrideSorting && canvas.sortingOrder > 0);
                game.Do("wait 2.9");
                Assert.True(game.IsActive("InGameUICanvas/InfoBanner"));
                game.Do("wait 0.2");
                Assert.False(game.IsActive("InGameUICanvas/InfoBanner"));
            }
        }

        /// <summary>
        /// From the main menu (inGame false), MORE, slot 0 and slot 1 open the library's settings
        /// panel, whose dump button logs the hierarchy and shows Diagnostics Exported; the Debug
        /// submenu's DUMP HIERARCHY then logs again in game, where it reports
        /// MainMenuManager.Instance as null.
        /// </summary>
        [Fact]
        public void DumpHierarchy_FromSettingsAndFromDebug_LogsTheParts_AndNamesWhatIsAbsent()
        {
            using (var game = DebugMenu(inGame: false))
            {
                game.Do("click MainMenuCanvas/Buttons/WELLEBEX_MoreButton", "click MainMenuCanvas/Buttons/WELLEBEX_ModSlot_0", "click MainMenuCanvas/Buttons/WELLEBEX_ModSlot_1",
                    "click InGameUICanvas/WELLEBEX_Panel_wellebex_lib_settings/Panel/Scroll View/Viewport/Content/wellebex_pref_dump/wellebex_pref_dump_Btn");
                Assert.Contains("Diagnostics Exported", game.Tree(Popups));
                // The log so far; the later dump is taken as whatever the log adds after this
                // length, which holds only while the log just grows.
                string export = game.Log;
                foreach (string part in new[] { "=== [WELLEBEX] SETTINGS HIERARCHY DUMP ===", "Content: 'Content' (childCount=",
                    "PopupParent: 'PopupCanvas' (childCount=0", "PopupPrefab: 'MenuPopup'", "'YesButton' (activeSelf=True",
                    "Main Menu Buttons Container: 'Buttons' under parent 'MainMenuCanvas'", "'StartHostButton' (activeSelf=False", "TMP_Text: \"HOST GAME\"" })
                    Assert.Contains(part, export);
                game.Do($"click {Popups}/{TopPopup(game)}/Buttons/YesButton", "key Escape", "key Escape", "key Escape");

                OpenDebug(game);
                Press(game, "DUMP HIERARCHY");
                Assert.Contains("Hierarchy Dumped", game.Tree(Popups));
                string dump = game.Log.Substring(export.Length);
                Assert.Contains("PopupParent: 'PopupCanvas'", dump);
                Assert.Contains("MainMenuManager.Instance is null! (Not in MainMenu scene?)", dump);
            }
        }

        /// <summary>
        /// The crash comes from the library's own Debug button, so the popup names WELLEBEX-Lib
        /// (v0.1.0) as the mod and has no Expected line; Escape dismisses it like Ignore, leaving
        /// the pause menu open and no quit requested.
        /// </summary>
        [Fact]
        public void TestApiCrash_ShowsTheCrashPopup_AndEscapeClosesIt()
        {
            using (var game = DebugMenu())
            {
                Press(game, "TEST API CRASH");
                Assert.Contains("Compatibility crash caught in PauseMenu button 'wellebex_dbg_crash_missing_method'!", game.Log);
                string popup = game.Tree(Popups);
                foreach (string part in new[] { "WELLEBEX-LIB CRASH", "Mod:</b> <color=#FFD54F>WELLEBEX-Lib (v0.1.0)", "MissingMethodException", "WELLEBEX.ZUIAPI.OpenQuantumHoloMenu_v2" })
                    Assert.Contains(part, popup);
                Assert.DoesNotContain("Expected", popup);

                game.Do("key Escape");
                Assert.DoesNotContain("CRASH", game.Tree(Popups));
                Assert.True(game.IsActive("InGameUICanvas/pausePanel"));
                Assert.False(EngineHost.QuitRequested);
            }
        }

        // Plugin.Awake adds the Debug submenu once a process (WELLEBEXDebug's guard); the tests start the plug-in many times.
        private static GameSession DebugMenu(bool inGame = true)
        {
            // The static event keeps handlers from earlier sessions; removing this one first stops
            // the next plug-in start from adding a second copy, and removing a handler that is not
            // subscribed does nothing.
            WELLEBEXPauseMenu.OnPlayerCardsRefreshed -= DebugTools.RefreshFakePlayerCards;
            // SetValue takes null as the target because the field is static; if the field were
            // renamed, GetField would give null and this line would throw.
            typeof(DebugTools).GetField("_debugDrawerInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var game = new GameSession();
            // Tests that start from the main menu pass false and open the submenu later.
            if (inGame) OpenDebug(game);
            return game;
        }

        private static void OpenDebug(GameSession game)
        {
            game.StartGame();
            // Escape opens the pause menu, then MORE, its slot 0 and that submenu's slot 2 reach
            // the Debug buttons.
            game.Do("key Escape", $"click {Menu}WELLEBEX_PauseMoreButton", $"click {Menu}WELLEBEX_PauseSlot_0", $"click {Menu}WELLEBEX_PauseSlot_2");
        }

        // Turns to the button's page of the Debug submenu and clicks it.
        private static void Press(GameSession game, string label)
        {
            // An unknown label gives index -1, which picks PrevPageButton and the slot name
            // WELLEBEX_PauseSlot_-1.
            int index = Array.IndexOf(Buttons, label);
            // Prev for the first five labels and Next for the rest, so the press works from either
            // page as long as there are exactly two.
            game.Do($"click {Menu}WELLEBEX_PausePaginationRow/" + (index < 5 ? "PrevPageButton" : "NextPageButton"));
            string slot = Menu + "WELLEBEX_PauseSlot_" + index % 5;
            // Checking the label before clicking makes a Buttons array out of step with the menu
            // fail here instead of pressing another button.
            Assert.Equal(label, game.Find(slot + "/Text").GetComponent<TMP_Text>().text);
            game.Do("click " + slot);
        }

        private static string Banner(GameSession game) => game.Tree("InGameUICanvas/InfoBanner");

        /// <summary>
        /// The last child of the popup canvas is the newest popup; at least one must be shown.
        /// </summary>
        private static string TopPopup(GameSession game)
        {
            Transform popups = game.Find(Popups).transform;
            return popups.GetChild(popups.childCount - 1).name;
        }
    }
}
