using System;
using UnityEngine;

namespace WELLEBEX.Dialogue
{
    /// <summary>
    /// Represents a single cinematic subtitle/dialogue line.
    /// </summary>
    public class DialogueLine
    {
        /// <summary>
        /// Speaker's name displayed before the subtitle text (optional).
        /// </summary>
        public string Speaker { get; set; }

        /// <summary>
        /// Subtitle text body.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Color of the speaker's name.
        /// </summary>
        public Color SpeakerColor { get; set; } = new Color(1.00f, 0.835f, 0.31f); // Default Gold #FFD54F

        /// <summary>
        /// How long this subtitle stays on screen ([seconds]). Default: 0 (derived from audio length or text length).
        /// </summary>
        public float Duration { get; set; } = 0f;

        /// <summary>
        /// Delay before this line starts after the previous line finishes ([seconds]). Default: 0.2s.
        /// </summary>
        public float DelayBefore { get; set; } = 0.2f;

        /// <summary>
        /// Pre-loaded Unity AudioClip to play when this subtitle shows (optional).
        /// </summary>
        public AudioClip Audio { get; set; }

        /// <summary>
        /// Backup sound name to search and load dynamically from Unity's Resources pool (optional).
        /// </summary>
        public string AudioName { get; set; }

        /// <summary>
        /// Volume modifier for this specific line (0.0 to 1.0).
        /// </summary>
        public float AudioVolume { get; set; } = 1.0f;

        /// <summary>
        /// Delegate invoked when the subtitle starts (useful for syncing cutscene Animator transitions).
        /// </summary>
        public Action OnLineStart { get; set; }

        /// <summary>
        /// All properties keep their initializer defaults.
        /// </summary>
        public DialogueLine() { }

        public DialogueLine(
            string speaker,
            string message,
            Color speakerColor,
            float duration = 0f,
            float delayBefore = 0.2f,
            AudioClip audio = null,
            string audioName = null)
        {
            Speaker = speaker;
            Message = message;
            SpeakerColor = speakerColor;
            Duration = duration;
            DelayBefore = delayBefore;
            Audio = audio;
            AudioName = audioName;
        }

        public DialogueLine(
            string speaker,
            string message,
            string speakerHex = "#FFD54F",
            float duration = 0f,
            float delayBefore = 0.2f,
            AudioClip audio = null,
            string audioName = null)
        {
            Speaker = speaker;
            Message = message;
            Duration = duration;
            DelayBefore = delayBefore;
            Audio = audio;
            AudioName = audioName;

            // Default gold; also used when the hex is empty or fails to parse.
            Color parsed = new Color(1.00f, 0.835f, 0.31f);
            if (!string.IsNullOrEmpty(speakerHex))
            {
                // A missing leading '#' is added, so "FFD54F" and "#FFD54F" parse the same.
                string clean = speakerHex.StartsWith("#") ? speakerHex : "#" + speakerHex;
                if (!ColorUtility.TryParseHtmlString(clean, out parsed))
                {
                    parsed = new Color(1.00f, 0.835f, 0.31f);
                }
            }
            SpeakerColor = parsed;
        }
    }
}
