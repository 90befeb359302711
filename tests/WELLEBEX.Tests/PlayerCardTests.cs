/*
 * Exercises the pause-menu player cards through a GameSession that drives the game with scripted
 * commands ("join", "key Escape", "hover", "leave", "click", "wait", "slide"). The session exposes
 * a text dump of the UI tree, the log and active states for the asserts. Each test starts a game,
 * opens the pause panel with Escape, and registers actions, an icon resolver or header text on the
 * static WELLEBEXPauseMenu. It then checks the tree under the card paths. That static state
 * outlives the session, so every test undoes its registrations in a finally block and later tests
 * start empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.PauseMenu;
using Xunit;

namespace WELLEBEX.Tests
{
    public class PlayerCardTests
    {
        /// <summary>
        /// Cards sit under this container, each named "EscapePlayerUI_" plus the username; Friend,
        /// Local and the Guest path built below all follow that pattern.
        /// </summary>
        private const string Players = "InGameUICanvas/pausePanel/Players/Players";
        private const string Friend = Players + "/EscapePlayerUI_Friend";
        private const string Local = Players + "/EscapePlayerUI_LocalPlayer";

        /// <summary>
        /// Each call makes a new sprite on a new texture, so Assert.Same below can tell the
        /// resolved icon apart from any other.
        /// </summary>
        private static Sprite Icon() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

        [Fact]
        public void PlayerActions_OnEachCard_ClickGetsThatCardsPlayer_MoreThanThreeInPages_IconsAndHeader()
        {
            // Entries read "action:username" in click order, so the final sequence proves both
            // which action ran and which card's player it received.
            var hits = new List<string>();
            int refreshed = 0;
            // Held in a variable so the very same delegate can be unsubscribed in finally; a new
            // lambda there would not match and the handler would stay attached.
            Action onRefreshed = () => refreshed++;
            using (var game = new GameSession())
            {
                try
                {
                    game.StartGame();
                    // "join Guest" adds a third player before the menu opens, giving Friend, Guest
                    // and LocalPlayer cards.
                    game.Do("join Guest", "key Escape");
                    // Subscribed after the menu opens, so only the three adds below are counted,
                    // one refresh each, giving the expected 3.
                    WELLEBEXPauseMenu.OnPlayerCardsRefreshed += onRefreshed;
                    // As the asserts below show, the second hex "#00FF00" becomes the Image colour
                    // and the first "#FF0000" the highlighted colour.
                    WELLEBEXPauseMenu.AddPlayerActionButton("t_card_1", Icon(), "One", p => hits.Add("1:" + p.PlayerData.username),
                        "#FF0000", "#00FF00", alwaysVisible: true);
                    // The predicate hides action 2 on the local player's card; the Local check
                    // further down relies on it.
                    WELLEBEXPauseMenu.AddPlayerActionButton("t_card_2", null, "Two", p => hits.Add("2:" + p.PlayerData.username),
                        visibilityPredicate: p => !p.IsMine);
                    WELLEBEXPauseMenu.AddPlayerActionButton("t_card_3", null, "Three", p => hits.Add("3:" + p.PlayerData.username));
                    Assert.Equal(3, refreshed);

                    // Only the always-visible action shows without the pointer; the rest on hover.
                    string friend = game.Tree(Friend);
                    Assert.Contains("WELLEBEX_ActionBtn_t_card_1", friend);
                    Assert.DoesNotContain("t_card_2", friend);
                    var one = game.Find(Friend + "/WELLEBEX_ActionBtn_t_card_1");
                    Assert.Equal(new Color(0f, 1f, 0f, 1f), one.GetComponent<Image>().color);
                    Assert.Equal(new Color(1f, 0f, 0f, 1f), one.GetComponent<Button>().colors.highlightedColor);
                    game.Do("hover " + Friend);
                    Assert.Contains("WELLEBEX_ActionBtn_t_card_3", game.Tree(Friend));
                    // After the click, leaving the card must hide the hover-only actions again,
                    // which the missing t_card_3 proves.
                    game.Do("click " + Friend + "/WELLEBEX_ActionBtn_t_card_2", "leave " + Friend);
                    Assert.DoesNotContain("t_card_3", game.Tree(Friend));
                    // The Guest card has to be hovered before its hover-only action exists to be
                    // clicked.
                    game.Do("hover " + Players + "/EscapePlayerUI_Guest", "click " + Players + "/EscapePlayerUI_Guest/WELLEBEX_ActionBtn_t_card_3");
                    game.Do("hover " + Local);
                    Assert.DoesNotContain("t_card_2", game.Tree(Local));
                    game.Do("click " + Local + "/WELLEBEX_ActionBtn_t_card_1");
                    // The order and names show each click got the player of the card it sits on.
                    Assert.Equal(new[] { "2:Friend", "3:Guest", "1:LocalPlayer" }, hits);

                    // A fourth action: three a page, "<" and ">" on hover, paging round.
                    WELLEBEXPauseMenu.AddPlayerActionButton("t_card_4", null, "Four", p => hits.Add("4:" + p.PlayerData.username));
                    // With four actions the paging arrows, like hover-only actions, appear only
                    // while the pointer is over the card.
                    Assert.DoesNotContain("WELLEBEX_NextArrow", game.Tree(Friend));
                    game.Do("hover " + Friend);
                    friend = game.Tree(Friend);
                    Assert.Contains("WELLEBEX_NextArrow", friend);
                    Assert.Contains("WELLEBEX_PrevArrow", friend);
                    // A page holds three actions, so t_card_4 starts on page two.
                    Assert.DoesNotContain("t_card_4", friend);
                    game.Do("click " + Friend + "/WELLEBEX_NextArrow");
                    friend = game.Tree(Friend);
                    Assert.Contains("WELLEBEX_ActionBtn_t_card_4", friend);
                    Assert.DoesNotContain("t_card_1", friend);
                    // A second Next goes from the last page back round to the first, where
                    // t_card_1 shows again.
                    game.Do("click " + Friend + "/WELLEBEX_NextArrow");
                    Assert.Contains("WELLEBEX_ActionBtn_t_card_1", game.Tree(Friend));
                    // Remove reports true once and false for an id no longer present, which is
                    // what lets the finally block remove ids that are already gone.
                    Assert.True(WELLEBEXPauseMenu.RemovePlayerActionButton("t_card_4"));
                    Assert.False(WELLEBEXPauseMenu.RemovePlayerActionButton("t_card_4"));
                    game.Do("wait 0.1");
                    // Back at three actions, one page is enough and no arrow remains on the card.
                    Assert.DoesNotContain("Arrow", game.Tree(Friend));

                    // The icon resolver reaches the cards already shown on a refresh.
                    var face = Icon();
                    // Only the local card gets face; the resolver returns null for everyone else,
                    // and the Friend check only proves that card did not get face.
                    WELLEBEXPauseMenu.PlayerIconResolver = p => p.IsMine ? face : null;
                    int before = refreshed;
                    // One explicit refresh raises OnPlayerCardsRefreshed exactly once.
                    WELLEBEXPauseMenu.RefreshPlayerCards();
                    Assert.Equal(before + 1, refreshed);
                    Assert.Same(face, game.Find(Local + "/PlayerIcon").GetComponent<Image>().sprite);
                    Assert.NotSame(face, game.Find(Friend + "/PlayerIcon").GetComponent<Image>().sprite);

                    const string top = Players + "/Top";
                    WELLEBEXPauseMenu.SetPlayersHeader("TEAM", "3 HERE", "#FFD700");
                    // The tree prints a name, its quoted text and its children indented two
                    // spaces. The title is wrapped in a colour tag with the given hex, while the
                    // count text is replaced as given.
                    Assert.Contains("ConnectedPlayers \"<color=#FFD700>TEAM</color>\"\n  ConnectedPlayersCountIndicatorText \"3 HERE\"", game.Tree(top));
                    WELLEBEXPauseMenu.ResetPlayersHeader();
                    // Reset brings back the default title and the count "(3/4)" for the three
                    // players present.
                    Assert.Contains("ConnectedPlayers \"CONNECTED PLAYERS\"\n  ConnectedPlayersCountIndicatorText \"(3/4)\"", game.Tree(top));
                }
                finally
                {
                    WELLEBEXPauseMenu.OnPlayerCardsRefreshed -= onRefreshed;
                    WELLEBEXPauseMenu.PlayerIconResolver = null;
                    WELLEBEXPauseMenu.ResetPlayersHeader();
                    // t_card_4 is already removed by now, so this relies on Remove returning false
                    // rather than throwing.
                    foreach (var id in new[] { "t_card_1", "t_card_2", "t_card_3", "t_card_4" }) WELLEBEXPauseMenu.RemovePlayerActionButton(id);
                }
            }
        }

        /// <summary>
        /// Failing user callbacks are caught and logged with the "[WELLEBEXPlayerCardExtension]"
        /// prefix. The remaining actions keep working.
        /// </summary>
        [Fact]
        public void PlayerCards_ThrowingPredicateClickOrIconResolver_IsLogged_AndTheOtherActionsStay()
        {
            using (var game = new GameSession())
            {
                try
                {
                    game.StartGame();
                    game.Do("key Escape");
                    // This action is alwaysVisible yet must not show, so a throwing predicate
                    // hides the action even over alwaysVisible.
                    WELLEBEXPauseMenu.AddPlayerActionButton("t_err_pred", null, "Pred", p => { }, alwaysVisible: true,
                        visibilityPredicate: p => throw new InvalidOperationException("pred"));
                    WELLEBEXPauseMenu.AddPlayerActionButton("t_err_click", null, "Click", p => throw new InvalidOperationException("click"),
                        alwaysVisible: true);
                    WELLEBEXPauseMenu.PlayerIconResolver = p => throw new InvalidOperationException("icon");
                    // The explicit refresh makes the throwing resolver run on the cards already
                    // shown.
                    WELLEBEXPauseMenu.RefreshPlayerCards();

                    Assert.DoesNotContain("t_err_pred", game.Tree(Friend));
                    game.Do("click " + Friend + "/WELLEBEX_ActionBtn_t_err_click");
                    Assert.Contains("[WELLEBEXPlayerCardExtension] Error evaluating VisibilityPredicate for 't_err_pred': pred", game.Log);
                    Assert.Contains("[WELLEBEXPlayerCardExtension] Error resolving custom player icon: icon", game.Log);
                    // Unlike the predicate and icon entries, which carry only the message, the
                    // click entry includes the exception type.
                    Assert.Contains("[WELLEBEXPlayerCardExtension] Error executing 't_err_click': System.InvalidOperationException: click", game.Log);
                    // The button stays active after its handler threw.
                    Assert.True(game.IsActive(Friend + "/WELLEBEX_ActionBtn_t_err_click"));
                }
                finally
                {
                    WELLEBEXPauseMenu.PlayerIconResolver = null;
                    WELLEBEXPauseMenu.RemovePlayerActionButton("t_err_pred");
                    WELLEBEXPauseMenu.RemovePlayerActionButton("t_err_click");
                }
            }
        }

        /// <summary>
        /// Checks that the voice slider on other players' cards turns into a speaker icon when
        /// actions or a long name need the room. The icon opens a volume popup, and the player's
        /// own card never gets a voice control.
        /// </summary>
        [Fact]
        public void VoiceVolume_SliderCollapsesToSpeaker_WhenActionsNeedRoom_PopupSetsVolume_DoneCloses_NoneOnOwnCard()
        {
            using (var game = new GameSession())
            {
                try
                {
                    game.StartGame();
                    game.Do("key Escape");
                    Assert.True(game.IsActive(Friend + "/VoiceSide/VoiceChatSlider"));
                    // The local card has no active VoiceSide at all: no volume control for
                    // oneself.
                    Assert.False(game.IsActive(Local + "/VoiceSide"));

                    // None of these is alwaysVisible, yet three of them still take enough room to
                    // swap the slider for VoiceIcon.
                    for (int i = 1; i <= 3; i++)
                        WELLEBEXPauseMenu.AddPlayerActionButton("t_voice_" + i, null, "Action", p => { });
                    Assert.False(game.IsActive(Friend + "/VoiceSide/VoiceChatSlider"));
                    Assert.True(game.IsActive(Friend + "/VoiceSide/VoiceIcon"));
                    Assert.False(game.IsActive(Local + "/VoiceSide"));

                    game.Do("click " + Friend + "/VoiceSide/VoiceIcon");
                    // The popup goes through InitUI.PopupManager, and its tree path is the canvas
                    // plus the popup's own name.
                    Assert.Equal(1, InitUI.PopupManager.GetPopupCount);
                    string popup = "InitUI/PopupCanvas/" + InitUI.PopupManager.GetPopup(0).name;
                    string shown = game.Tree(popup);
                    // The title is the username in upper case followed by " - VOICE VOLUME".
                    Assert.Contains("Title \"FRIEND - VOICE VOLUME\"", shown);
                    // The label shows the slider value times 100 as a percentage; the slider
                    // starts at the player's current volume of 1.
                    Assert.Contains("WELLEBEX_VolumeLabel \"Volume: 100%\"\n    WELLEBEX_ClonedVoiceSlider 1", shown);

                    // Sliding to 1.5 writes VoicechatVolume on the non-local player at once and
                    // relabels it 150%.
                    game.Do("slide " + popup + "/DescriptionArea/WELLEBEX_ClonedVoiceSlider 1.5");
                    Assert.Equal(1.5f, PlayerController.AllPlayers.Find(p => !p.IsMine).VoicechatVolume);
                    Assert.Contains("\"Volume: 150%\"", game.Tree(popup));
                    // YesButton is the popup's closing button; the count dropping to 0 shows the
                    // popup is gone.
                    game.Do("click " + popup + "/Buttons/YesButton");
                    Assert.Equal(0, InitUI.PopupManager.GetPopupCount);

                    // Without the actions the slider comes back, set to the new volume.
                    for (int i = 1; i <= 3; i++) WELLEBEXPauseMenu.RemovePlayerActionButton("t_voice_" + i);
                    // The rebuilt slider shows the 1.5 set through the popup, not the old 1.
                    Assert.Contains("VoiceChatSlider 1.5", game.Tree(Friend));
                    // A name too long for the slider beside it gets the speaker too.
                    game.Do("join The_Most_Excessively_Long_Username");
                    Assert.False(game.IsActive(Players + "/EscapePlayerUI_The_Most_Excessively_Long_Username/VoiceSide/VoiceChatSlider"));
                    Assert.True(game.IsActive(Players + "/EscapePlayerUI_The_Most_Excessively_Long_Username/VoiceSide/VoiceIcon"));
                }
                finally
                {
                    // Runs even if an assert failed. Removing an id that was already removed does
                    // no harm, as Remove only reports false.
                    for (int i = 1; i <= 3; i++) WELLEBEXPauseMenu.RemovePlayerActionButton("t_voice_" + i);
                }
            }
        }
    }
}
