using System;
using System.Reflection;
using UnityEngine;
using TMPro;

namespace WELLEBEX.Dialogue
{
    /// <summary>
    /// Subtitle-tagged lifecycle component that handles auto-destruction.
    /// </summary>
    public class WELLEBEXSubtitleLifecycle : MonoBehaviour
    {
        /// <summary>
        /// Seconds until the object hides and destroys itself; Show sets it to the final display
        /// duration.
        /// </summary>
        public float Lifetime = 5.0f;
        public CanvasGroup CanvasGroup;
        private float _elapsed = 0f;

        private void Update()
        {
            _elapsed += Time.deltaTime;
            if (_elapsed >= Lifetime)
            {
                if (CanvasGroup != null)
                    CanvasGroup.alpha = 0f;
                
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// SDK API for announcing high-polish cinematic captions/subtitles using the game's native InGameUI pipeline.
    /// </summary>
    public static class WELLEBEXSubtitle
    {
        /// <summary>
        /// Private InGameUI fields read through reflection; GetField returns null when a name is
        /// absent, and callers check for that.
        /// </summary>
        private static FieldInfo _subtitlesParentField;
        private static FieldInfo _subtitlePrefabField;
        private static bool _reflectionCached = false;

        /// <summary>
        /// Ensures reflection fields are cached successfully.
        /// </summary>
        private static bool EnsureReflection()
        {
            if (_reflectionCached) return true;

            try
            {
                var type = typeof(InGameUI);
                _subtitlesParentField = type.GetField("subtitlesParent", BindingFlags.NonPublic | BindingFlags.Instance);
                _subtitlePrefabField = type.GetField("subtitlePrefab", BindingFlags.NonPublic | BindingFlags.Instance);
                
                // Marked cached even when a field lookup returned null, so lookup is never
                // retried.
                _reflectionCached = true;
                return true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[WELLEBEXSubtitle] Failed to reflect InGameUI subtitle fields: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Shows a subtitle in the bottom-center left of the screen.
        /// </summary>
        /// <param name="speaker">Speaker's name (optional)</param>
        /// <param name="message">Caption text</param>
        /// <param name="speakerColor">Color of the speaker name</param>
        /// <param name="duration">Seconds the subtitle is displayed (default: 5.0s)</param>
        /// <param name="audioClip">Audio clip to play</param>
        /// <param name="audioVolume">Playback volume (0.0 to 1.0)</param>
        /// <returns>The instantiated subtitle GameObject</returns>
        public static GameObject Show(
            string speaker,
            string message,
            Color speakerColor,
            float duration = 5.0f,
            AudioClip audioClip = null,
            float audioVolume = 1.0f)
        {
            // Empty messages show nothing, which is how pause lines remain invisible.
            if (string.IsNullOrEmpty(message)) return null;

            InGameUI ingameUI = StaticInstance<InGameUI>.Instance;
            if (ingameUI == null)
            {
                Plugin.Log.LogWarning("[WELLEBEXSubtitle] Cannot display subtitle: InGameUI instance is not active (not in-game).");
                return null;
            }

            if (!EnsureReflection()) return null;

            var parentTransform = _subtitlesParentField?.GetValue(ingameUI) as Transform;
            var subtitlePrefab = _subtitlePrefabField?.GetValue(ingameUI) as GameObject;

            if (parentTransform == null || subtitlePrefab == null)
            {
                Plugin.Log.LogWarning("[WELLEBEXSubtitle] InGameUI subtitlesParent or subtitlePrefab is null.");
                return null;
            }

            // Play audio if given
            if (audioClip != null)
            {
                try
                {
                    InitUI.PlayUISFX(audioClip, Mathf.Clamp01(audioVolume));
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning($"[WELLEBEXSubtitle] Could not play audio clip: {ex.Message}");
                }

                // Smart safeguard: if duration is 0 or negative, auto-calculate from audio length
                if (duration <= 0f && audioClip.length > 0f)
                {
                    // Same 0.35 s hold as the sequence player; only applied when the caller passed
                    // no positive duration.
                    duration = audioClip.length + 0.35f;
                }
            }

            // Fallback duration if audio is null and duration is 0
            if (duration <= 0f)
            {
                duration = 5.0f;
            }

            // Enforce a minimum duration
            duration = Mathf.Max(2.5f, duration);

            // Instantiate subtitle using the game's default prefab
            GameObject subtitleObj = null;
            try
            {
                subtitleObj = UnityEngine.Object.Instantiate(subtitlePrefab, parentTransform);

                // Find text component
                TMP_Text textComp = subtitleObj.GetComponentInChildren<TMP_Text>();
                if (textComp != null)
                {
                    // Apply the game's active font
                    FontManager.ApplyGameFontToCurrent(textComp);

                    if (!string.IsNullOrEmpty(speaker))
                    {
                        string hexColor = ColorUtility.ToHtmlStringRGB(speakerColor);
                        // The speaker color is inserted as a TextMeshPro rich-text tag in RGB hex;
                        // alpha is dropped.
                        textComp.text = $"<color=#{hexColor}>{speaker}</color>: {message}";
                    }
                    else
                    {
                        textComp.text = message;
                    }

                    // Dynamically resize parent box/backdrop to fit text width
                    if (textComp.transform.parent is RectTransform parentRect)
                    {
                        // Only width is fitted to the text; height is kept.
                        parentRect.sizeDelta = new Vector2(textComp.preferredWidth, parentRect.sizeDelta.y);
                    }
                }

                // Speed up native linger/hide animations to match requested duration
                var animator = subtitleObj.GetComponent<Animator>();
                if (animator != null)
                {
                    // Game's native animation timeline is approximately 5.0s total
                    animator.speed = 5.0f / duration;
                    animator.Update(0f); // Render first frame immediately
                }

                // Attach custom lifecycle handler to ensure cleanup
                var lifecycle = subtitleObj.AddComponent<WELLEBEXSubtitleLifecycle>();
                lifecycle.Lifetime = duration;
                lifecycle.CanvasGroup = subtitleObj.GetComponentInChildren<CanvasGroup>();

                // Safeguard fallback destroy
                UnityEngine.Object.Destroy(subtitleObj, duration + 0.05f);

                return subtitleObj;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[WELLEBEXSubtitle] Error instantiating subtitle: {ex}");
                if (subtitleObj != null)
                {
                    UnityEngine.Object.Destroy(subtitleObj);
                }
                return null;
            }
        }

        /// <summary>
        /// Shows a subtitle using hex color formatting (e.g. "#FFD54F").
        /// </summary>
        public static GameObject Show(
            string speaker,
            string message,
            string speakerHex = "#FFD54F",
            float duration = 5.0f,
            AudioClip audioClip = null,
            float audioVolume = 1.0f)
        {
            // Same hex handling and gold default as DialogueLine.
            Color parsedColor = new Color(1.00f, 0.835f, 0.31f);
            if (!string.IsNullOrEmpty(speakerHex))
            {
                string cleanHex = speakerHex.StartsWith("#") ? speakerHex : "#" + speakerHex;
                if (!ColorUtility.TryParseHtmlString(cleanHex, out parsedColor))
                {
                    parsedColor = new Color(1.00f, 0.835f, 0.31f);
                }
            }
            return Show(speaker, message, parsedColor, duration, audioClip, audioVolume);
        }

        /// <summary>
        /// Shows a simple subtitle without a speaker name.
        /// </summary>
        public static GameObject Show(
            string message,
            float duration = 5.0f,
            AudioClip audioClip = null,
            float audioVolume = 1.0f)
        {
            return Show(null, message, Color.white, duration, audioClip, audioVolume);
        }

        /// <summary>
        /// Shows a localized subtitle using game's localization system.
        /// </summary>
        /// <param name="speakerKey">Localization key for the speaker name</param>
        /// <param name="messageKey">Localization key for the message text</param>
        /// <param name="speakerColor">Color of the speaker name</param>
        /// <param name="duration">Seconds the subtitle is displayed (default: 5.0s)</param>
        /// <param name="messageArgs">Optional arguments for localized string formatting</param>
        /// <returns>The instantiated subtitle GameObject</returns>
        public static GameObject ShowLocalized(
            string speakerKey,
            string messageKey,
            Color speakerColor,
            float duration = 5.0f,
            params string[] messageArgs)
        {
            string speakerText = string.Empty;
            if (!string.IsNullOrEmpty(speakerKey))
            {
                try
                {
                    // Localization failures fall back to the raw key, so a key is shown rather
                    // than nothing.
                    speakerText = new LocalizedString(speakerKey).SimpleLocalize();
                }
                catch
                {
                    speakerText = speakerKey; // fallback
                }
            }

            string messageText = messageKey;
            if (!string.IsNullOrEmpty(messageKey))
            {
                try
                {
                    messageText = new LocalizedString(messageKey, messageArgs ?? Array.Empty<string>()).SimpleLocalize();
                }
                catch
                {
                    messageText = messageKey; // fallback
                }
            }

            // A missing speaker key leaves an empty speaker, so no name prefix is drawn.
            return Show(speakerText, messageText, speakerColor, duration);
        }

        /// <summary>
        /// Clears all active subtitles immediately.
        /// </summary>
        public static void ClearAll()
        {
            InGameUI ingameUI = StaticInstance<InGameUI>.Instance;
            if (ingameUI == null || !EnsureReflection()) return;

            var parentTransform = _subtitlesParentField?.GetValue(ingameUI) as Transform;
            if (parentTransform != null)
            {
                // Walks backwards over the children; Destroy takes effect at frame end, so
                // childCount does not change during the loop. Sequences keep their own references
                // and are not stopped.
                for (int i = parentTransform.childCount - 1; i >= 0; i--)
                {
                    UnityEngine.Object.Destroy(parentTransform.GetChild(i).gameObject);
                }
            }
        }
    }
}
