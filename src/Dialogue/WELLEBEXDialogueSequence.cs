using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WELLEBEX.Dialogue
{
    /// <summary>
    /// A declarative timeline controller for playing back sequential chains of captioned cinematic dialogue scenes.
    /// </summary>
    public class WELLEBEXDialogueSequence
    {
        /// <summary>
        /// Only one sequence plays at a time, tracked through ActiveSequence; Play stops any other
        /// playing sequence.
        /// </summary>
        private readonly List<DialogueLine> _lines = new List<DialogueLine>();
        private Coroutine _playbackRoutine;
        private MonoBehaviour _coroutineHost;
        private GameObject _activeSubtitleObject;

        /// <summary>
        /// Global singleton tracking which cinematic dialogue sequence is currently playing.
        /// </summary>
        public static WELLEBEXDialogueSequence ActiveSequence { get; private set; }

        /// <summary>
        /// Returns the scripted dialogue lines in this timeline.
        /// </summary>
        public IReadOnlyList<DialogueLine> Lines => _lines.AsReadOnly();

        /// <summary>
        /// Index of the subtitle currently playing, or -1 if inactive.
        /// </summary>
        public int CurrentLineIndex { get; private set; } = -1;

        /// <summary>
        /// Whether the sequence is actively playing.
        /// </summary>
        public bool IsPlaying => _playbackRoutine != null;

        /// <summary>
        /// Delegate invoked after the final line in the sequence completes.
        /// </summary>
        public Action OnCompleted { get; set; }

        /// <summary>
        /// Delegate invoked each time a subtitle line starts (provides index & line data).
        /// </summary>
        public Action<int, DialogueLine> OnLineStarted { get; set; }

        /// <summary>
        /// Delegate invoked when a subtitle line finishes.
        /// </summary>
        public Action<int, DialogueLine> OnLineFinished { get; set; }

        public WELLEBEXDialogueSequence(MonoBehaviour host = null)
        {
            // Falls back to Plugin.Instance; Play and Stop check the host again because it may be
            // null or destroyed.
            _coroutineHost = host != null ? host : Plugin.Instance;
        }

        /// <summary>
        /// Factory entry point for creating cinematic dialogue timelines.
        /// Example:
        /// <code>
        /// WELLEBEXDialogueSequence.Create()
        ///     .AddLine("Reactor Core", "Initializing thermonuclear ignition protocols...", "#009ACD", duration: 4.5f, delayBefore: 0.5f)
        ///     .AddLine("Shipmates", "Preparing takeoff sequence...", "#FFFFFF", duration: 3.8f)
        ///     .Play();
        /// </code>
        /// </summary>
        public static WELLEBEXDialogueSequence Create(MonoBehaviour host = null)
        {
            return new WELLEBEXDialogueSequence(host);
        }

        /// <summary>
        /// Appends a subtitle line with automatic time-based subtitle display timeouts.
        /// </summary>
        public WELLEBEXDialogueSequence AddLine(
            string speaker,
            string message,
            string speakerHex = "#FFD54F",
            float duration = 0f,
            float delayBefore = 0.2f,
            AudioClip audio = null,
            string audioName = null)
        {
            _lines.Add(new DialogueLine(speaker, message, speakerHex, duration, delayBefore, audio, audioName));
            return this;
        }

        /// <summary>
        /// Appends a subtitle line with a custom speaker color.
        /// </summary>
        public WELLEBEXDialogueSequence AddLine(
            string speaker,
            string message,
            Color speakerColor,
            float duration = 0f,
            float delayBefore = 0.2f,
            AudioClip audio = null,
            string audioName = null)
        {
            _lines.Add(new DialogueLine(speaker, message, speakerColor, duration, delayBefore, audio, audioName));
            return this;
        }

        /// <summary>
        /// Appends a line of captioned subtitle text with no speaker name.
        /// </summary>
        public WELLEBEXDialogueSequence AddLine(
            string message,
            float duration = 0f,
            float delayBefore = 0.2f,
            AudioClip audio = null,
            string audioName = null)
        {
            _lines.Add(new DialogueLine(null, message, Color.white, duration, delayBefore, audio, audioName));
            return this;
        }

        /// <summary>
        /// Inserts a silent pause delay between lines in this timeline.
        /// </summary>
        public WELLEBEXDialogueSequence AddPause(float pauseSeconds)
        {
            // Add an invisible empty-message scene with zero duration but custom delay
            if (_lines.Count > 0)
            {
                // Skipped on an empty timeline, so a leading pause is dropped. The empty message
                // makes playback wait only DelayBefore and show nothing.
                _lines.Add(new DialogueLine(null, string.Empty, Color.white, 0.01f, pauseSeconds, null, null));
            }
            return this;
        }

        /// <summary>
        /// Adds a pre-configured DialogueLine object to the timeline.
        /// </summary>
        public WELLEBEXDialogueSequence Add(DialogueLine line)
        {
            // Null lines are ignored.
            if (line != null)
                _lines.Add(line);
            return this;
        }

        /// <summary>
        /// Registers a callback invoked when the sequence finishes playing.
        /// </summary>
        public WELLEBEXDialogueSequence WithOnComplete(Action callback)
        {
            OnCompleted = callback;
            return this;
        }

        /// <summary>
        /// Starts playback of the scripted dialogue sequence.
        /// </summary>
        public void Play()
        {
            // Ensure any active or lingering subtitle sequence is stopped before starting this one
            if (ActiveSequence != null && ActiveSequence != this && ActiveSequence.IsPlaying)
            {
                // Starting one sequence ends another, removing its subtitle object.
                ActiveSequence.Stop();
            }

            // Restarting the same sequence begins again from line 0.
            Stop();
            // An empty timeline never fires OnCompleted.
            if (_lines.Count == 0) return;

            var host = _coroutineHost != null ? _coroutineHost : Plugin.Instance;
            if (host == null)
            {
                Plugin.Log.LogError("[WELLEBEXDialogueSequence] Cannot start playback: no active MonoBehaviour host available.");
                return;
            }

            ActiveSequence = this;
            _playbackRoutine = host.StartCoroutine(PlaybackRoutine());
        }

        /// <summary>
        /// Stops playback and clears any active subtitles immediately.
        /// </summary>
        public void Stop()
        {
            // Stopping does not invoke OnLineFinished or OnCompleted.
            if (_playbackRoutine != null)
            {
                var host = _coroutineHost != null ? _coroutineHost : Plugin.Instance;
                if (host != null)
                {
                    host.StopCoroutine(_playbackRoutine);
                }
                _playbackRoutine = null;
            }

            if (_activeSubtitleObject != null)
            {
                UnityEngine.Object.Destroy(_activeSubtitleObject);
                _activeSubtitleObject = null;
            }

            if (ActiveSequence == this)
            {
                ActiveSequence = null;
            }

            CurrentLineIndex = -1;
        }

        private IEnumerator PlaybackRoutine()
        {
            // Lines added during playback are played too, because Count is read on every pass.
            int i = 0;
            while (i < _lines.Count)
            {
                CurrentLineIndex = i;
                DialogueLine line = _lines[i];

                // 1. Delay before line
                if (line.DelayBefore > 0f)
                {
                    yield return new WaitForSeconds(line.DelayBefore);
                }

                // Skip subtitle display if message is empty (just a silent pause step)
                if (string.IsNullOrEmpty(line.Message))
                {
                    // Pause lines fire no callbacks and show nothing.
                    i++;
                    continue;
                }

                // 2. Find audio clip to play
                AudioClip clipToPlay = line.Audio;
                if (clipToPlay == null && !string.IsNullOrEmpty(line.AudioName))
                {
                    clipToPlay = FindAudioClip(line.AudioName);
                }

                // 3. Calculate display duration
                float displayDuration = line.Duration;
                if (displayDuration <= 0f)
                {
                    if (clipToPlay != null && clipToPlay.length > 0f)
                    {
                        // Audio length plus 0.35 s of hold: a 2 s clip shows for 2.35 s, then
                        // rises to the 2.5 s floor.
                        displayDuration = clipToPlay.length + 0.35f;
                    }
                    else
                    {
                        // Smart fallback: estimate reading duration based on text length
                        int wordCount = line.Message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
                        // 0.35 s per word plus 1.2 s, kept within 3 to 7.5 s: 10 words gives 4.7
                        // s, 25 words is capped at 7.5 s.
                        displayDuration = Mathf.Clamp((wordCount * 0.35f) + 1.2f, 3.0f, 7.5f);
                    }
                }

                // Enforce a minimum display duration
                displayDuration = Mathf.Max(2.5f, displayDuration);

                // 4. Start callback
                line.OnLineStart?.Invoke();
                // Per-line OnLineStart runs before the sequence-wide OnLineStarted, and both run
                // before the audio starts.
                OnLineStarted?.Invoke(i, line);

                // 5. Play audio clip if found
                if (clipToPlay != null)
                {
                    try
                    {
                        // Audio failures are logged and playback continues.
                        InitUI.PlayUISFX(clipToPlay, Mathf.Clamp01(line.AudioVolume));
                    }
                    catch (Exception ex)
                    {
                        Plugin.Log.LogWarning($"[WELLEBEXDialogueSequence] Could not play audio clip '{clipToPlay.name}': {ex.Message}");
                    }
                }

                // 6. Clear any previous subtitle in this sequence
                if (_activeSubtitleObject != null)
                {
                    UnityEngine.Object.Destroy(_activeSubtitleObject);
                    _activeSubtitleObject = null;
                }

                // 7. Show subtitle
                _activeSubtitleObject = WELLEBEXSubtitle.Show(
                    speaker: line.Speaker,
                    message: line.Message,
                    speakerColor: line.SpeakerColor,
                    duration: displayDuration,
                    audioClip: null, // audio already played above
                    audioVolume: 1.0f
                );

                // 8. Wait for line duration
                yield return new WaitForSeconds(displayDuration);

                // The reference is only dropped here; the object's own lifecycle destroys it once
                // its duration ends.
                _activeSubtitleObject = null;
                OnLineFinished?.Invoke(i, line);
                i++;
            }

            // Cleared before OnCompleted so the callback can call Play again on this sequence.
            _playbackRoutine = null;
            CurrentLineIndex = -1;
            if (ActiveSequence == this) ActiveSequence = null;
            OnCompleted?.Invoke();
        }

        /// <summary>
        /// Scans Unity's loaded AudioClip pool to find a match by name.
        /// </summary>
        public static AudioClip FindAudioClip(string clipName)
        {
            // Case-insensitive match returning the first loaded clip of that name; null when none
            // is loaded or the lookup throws.
            if (string.IsNullOrEmpty(clipName)) return null;

            try
            {
                AudioClip[] clips = Resources.FindObjectsOfTypeAll<AudioClip>();
                for (int i = 0; i < clips.Length; i++)
                {
                    if (clips[i] != null && clips[i].name.Equals(clipName, StringComparison.OrdinalIgnoreCase))
                    {
                        return clips[i];
                    }
                }
            }
            catch { }

            return null;
        }
    }
}
