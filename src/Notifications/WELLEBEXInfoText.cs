using System;
using System.Collections;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace WELLEBEX.Notifications
{
    /// <summary>
    /// Provides access to the native game info banner displayed at the top-center of the in-game screen.
    /// </summary>
    public static class WELLEBEXInfoText
    {
        /// <summary>
        /// Handles stay null when the game type lacks the field, because GetField returns null
        /// rather than throwing; every read below uses ?. for that reason.
        /// </summary>
        private static FieldInfo _infoObjectField;
        private static FieldInfo _infoTextField;
        private static FieldInfo _infoClipField;
        /// <summary>
        /// Set only after all three lookups finish, so a failed attempt is retried on the next call
        /// instead of being remembered.
        /// </summary>
        private static bool _reflectionCached;

        private static Coroutine _activeCoroutine;
        /// <summary>
        /// When no host was given, the InGameUI instance runs the coroutine, so the banner stops if
        /// that object is destroyed.
        /// </summary>
        private static MonoBehaviour _coroutineHost;

        /// <summary>
        /// Indicates if an info banner is currently active and visible.
        /// </summary>
        public static bool IsShowing { get; private set; }

        /// <summary>
        /// Initializes the WELLEBEXInfoText system, caching the coroutine host.
        /// </summary>
        public static void Initialize(MonoBehaviour host)
        {
            // Needed so the banner coroutine outlives InGameUI; Dismiss must stop it on this same
            // host.
            _coroutineHost = host;
        }

        /// <summary>
        /// Caches FieldInfo handles for the private InGameUI infoObject, infoText, and infoClip fields.
        /// </summary>
        private static bool EnsureReflection()
        {
            // Reflection runs once per process; later calls reuse the cached handles.
            if (_reflectionCached) return true;
            try
            {
                _infoObjectField = typeof(InGameUI).GetField("infoObject", BindingFlags.Instance | BindingFlags.NonPublic);
                _infoTextField = typeof(InGameUI).GetField("infoText", BindingFlags.Instance | BindingFlags.NonPublic);
                _infoClipField = typeof(InGameUI).GetField("infoClip", BindingFlags.Instance | BindingFlags.NonPublic);
                _reflectionCached = true;
                return true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[WELLEBEXInfoText] Failed to reflect InGameUI info banner fields: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Displays a temporary native info banner at the top-center of the screen.
        /// </summary>
        /// <param name="message">The message text to display.</param>
        /// <param name="duration">Duration in seconds before dismissing automatically.</param>
        /// <param name="playSFX">Whether to play the native info notification sound effect.</param>
        /// <param name="drawOnTop">Whether to draw the banner above other UI windows.</param>
        public static void Show(string message, float duration = 3f, bool playSFX = true, bool drawOnTop = false)
        {
            // Null or empty text leaves any current banner untouched rather than clearing it.
            if (string.IsNullOrEmpty(message)) return;

            InGameUI inGameUI = StaticInstance<InGameUI>.Instance;
            if (inGameUI == null)
            {
                Plugin.Log.LogWarning("[WELLEBEXInfoText] Cannot display banner: InGameUI instance is not active (not in-game).");
                return;
            }

            if (!EnsureReflection()) return;

            // A missing clip is allowed and only skips the sound; a missing object or text aborts
            // the call.
            GameObject infoObject = _infoObjectField?.GetValue(inGameUI) as GameObject;
            TMP_Text infoText = _infoTextField?.GetValue(inGameUI) as TMP_Text;
            AudioClip infoClip = _infoClipField?.GetValue(inGameUI) as AudioClip;

            if (infoObject == null || infoText == null)
            {
                Plugin.Log.LogWarning("[WELLEBEXInfoText] InGameUI infoObject or infoText is null.");
                return;
            }

            // Dismiss previous coroutine if running
            Dismiss();

            // Must match the host chosen in Dismiss, since StopCoroutine only stops routines
            // started on the same MonoBehaviour.
            MonoBehaviour host = _coroutineHost != null ? _coroutineHost : inGameUI;
            // Stored so a later Show or Dismiss can cancel this banner before its timer ends.
            _activeCoroutine = host.StartCoroutine(BannerRoutine(inGameUI, infoObject, infoText, infoClip, message, duration, playSFX, drawOnTop));
        }

        /// <summary>
        /// Displays a localized message in the game's info banner using a translation key.
        /// </summary>
        public static void ShowLocalized(string localizationKey, float duration = 3f, bool playSFX = true, bool drawOnTop = false, params string[] args)
        {
            if (string.IsNullOrEmpty(localizationKey)) return;
            string localizedText;
            try
            {
                // Null args become an empty array so formatting still runs for keys with no
                // placeholders.
                localizedText = new LocalizedString(localizationKey, args ?? Array.Empty<string>()).SimpleLocalize();
            }
            catch
            {
                // If lookup fails the raw key is shown, so the user still sees something.
                localizedText = localizationKey;
            }
            Show(localizedText, duration, playSFX, drawOnTop);
        }

        /// <summary>
        /// Dismisses the currently showing info banner.
        /// </summary>
        public static void Dismiss()
        {
            if (_activeCoroutine != null)
            {
                // A host that is gone skips StopCoroutine, but the handle is still cleared so a
                // later Show starts fresh.
                MonoBehaviour host = _coroutineHost != null ? _coroutineHost : StaticInstance<InGameUI>.Instance;
                if (host != null)
                {
                    host.StopCoroutine(_activeCoroutine);
                }
                _activeCoroutine = null;
            }

            // The banner is hidden even when no coroutine ran, which also covers a banner the game
            // itself showed.
            var inGameUI = StaticInstance<InGameUI>.Instance;
            if (inGameUI != null && EnsureReflection())
            {
                var infoObject = _infoObjectField?.GetValue(inGameUI) as GameObject;
                if (infoObject != null)
                {
                    // Sorting is reset before hiding so a drawOnTop banner does not leave the
                    // shared game object above other windows.
                    RestoreDefaultSorting(infoObject);
                    infoObject.SetActive(false);
                }

                var infoText = _infoTextField?.GetValue(inGameUI) as TMP_Text;
                if (infoText != null)
                {
                    infoText.text = string.Empty;
                }
            }

            IsShowing = false;
        }

        /// <summary>
        /// Coroutine managing the lifecycle of the banner.
        /// </summary>
        private static IEnumerator BannerRoutine(InGameUI inGameUI, GameObject infoObject, TMP_Text infoText, AudioClip infoClip, string message, float duration, bool playSFX, bool drawOnTop)
        {
            // Set inside the routine, so IsShowing stays false until the coroutine's first step
            // runs.
            IsShowing = true;

            // 1. Play SFX
            if (playSFX && infoClip != null)
            {
                // A null clip skips the sound even when playSFX is true.
                InitUI.PlayUISFX(infoClip);
            }

            // 2. Activate native info banner container
            infoObject.SetActive(true);
            // Called after SetActive so the Canvas is changed on the object that is now shown.
            ApplySorting(infoObject, drawOnTop);

            // 3. Refresh font styling and set message text
            FontManager.ApplyGameFontToCurrent(infoText);
            // Fonts are applied before the text is set so the message shows in the game font from
            // its first frame.
            infoText.text = message;

            // 4. Wait
            yield return new WaitForSecondsRealtime(Mathf.Max(0.1f, duration));

            // 5. Deactivate native info banner container (gone if the game scene unloaded while a
            // persistent host waited)
            if (infoText != null) infoText.text = string.Empty;
            RestoreDefaultSorting(infoObject);
            if (infoObject != null) infoObject.SetActive(false);
            // Cleared here too so Dismiss called after the timer ends does not stop a finished
            // coroutine.
            _activeCoroutine = null;
            IsShowing = false;
        }

        /// <summary>
        /// Applies or reverts canvas override sorting order on the given GameObject,
        /// allowing text to be drawn above or below UI windows depending on drawOnTop.
        /// </summary>
        private static void ApplySorting(GameObject infoObject, bool drawOnTop)
        {
            if (infoObject == null) return;
            var canvas = infoObject.GetComponent<Canvas>();

            if (drawOnTop)
            {
                if (canvas == null)
                {
                    canvas = infoObject.AddComponent<Canvas>();
                }
                canvas.overrideSorting = true;
                // A Canvas added here is never removed; later calls only switch overrideSorting
                // off.
                canvas.sortingOrder = 30000;
            }
            else
            {
                if (canvas != null)
                {
                    canvas.overrideSorting = false;
                }
            }
        }

        private static void RestoreDefaultSorting(GameObject infoObject)
        {
            if (infoObject == null) return;
            var canvas = infoObject.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.overrideSorting = false;
            }
        }
    }
}
