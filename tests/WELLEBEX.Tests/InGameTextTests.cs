/*
 * Tests the in-game text helpers, the info banner, subtitles and dialogue sequences, both through
 * the example module's pause-menu buttons and by calling WELLEBEXInfoText, WELLEBEXSubtitle and
 * WELLEBEXDialogueSequence directly. Timing is checked by advancing the session with wait commands
 * and reading the InfoBanner and Subtitles trees just before and just after each expected end,
 * with the log checked for calls made before the game starts.
 */
using System.Collections.Generic;
using UnityEngine;
using WELLEBEX.Dialogue;
using WELLEBEX.Notifications;
using Xunit;

namespace WELLEBEX.Tests
{
    public class InGameTextTests
    {
        /// <summary>
        /// No trailing slash here, unlike the other test classes' paths, so each use adds one.
        /// </summary>
        private const string Pause = "InGameUICanvas/pausePanel/Buttons/Buttons";
        private const string Banner = "InGameUICanvas/InfoBanner";
        private const string Subtitles = "InGameUICanvas/Subtitles";

        // In game, the pause menu's MORE > EXAMPLES, page 1 or 2, then the example's button in that slot.
        private static void ClickExample(GameSession game, int page, int slot)
        {
            game.StartGame();
            game.Do("key Escape", $"click {Pause}/WELLEBEX_PauseMoreButton", $"click {Pause}/WELLEBEX_PauseSlot_1");
            // Page 2 is reached with the pagination row's next button; page 1 needs no click.
            if (page == 2) game.Do($"click {Pause}/WELLEBEX_PausePaginationRow/NextPageButton");
            game.Do($"click {Pause}/WELLEBEX_PauseSlot_{slot}");
        }

        /// <summary>
        /// Example slot 4 of page 1 shows the banner: still up at 2.7 s, gone at 3.1 s, and its
        /// canvas stops overriding sorting once hidden.
        /// </summary>
        [Fact]
        public void ExampleInfoBanner_ShowsOnTop_AndHidesAfterThreeSeconds()
        {
            using (var game = new GameSession())
            {
                ClickExample(game, 1, 4);
                Assert.Contains("InfoText \"Hello from the example module!\"", game.Tree(Banner));
                Assert.True(game.Find(Banner).GetComponent<Canvas>().overrideSorting);
                game.Do("wait 2.7");
                Assert.True(game.IsActive(Banner));
                game.Do("wait 0.4");
                Assert.False(game.IsActive(Banner));
                Assert.False(game.Find(Banner).GetComponent<Canvas>().overrideSorting);
            }
        }

        /// <summary>
        /// Timeline: First (1 s) at 0, Second (2 s) at 0.5 replaces it, and the empty Show changes
        /// nothing, so Second still shows at 1.5 s, after First's time has run out, and is gone at
        /// 2.7 s, past its end at 2.5 s.
        /// </summary>
        [Fact]
        public void InfoBanner_ANewOneReplacesTheShown_LocalizesOrShowsTheKey_IgnoresEmptyText_AndWarnsOutsideTheGame()
        {
            using (var game = new GameSession())
            {
                // Before StartGame there is no active in-game UI, so Show only logs a warning.
                WELLEBEXInfoText.Show("Too early");
                Assert.Contains("[WELLEBEXInfoText] Cannot display banner: InGameUI instance is not active (not in-game).", game.Log);
                game.StartGame();

                WELLEBEXInfoText.Show("First", 1f, false);
                game.Do("wait 0.5");
                WELLEBEXInfoText.Show("Second", 2f, false);
                WELLEBEXInfoText.Show("");
                game.Do("wait 1");
                Assert.Contains("InfoText \"Second\"", game.Tree(Banner));
                game.Do("wait 1.2");
                Assert.False(game.IsActive(Banner));
                Assert.False(WELLEBEXInfoText.IsShowing);

                WELLEBEXInfoText.ShowLocalized("player_joined", 3f, false, false, "Bob");
                Assert.Contains("InfoText \"Bob joined the game\"", game.Tree(Banner));
                // A key with no entry is shown as the key itself.
                WELLEBEXInfoText.ShowLocalized("t_no_such_key");
                Assert.Contains("InfoText \"t_no_such_key\"", game.Tree(Banner));
                Assert.True(WELLEBEXInfoText.IsShowing);
                // Dismiss ends the banner before its time; one short wait lets the hide take
                // effect.
                WELLEBEXInfoText.Dismiss();
                game.Do("wait 0.1");
                Assert.False(game.IsActive(Banner));
                Assert.False(WELLEBEXInfoText.IsShowing);
            }
        }

        /// <summary>
        /// Page 2 slot 0 of the examples shows a subtitle instantiated as Subtitle(Clone), with the
        /// speaker's name coloured; 4.8 s and 5.1 s bracket its five-second life.
        /// </summary>
        [Fact]
        public void ExampleSubtitle_ShowsSpeakerAndMessage_AndRemovesItselfAfterFiveSeconds()
        {
            using (var game = new GameSession())
            {
                ClickExample(game, 2, 0);
                Assert.Contains("Subtitle(Clone)\n    Text \"<color=#FFD54F>Example</color>: This is a subtitle.\"", game.Tree(Subtitles));
                game.Do("wait 4.8");
                Assert.Contains("This is a subtitle.", game.Tree(Subtitles));
                game.Do("wait 0.3");
                Assert.DoesNotContain("Subtitle(Clone)", game.Tree(Subtitles));
            }
        }

        [Fact]
        public void Subtitles_TakeColourOrHex_LastTheirTimeOrTheClips_ClearAll_AndGiveNullWithoutTextOrGame()
        {
            using (var game = new GameSession())
            {
                // Without the game, Show returns null and logs a warning; in game, empty text also
                // gives null.
                Assert.Null(WELLEBEXSubtitle.Show("Early", 3f));
                Assert.Contains("[WELLEBEXSubtitle] Cannot display subtitle: InGameUI instance is not active (not in-game).", game.Log);
                game.StartGame();
                Assert.Null(WELLEBEXSubtitle.Show("Ann", ""));

                // Color.red prints as #FF0000, and a hex string given without # gets one, so
                // 00FF00 becomes #00FF00.
                WELLEBEXSubtitle.Show("Ann", "Red", Color.red, 3f);
                WELLEBEXSubtitle.Show("Bo", "Green", "00FF00", 1f);
                // With no speaker, only the text is shown, with no coloured prefix.
                WELLEBEXSubtitle.Show("Plain", 3f);
                // Duration 0 with a 4 s clip: the line lasts the clip's length, so it is still
                // shown at 3.2 s when the 3 s lines are gone.
                WELLEBEXSubtitle.Show(null, "Clip", "#FFFFFF", 0f, AudioClip.Create("t_clip", 4f));
                // The speaker key t_speaker has no entry and stays as written, while player_left
                // is localized with the trailing argument.
                WELLEBEXSubtitle.ShowLocalized("t_speaker", "player_left", Color.white, 3f, "Bob");
                string shown = game.Tree(Subtitles);
                foreach (string text in new[] { "\"<color=#FF0000>Ann</color>: Red\"", "\"<color=#00FF00>Bo</color>: Green\"", "Text \"Plain\"",
                    "Text \"Clip\"", "\"<color=#FFFFFF>t_speaker</color>: Bob left the game\"" })
                    Assert.Contains(text, shown);

                // Green, given 1 s, is still expected at 2.3 s and gone by 3.2 s, together with
                // the 3 s Red line.
                game.Do("wait 2.3");
                Assert.Contains("Green", game.Tree(Subtitles));
                game.Do("wait 0.9");
                shown = game.Tree(Subtitles);
                Assert.DoesNotContain("Green", shown);
                Assert.DoesNotContain("Red", shown);
                Assert.Contains("Clip", shown);
                WELLEBEXSubtitle.ClearAll();
                game.Do("wait 0.1");
                Assert.DoesNotContain("Subtitle(Clone)", game.Tree(Subtitles));
            }
        }

        /// <summary>
        /// Example page 2 slot 1 plays a two-line dialogue: the first line by 0.3 s, the second
        /// replacing it by 4.8 s, and nothing left and no active sequence by 7.8 s.
        /// </summary>
        [Fact]
        public void ExampleDialogue_ShowsItsLinesOneAfterAnother()
        {
            using (var game = new GameSession())
            {
                ClickExample(game, 2, 1);
                game.Do("wait 0.3");
                Assert.Contains("Example</color>: A dialogue sequence shows its lines one after another.", game.Tree(Subtitles));
                game.Do("wait 4.5");
                string second = game.Tree(Subtitles);
                Assert.Contains("Example</color>: This is its last line.", second);
                Assert.DoesNotContain("one after another", second);
                game.Do("wait 3");
                Assert.DoesNotContain("Subtitle(Clone)", game.Tree(Subtitles));
                Assert.Null(WELLEBEXDialogueSequence.ActiveSequence);
            }
        }

        /// <summary>
        /// Indices count the pause: lines are 0, 2 and 3, and the pause at 1 runs no callbacks.
        /// Total times: One shows at 0 and is gone at 3.5 s with the index on the pause; Two shows
        /// at 4.5 s and is still there at 8.2 s, lasting its 4 s clip rather than a set duration;
        /// Three shows at 8.6 s; by 11.2 s every line has ended, the completion callback ran last,
        /// the index is -1 and no sequence is active.
        /// </summary>
        [Fact]
        public void Dialogue_RunsCallbacksInOrder_PausesSilently_TimesALineByItsNamedClip_AndReportsItsState()
        {
            using (var game = new GameSession())
            {
                game.StartGame();
                // The clip is created as t_voice, yet AddLine's T_VOICE finds it, so clip names
                // are matched without regard to case.
                AudioClip.Create("t_voice", 4f);
                var events = new List<string>();
                var seq = WELLEBEXDialogueSequence.Create()
                    .AddLine("Ann", "One", "#FF0000", 3f, 0f)
                    .AddPause(1f)
                    .AddLine("Two", audioName: "T_VOICE")
                    .Add(new DialogueLine("Bo", "Three", Color.white, 2.5f, 0f))
                    .WithOnComplete(() => events.Add("done"));
                seq.OnLineStarted = (i, line) => events.Add("start " + i);
                seq.OnLineFinished = (i, line) => events.Add("end " + i);
                seq.Play();

                Assert.Contains("\"<color=#FF0000>Ann</color>: One\"", game.Tree(Subtitles));
                Assert.True(seq.IsPlaying);
                Assert.Same(seq, WELLEBEXDialogueSequence.ActiveSequence);
                Assert.Equal(0, seq.CurrentLineIndex);
                game.Do("wait 3.5");
                Assert.DoesNotContain("Subtitle(Clone)", game.Tree(Subtitles));
                Assert.Equal(1, seq.CurrentLineIndex);
                game.Do("wait 1");
                Assert.Contains("Text \"Two\"", game.Tree(Subtitles));
                game.Do("wait 3.7");
                Assert.Contains("Text \"Two\"", game.Tree(Subtitles));
                game.Do("wait 0.4");
                Assert.Contains("Bo</color>: Three", game.Tree(Subtitles));
                game.Do("wait 2.6");
                Assert.Equal("start 0,end 0,start 2,end 2,start 3,end 3,done", string.Join(",", events));
                Assert.False(seq.IsPlaying);
                Assert.Equal(-1, seq.CurrentLineIndex);
                Assert.Null(WELLEBEXDialogueSequence.ActiveSequence);
            }
        }

        /// <summary>
        /// Playing a second sequence stops the first without its finish or completion callbacks;
        /// Stop on the second runs none either, and 6 s of waiting, past the 5 s line, shows no
        /// late callback or subtitle.
        /// </summary>
        [Fact]
        public void Dialogue_StartingOneStopsThePlayingOne_AndStopRunsNoCallbacks()
        {
            using (var game = new GameSession())
            {
                game.StartGame();
                var events = new List<string>();
                WELLEBEXDialogueSequence Sequence(string name) => WELLEBEXDialogueSequence.Create()
                    .AddLine(name, name + " line", duration: 5f, delayBefore: 0f)
                    .WithOnComplete(() => events.Add(name + " done"));
                var first = Sequence("First");
                first.OnLineFinished = (i, line) => events.Add("First end");
                first.Play();
                game.Do("wait 0.5");
                var second = Sequence("Second");
                second.OnLineFinished = (i, line) => events.Add("Second end");
                second.Play();
                game.Do("wait 0.1");

                string shown = game.Tree(Subtitles);
                Assert.Contains("Second line", shown);
                Assert.DoesNotContain("First line", shown);
                Assert.False(first.IsPlaying);
                Assert.Same(second, WELLEBEXDialogueSequence.ActiveSequence);

                second.Stop();
                game.Do("wait 6");
                Assert.DoesNotContain("Subtitle(Clone)", game.Tree(Subtitles));
                Assert.Empty(events);
                Assert.Null(WELLEBEXDialogueSequence.ActiveSequence);
                Assert.Equal(-1, second.CurrentLineIndex);
            }
        }
    }
}
