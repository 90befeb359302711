// Stand-in for TextMeshPro's TMP_Text (TMPro): text and style stored; preferred size is a plain estimate from length and font size.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = "";
        private TMP_FontAsset m_fontAsset;
        private Material m_sharedMaterial;
        private float m_fontSize = 36f;
        private float m_fontSizeMin = 18f;
        private float m_fontSizeMax = 72f;
        private FontStyles m_fontStyle = FontStyles.Normal;
        private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        private bool m_enableAutoSizing;
        private bool m_isRichText = true;
        private Vector4 m_margin;
        private TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        private TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        private Color32 m_faceColor = new Color(1f, 1f, 1f, 1f);

        public virtual string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public virtual Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        /// <summary>
        /// Only stored: this stub never resizes the text, while TMP fits fontSize between
        /// fontSizeMin and fontSizeMax when auto-sizing is on.
        /// </summary>
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public virtual Vector4 margin { get => m_margin; set => m_margin = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        public Color32 faceColor { get => m_faceColor; set => m_faceColor = value; }

        public virtual float preferredWidth => GetPreferredValues(m_text).x;

        // Wrapped within the current rect width (when it has one), as TMP measures the height.
        public virtual float preferredHeight
        {
            get
            {
                float w = transform is RectTransform rt ? rt.rect.width : 0f;
                return GetPreferredValues(m_text, w > 0f ? w : float.PositiveInfinity, float.PositiveInfinity).y;
            }
        }

        /// <summary>
        /// Does nothing in this stub, while TMP rebuilds the text mesh and its text info here.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        public Vector2 GetPreferredValues(string text) =>
            GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);

        // Estimate: a character is half the font size wide, a line 1.2 font sizes high; wraps at width when wrapping is on.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            text ??= "";
            // Here every span in angle brackets is removed, while TMP removes only the tags it
            // recognizes and shows other bracketed text as written.
            if (m_isRichText) text = Regex.Replace(text, "<[^>]*>", "");
            float charWidth = m_fontSize * 0.5f, lineHeight = m_fontSize * 1.2f;
            bool wrap = m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;
            float maxWidth = 0f;
            int lines = 0;
            foreach (var line in text.Split('\n'))
            {
                float w = line.Length * charWidth;
                if (wrap && width > 0f && w > width)
                {
                    lines += (int)MathF.Ceiling(w / width);
                    w = width;
                }
                else lines++;
                maxWidth = MathF.Max(maxWidth, w);
            }
            return new Vector2(maxWidth, lines * lineHeight);
        }
    }
}
