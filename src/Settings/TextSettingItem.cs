/*
 * Builds a text-only row by cloning the toggle template, taking its label through reflection,
 * hiding the toggle visuals, and removing ToggleSetting, Toggle and any LocalizedTextUI from the
 * clone. The nullable style properties mean "keep the template's value" when unset. The fluent
 * With/Set methods store a value and, once the row exists, push it to the live label. The row
 * carries no value, so HasPendingChanges is always false and Apply and Revert do nothing.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.Core;

namespace WELLEBEX.Settings
{
    public class TextSettingItem : ISettingItem
    {
        public string Id { get; }
        public string Label { get; set; }
        public GameObject SpawnedObject { get; private set; }
        public bool HasPendingChanges => false;

        /// <summary>
        /// A null Color, FontSize or Alignment leaves the template's own value on the label.
        /// </summary>
        public Color? Color { get; set; }
        public TMP_FontAsset Font { get; set; }
        public float? FontSize { get; set; }
        public FontStyles FontStyle { get; set; } = FontStyles.Normal;
        public TextAlignmentOptions? Alignment { get; set; }

        public float Height { get; set; }

        private TMP_Text _labelText;

        public TextSettingItem(
            string id,
            string text,
            Color? color = null,
            TMP_FontAsset font = null,
            float? fontSize = null,
            FontStyles? fontStyle = null,
            TextAlignmentOptions? alignment = null,
            float? height = null)
        {
            Id = id;
            Label = text;
            Color = color;
            Font = font;
            FontSize = fontSize;
            FontStyle = fontStyle ?? FontStyles.Normal;
            Alignment = alignment;
            // Rows default to 38 units tall when no height is given.
            Height = height ?? 38f;
        }

        public GameObject Instantiate(Transform parent, SettingsTemplates templates)
        {
            // Any failure here throws, unlike ToggleSettingItem, which returns null for a missing
            // template.
            if (templates.ToggleTemplate == null)
            {
                throw new InvalidOperationException($"[WELLEBEX] Cannot instantiate TextSettingItem '{Id}': ToggleTemplate is null.");
            }

            GameObject clone = UnityEngine.Object.Instantiate(templates.ToggleTemplate.gameObject, parent, false);
            clone.name = Id;
            SpawnedObject = clone;

            var ts = clone.GetComponent<ToggleSetting>();
            if (ts == null)
            {
                throw new InvalidOperationException($"[WELLEBEX] Toggle template '{templates.ToggleTemplate.name}' is missing the ToggleSetting component.");
            }

            FieldInfo nameField = typeof(GameSetting).GetField("settingNameText", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("GameSetting", "settingNameText");
            _labelText = (TMP_Text)nameField.GetValue(ts) ?? throw new InvalidOperationException($"[WELLEBEX] Toggle template '{ts.name}' has null settingNameText.");

            FieldInfo toggleField = typeof(ToggleSetting).GetField("toggle", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("ToggleSetting", "toggle");
            Toggle toggle = (Toggle)toggleField.GetValue(ts) ?? throw new InvalidOperationException($"[WELLEBEX] Toggle template '{ts.name}' has null toggle.");

            // Hide the toggle graphic / background so we get just text
            if (toggle.gameObject != clone && !_labelText.transform.IsChildOf(toggle.transform))
            {
                toggle.gameObject.SetActive(false);
            }
            else 
            {
                // Even if it's a child, if it's the target graphic, hide it
                if (toggle.graphic != null && toggle.graphic != _labelText)
                {
                    toggle.graphic.gameObject.SetActive(false);
                }
                if (toggle.targetGraphic != null && toggle.targetGraphic != _labelText)
                {
                    toggle.targetGraphic.gameObject.SetActive(false);
                }
            }

            // The settings component is removed first and then the Toggle, both at once, so
            // neither remains on the clone when it is returned.
            UnityEngine.Object.DestroyImmediate(ts);
            UnityEngine.Object.DestroyImmediate(toggle);

            // The true argument also reaches inactive children.
            foreach (var localizedText in clone.GetComponentsInChildren<LocalizedTextUI>(true))
                UnityEngine.Object.DestroyImmediate(localizedText);

            // Everything the label needs is forced active, since the template or its label may
            // have been inactive.
            clone.SetActive(true);
            _labelText.gameObject.SetActive(true);
            _labelText.enabled = true;
            _labelText.richText = true;
            _labelText.text = Label;

            if (Color.HasValue)
            {
                _labelText.color = Color.Value;
            }
            else
            {
                // With no colour given, a nearly invisible template colour is made opaque. For
                // example, alpha 0 becomes 1, while alpha 0.5 is kept.
                var c = _labelText.color;
                if (c.a <= 0.01f) c.a = 1f;
                _labelText.color = c;
            }

            if (Font != null)
            {
                _labelText.font = Font;
            }
            else
            {
                UIUtils.ApplyFontSafe(_labelText);
            }

            if (FontSize.HasValue) _labelText.fontSize = FontSize.Value;
            _labelText.fontStyle = FontStyle;
            if (Alignment.HasValue) _labelText.alignment = Alignment.Value;

            // Overflow lets long text run past the rect instead of being cut off, and the margins
            // are cleared.
            _labelText.overflowMode = TextOverflowModes.Overflow;
            _labelText.margin = Vector4.zero;

            var rect = clone.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, Height);
            }

            // A LayoutElement is added when the template has none, so the height below always
            // reaches the layout.
            var layout = clone.GetComponent<LayoutElement>() ?? clone.AddComponent<LayoutElement>();
            layout.preferredHeight = Height;
            layout.minHeight = Height;

            return clone;
        }

        public TextSettingItem SetColor(Color color)
        {
            Color = color;
            if (_labelText != null) _labelText.color = color;
            return this;
        }

        /// <summary>
        /// An unparseable hex string leaves the colour as it was.
        /// </summary>
        public TextSettingItem SetColor(string hexColor)
        {
            var parsed = UIUtils.ParseColor(hexColor);
            if (parsed.HasValue) SetColor(parsed.Value);
            return this;
        }

        public TextSettingItem WithColor(Color color) => SetColor(color);

        public TextSettingItem WithColor(string hexColor) => SetColor(hexColor);

        public TextSettingItem WithFontSize(float size)
        {
            FontSize = size;
            if (_labelText != null) _labelText.fontSize = size;
            return this;
        }

        /// <summary>
        /// On a spawned row, this resizes the rect and the LayoutElement if present; before
        /// Instantiate, it only stores Height.
        /// </summary>
        public TextSettingItem WithHeight(float height)
        {
            Height = height;
            if (SpawnedObject != null)
            {
                var rect = SpawnedObject.GetComponent<RectTransform>();
                if (rect != null) rect.sizeDelta = new Vector2(rect.sizeDelta.x, Height);
                var layout = SpawnedObject.GetComponent<LayoutElement>();
                if (layout != null)
                {
                    layout.preferredHeight = Height;
                    layout.minHeight = Height;
                }
            }
            return this;
        }

        public void Apply() { }
        public void Revert() { }

        /// <summary>
        /// This reapplies only the styles that are set, so clearing Color or FontSize here does not
        /// restore the template's values. Height is not reapplied; use WithHeight for that.
        /// </summary>
        public void RefreshUI()
        {
            if (_labelText != null)
            {
                _labelText.text = Label;
                if (Color.HasValue) _labelText.color = Color.Value;
                if (Font != null) _labelText.font = Font;
                if (FontSize.HasValue) _labelText.fontSize = FontSize.Value;
                _labelText.fontStyle = FontStyle;
                if (Alignment.HasValue) _labelText.alignment = Alignment.Value;
            }
        }

        /// <summary>
        /// Destruction is deferred to the end of the frame; dropping _labelText makes later fluent
        /// calls change only the stored values.
        /// </summary>
        public void Destroy()
        {
            if (SpawnedObject != null)
            {
                UnityEngine.Object.Destroy(SpawnedObject);
                SpawnedObject = null;
            }
            _labelText = null;
        }
    }
}
