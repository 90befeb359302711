/*
 * Tests the WELLEBEXPopup helpers two ways: through the example popups in the mod's main-menu
 * drawer and through direct calls. The checks cover the popup hierarchy under InitUI/PopupCanvas,
 * its texts, colours and buttons, how popups close, and Escape handling in menu and game. Popups
 * are located by name under the canvas, and Top picks the newest one. The menu is driven by
 * WELLEBEX_MoreButton and numbered WELLEBEX_ModSlot_n buttons, whose meaning depends on which
 * drawer is open. The last test stops the session to check behaviour when InitUI does not exist.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.Popups;
using Xunit;

namespace WELLEBEX.Tests
{
    public class PopupTests
    {
        private const string Menu = "MainMenuCanvas/Buttons";
        private const string Popups = "InitUI/PopupCanvas";

        // MORE, then the Examples drawer (Confirm, Accept/Decline, Loading in slots 0..2).
        private static void OpenExamples(GameSession game) =>
            game.Do("click " + Menu + "/WELLEBEX_MoreButton", "click " + Menu + "/WELLEBEX_ModSlot_1");

        /// <summary>
        /// Every popup is a direct child of the canvas, found by the popup object's name.
        /// </summary>
        private static string Path(Popup popup) => Popups + "/" + popup.name;

        /// <summary>
        /// The last child is the most recently shown popup, since shown popups are appended to the
        /// canvas.
        /// </summary>
        private static string Top(GameSession game) =>
            Popups + "/" + game.Find(Popups).transform.GetChild(game.Find(Popups).transform.childCount - 1).name;

        /// <summary>
        /// ToHtmlStringRGB drops alpha, so these checks compare only the red, green and blue parts
        /// and avoid float equality.
        /// </summary>
        private static string Hex(GameSession game, string path) =>
            ColorUtility.ToHtmlStringRGB(game.Find(path).GetComponent<Graphic>().color);

        [Fact]
        public void ExampleConfirmAndAcceptDecline_ShowTheirTexts_AnswersRunTheCallbacksAndClose()
        {
            using (var game = new GameSession())
            {
                OpenExamples(game);
                // Inside the Examples drawer, slot 0 is Confirm.
                game.Do("click " + Menu + "/WELLEBEX_ModSlot_0");
                string confirm = game.Tree(Top(game));
                // Each tree level adds two spaces of indent, so "YesButton\n      Text" means a
                // Text directly under the button three levels down.
                foreach (string part in new[] { "Title \"Confirm\"", "\"Do you want to continue?\"", "YesButton\n      Text \"Yes\"",
                    "NoButton\n      Text \"No\"", "CloseButton" })
                    Assert.Contains(part, confirm);
                // No runs the example's onNo, which logs the line below. A child count of 0 proves
                // the popup object was removed, not just hidden.
                game.Do("click " + Top(game) + "/Buttons/NoButton");
                Assert.Contains("[Example] Not confirmed", game.Log);
                Assert.Equal(0, game.Find(Popups).transform.childCount);

                // The Examples drawer is still open after the popup closed, so slot 1 here is
                // Accept/Decline.
                game.Do("click " + Menu + "/WELLEBEX_ModSlot_1");
                Assert.Contains("NoButton\n      Text \"Decline\"", game.Tree(Top(game)));
                // The close X counts as declining: the example's decline callback runs and logs
                // "Declined".
                game.Do("click " + Top(game) + "/CloseButton");
                Assert.Contains("[Example] Declined", game.Log);
                Assert.Equal(0, game.Find(Popups).transform.childCount);
            }
        }

        [Fact]
        public void Show_AppliesColoursDefaultsSizeAndSquish_CloseXOnlyForTwoButtons_KeepsOpenWithoutDispose()
        {
            using (var game = new GameSession())
            {
                // A null declineText falls back to the default "Decline".
                string ad = Path(WELLEBEXPopup.ShowAcceptDecline("Invite", "Come?", titleHex: "#FF0000", declineText: null));
                Assert.Contains("NoButton\n      Text \"Decline\"", game.Tree(ad));
                Assert.Equal("FF0000", Hex(game, ad + "/Title"));
                // The default accept colour is this green and the decline colour this red,
                // compared through hex to avoid float rounding.
                Assert.Equal(ColorUtility.ToHtmlStringRGB(new Color(0.18f, 0.55f, 0.24f)), Hex(game, ad + "/Buttons/YesButton"));
                Assert.Equal(ColorUtility.ToHtmlStringRGB(new Color(0.75f, 0.22f, 0.17f)), Hex(game, ad + "/Buttons/NoButton"));
                Assert.Equal("FFFFFF", Hex(game, ad + "/Buttons/NoButton/Text"));
                // The two-button accept/decline popup gets a close X; the one-button alert below
                // does not.
                Assert.True(game.IsActive(ad + "/CloseButton"));

                string alert = Path(WELLEBEXPopup.ShowAlert("Note", "Hi", buttonColor: Color.blue, messageColor: Color.green));
                Assert.Equal("0000FF", Hex(game, alert + "/Buttons/YesButton"));
                Assert.Equal("00FF00", Hex(game, alert + "/DescriptionArea/DescriptionText"));
                Assert.False(game.IsActive(alert + "/CloseButton"));
                Assert.False(game.IsActive(alert + "/Buttons/NoButton"));

                int yes = 0;
                // Without OnNo the second button still shows with default text "No".
                // ShowCloseButton false suppresses the X even though there are two buttons.
                Popup kept = WELLEBEXPopup.Show(new PopupOptions
                {
                    Title = "Keep", OnYes = () => yes++, DisposeOnButtonClick = false, ButtonWidth = 200f, ShowCloseButton = false
                });
                Assert.Contains("NoButton\n      Text \"No\"", game.Tree(Path(kept)));
                Assert.False(game.IsActive(Path(kept) + "/CloseButton"));
                // ButtonWidth sets the width of each button's RectTransform.
                Assert.Equal(200f, game.Find(Path(kept) + "/Buttons/NoButton").GetComponent<RectTransform>().sizeDelta.x);
                TMP_Text label = game.Find(Path(kept) + "/Buttons/YesButton/Text").GetComponent<TMP_Text>();
                // Button labels auto-size down to 10, so long texts shrink rather than overflow.
                Assert.True(label.enableAutoSizing);
                Assert.Equal(10f, label.fontSizeMin);
                game.Do("click " + Path(kept) + "/Buttons/YesButton");
                Assert.Equal(1, yes);
                // With DisposeOnButtonClick false, the callback runs once but the popup stays
                // open.
                Assert.True(game.IsActive(Path(kept)));
            }
        }

        [Fact]
        public void ExampleLoading_ShowsSpinnerAndMessage_ClosesAndRunsOnFinishedWhenItsConditionHolds()
        {
            using (var game = new GameSession())
            {
                OpenExamples(game);
                game.Do("click " + Menu + "/WELLEBEX_ModSlot_2");
                string loading = game.Tree(Top(game));
                Assert.Contains("DescriptionText \"This closes by itself in two seconds.\"", loading);
                // The loading popup has a Loading element one level below the root and neither a
                // button row nor a close X.
                Assert.Contains("\n  Loading\n", loading);
                Assert.DoesNotContain("Buttons", loading);
                Assert.DoesNotContain("CloseButton", loading);
                // The example closes itself after two seconds: still open at 1.5, gone by 2.1,
                // with onFinished having logged.
                game.Do("wait 1.5");
                Assert.Equal(1, game.Find(Popups).transform.childCount);
                game.Do("wait 0.6");
                Assert.Equal(0, game.Find(Popups).transform.childCount);
                Assert.Contains("[Example] Loading finished", game.Log);
            }
        }

        [Fact]
        public void Loading_WithCloseButton_CancelRunsOnCancelNotOnFinished()
        {
            using (var game = new GameSession())
            {
                bool done = false, finished = false, cancelled = false;
                // The WaitUntil condition stays false until the test sets done after cancelling.
                Popup popup = WELLEBEXPopup.ShowLoading("Wait", "Working", new WaitUntil(() => done), () => finished = true,
                    titleHex: null, showCloseButton: true, onCancel: () => cancelled = true);
                // Cancelling before the condition holds runs onCancel, and onFinished never runs
                // even once done becomes true afterwards.
                game.Do("click " + Path(popup) + "/CloseButton");
                done = true;
                game.Do("wait 0.1");
                Assert.True(cancelled);
                Assert.False(finished);
                Assert.Equal(0, game.Find(Popups).transform.childCount);
            }
        }

        [Fact]
        public void UpdateTitleAndMessage_Close_CloseAll_ChangeWhatIsShownAndTheCount()
        {
            using (var game = new GameSession())
            {
                Popup first = WELLEBEXPopup.ShowConfirmation("One", "First", titleHex: null);
                Popup second = WELLEBEXPopup.ShowInfo("Two", "Second");
                Popup third = WELLEBEXPopup.ShowInfo("Three", "Third");
                WELLEBEXPopup.UpdateTitle(first, "One Changed");
                WELLEBEXPopup.UpdateMessage(first, "First changed");
                string shown = game.Tree(Path(first));
                Assert.Contains("Title \"One Changed\"", shown);
                Assert.Contains("DescriptionText \"First changed\"", shown);
                Assert.Equal(3, WELLEBEXPopup.ActivePopupCount);

                WELLEBEXPopup.Close(second);
                // A short wait is given before checking, after which the count and the canvas both
                // lack the closed popup.
                game.Do("wait 0.02");
                Assert.Equal(2, WELLEBEXPopup.ActivePopupCount);
                Assert.Null(game.Find(Path(second)));

                WELLEBEXPopup.CloseAll();
                game.Do("wait 0.02");
                Assert.Equal(0, WELLEBEXPopup.ActivePopupCount);
                Assert.Equal(0, game.Find(Popups).transform.childCount);
            }
        }

        [Fact]
        public void EscapeInMainMenu_PressesTheChosenButtonOrNoWithWarning_EvenOverAPanel_OtherPopupsSwallowIt()
        {
            using (var game = new GameSession())
            {
                OpenExamples(game);
                string answer = null;
                // With PopupChoice.Primary, Escape presses the Yes button and runs onYes.
                WELLEBEXPopup.ShowConfirmation("Q", "?", onYes: () => answer = "yes", onNo: () => answer = "no",
                    titleHex: null, dismissOnEscape: true, escapeChoice: PopupChoice.Primary);
                game.Do("key Escape");
                Assert.Equal("yes", answer);
                Assert.Equal(0, game.Find(Popups).transform.childCount);
                // The drawer label still reads "< MORE": the popup consumed Escape, and the drawer
                // behind it stayed open.
                Assert.Contains("\"< MORE\"", game.Tree(Menu + "/WELLEBEX_MoreButton"));

                WELLEBEXPopup.ShowInfo("Stay", "Escape does not close me.");
                // An info popup without dismissOnEscape swallows both presses and stays open, and
                // the drawer stays open too.
                game.Do("key Escape", "key Escape");
                Assert.Equal(1, WELLEBEXPopup.ActivePopupCount);
                Assert.Contains("\"< MORE\"", game.Tree(Menu + "/WELLEBEX_MoreButton"));
                WELLEBEXPopup.CloseAll();

                // WELLEBEX-LIB > SETTINGS opens a panel; a popup over it still takes Escape.
                game.Do("click " + Menu + "/WELLEBEX_MoreButton", "click " + Menu + "/WELLEBEX_ModSlot_0", "click " + Menu + "/WELLEBEX_ModSlot_1");
                WELLEBEXPopup.ShowConfirmation("Unchosen", "?", noText: "Nope", onYes: () => answer = "yes", onNo: () => answer = "no",
                    titleHex: null, dismissOnEscape: true);
                // With no escapeChoice given, a warning naming the title and the no-button text is
                // logged, and Escape falls back to the secondary button.
                Assert.Contains("Dialog 'Unchosen' has DismissOnEscape=true but EscapeChoice was not explicitly specified. " +
                    "Defaulting to PopupChoice.Secondary (Nope).", game.Log);
                game.Do("key Escape");
                Assert.Equal("no", answer);
                Assert.Equal(0, WELLEBEXPopup.ActivePopupCount);
                // Escape went to the popup only; the settings panel under it is still active.
                Assert.True(game.IsActive("InGameUICanvas/WELLEBEX_Panel_wellebex_lib_settings"));
            }
        }

        [Fact]
        public void EscapeInGame_DismissesTheWellebexPopupOrIsSwallowed_PauseMenuStaysOnItsDrawer()
        {
            using (var game = new GameSession())
            {
                // After this button is clicked in the pause menu, its label reads "< PAUSE MENU"
                // while its drawer is open.
                const string more = "InGameUICanvas/pausePanel/Buttons/Buttons/WELLEBEX_PauseMoreButton";
                game.StartGame();
                game.Do("key Escape", "click " + more);
                bool no = false;
                WELLEBEXPopup.ShowConfirmation("Q", "?", onNo: () => no = true, titleHex: null,
                    dismissOnEscape: true, escapeChoice: PopupChoice.Secondary);
                game.Do("key Escape");
                Assert.True(no);
                Assert.Equal(0, game.Find(Popups).transform.childCount);
                Assert.Contains("\"< PAUSE MENU\"", game.Tree(more));

                WELLEBEXPopup.ShowInfo("Stay", "Escape does not close me.");
                // Without dismissOnEscape the popup stays, and the key is not passed on to the
                // pause menu either.
                game.Do("key Escape");
                Assert.Equal(1, game.Find(Popups).transform.childCount);
                Assert.Contains("\"< PAUSE MENU\"", game.Tree(more));
            }
        }

        [Fact]
        public void Show_NullThrows_BeforeInitUIExistsThrowsAndCloseAllDoesNothing()
        {
            using (var game = new GameSession())
            {
                // Null options are rejected with ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => WELLEBEXPopup.Show(null));
                // Left open on purpose; disposing the session stops the game with this popup still
                // shown.
                WELLEBEXPopup.ShowInfo("Open", "Stays until the game stops.");
            }
            // The game is stopped: InitUI and its PopupManager are gone, as before the first start.
            var early = Assert.Throws<InvalidOperationException>(() => WELLEBEXPopup.ShowInfo("Too early", "No popup system yet."));
            // Showing with no popup system throws InvalidOperationException, with this text in the
            // message.
            Assert.Contains("InitUI.PopupManager is not initialized yet", early.Message);
            // CloseAll with no popup system neither throws nor leaves anything counted.
            WELLEBEXPopup.CloseAll();
            Assert.Equal(0, WELLEBEXPopup.ActivePopupCount);
        }
    }
}
