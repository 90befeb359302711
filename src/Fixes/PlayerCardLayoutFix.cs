using UnityEngine;
using TMPro;

namespace WELLEBEX.Fixes
{
    /// <summary>
    /// Positions the voice controls of a player card directly after the player's name.
    /// </summary>
    public static class PlayerCardLayoutFix
    {
        /// <summary>
        /// Layout values are in the card's local units; the name starts ICON_OFFSET_X from the left
        /// edge.
        /// </summary>
        public const float ICON_OFFSET_X = 88f;
        public const float SPACING = 12f;
        public const float FULL_VOICE_SIDE_WIDTH = 416f;

        /// <summary>
        /// Fits the name rect to its text and returns the X position where the voice controls start.
        /// </summary>
        public static float CalculateVoiceStartX(TMP_Text nameText, RectTransform nameRect)
        {
            if (nameText != null)
            {
                // Wrapping is turned off first so preferredWidth measures the name on a single
                // line.
                nameText.textWrappingMode = TextWrappingModes.NoWrap;
            }

            // Without a text component a 140 width is assumed. Width is the text width plus 8
            // padding, at least 60: preferredWidth 100 gives 108, so the voice controls start at
            // 88 + 108 + 12 = 208.
            float preferredWidth = nameText != null ? nameText.preferredWidth : 140f;
            float nameWidth = Mathf.Max(60f, preferredWidth + 8f);

            if (nameRect != null)
            {
                // Anchors the name to the left edge with full card height, so offsets set its left
                // and right X directly.
                nameRect.anchorMin = new Vector2(0f, 0f);
                nameRect.anchorMax = new Vector2(0f, 1f);
                nameRect.pivot = new Vector2(0f, 0.5f);
                nameRect.offsetMin = new Vector2(ICON_OFFSET_X, 0f);
                nameRect.offsetMax = new Vector2(ICON_OFFSET_X + nameWidth, 0f);
            }

            return ICON_OFFSET_X + nameWidth + SPACING;
        }

        /// <summary>
        /// Applies the layout to a player card, showing or hiding the voice side.
        /// </summary>
        public static void Apply(
            RectTransform nameRect,
            TMP_Text nameText,
            RectTransform voiceSideRect,
            GameObject voiceSideObj,
            GameObject voiceChatSliderObj,
            bool isVoiceActive)
        {
            // Returns before any layout when the voice side is missing, so the name rect stays
            // unchanged.
            if (voiceSideObj == null) return;

            // Runs before the active check so the name is resized even when voice controls are
            // hidden.
            float voiceStartX = CalculateVoiceStartX(nameText, nameRect);

            if (!isVoiceActive)
            {
                voiceSideObj.SetActive(false);
                return;
            }

            if (voiceChatSliderObj != null)
            {
                voiceChatSliderObj.SetActive(true);
            }

            voiceSideObj.SetActive(true);

            if (voiceSideRect != null)
            {
                // Anchoring at the left-middle point makes anchoredPosition.x the distance from
                // the card's left edge.
                voiceSideRect.anchorMin = new Vector2(0f, 0.5f);
                voiceSideRect.anchorMax = new Vector2(0f, 0.5f);
                voiceSideRect.pivot = new Vector2(0f, 0.5f);
                voiceSideRect.sizeDelta = new Vector2(FULL_VOICE_SIDE_WIDTH, 72f);
                voiceSideRect.anchoredPosition = new Vector2(voiceStartX, 0f);
            }
        }
    }
}
