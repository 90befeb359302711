using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using WELLEBEX.Core;

namespace WELLEBEX.Core
{
    public static class UIUtils
    {
        /// <summary>
        /// Assigns the game font from the current scene's TextMeshProUGUI onto the given texts.
        /// Safe to call when the game scene is not loaded — silently skips.
        /// </summary>
        public static void ApplyFontSafe(params TMPro.TMP_Text[] texts)
        {
            if (texts == null) return;
            // Every exception from FontManager is swallowed, so a missing scene or font leaves the
            // texts unchanged.
            try { FontManager.ApplyGameFontToCurrent(texts); } catch { }
        }

        /// <summary>
        /// Parses a color string (#RRGGBB, #RRGGBBAA, HTML color name, or plain hex without '#').
        /// Returns the fallback value if parsing fails or the string is null/empty.
        /// </summary>
        public static Color ParseColor(string colorStr, Color fallback)
        {
            if (string.IsNullOrEmpty(colorStr)) return fallback;
            if (ColorUtility.TryParseHtmlString(colorStr, out Color c)) return c;
            // Try without '#' prefix
            if (ColorUtility.TryParseHtmlString("#" + colorStr.TrimStart('#'), out Color prefixed)) return prefixed;
            return fallback;
        }

        /// <summary>Tries to parse a color string, returning null on failure.</summary>
        public static Color? ParseColor(string colorStr)
        {
            // Same rules as the overload above, but failure is signalled by null instead of a
            // fallback colour.
            if (string.IsNullOrEmpty(colorStr)) return null;
            if (ColorUtility.TryParseHtmlString(colorStr, out Color c)) return c;
            if (ColorUtility.TryParseHtmlString("#" + colorStr.TrimStart('#'), out Color prefixed)) return prefixed;
            return null;
        }
    }
}
