/*
 * Builds a settings row with an optional label on the left and a clickable button. It does this by
 * cloning the toggle-row template, removing its toggle parts, and then cloning or creating a
 * button inside it. The With* methods only set properties and return this. Instantiate reads those
 * properties once to build the layout, sizes and colours. RefreshUI later reapplies only the label
 * text and width and the button's text and text colour. The spawned root and the cached text and
 * button references are shared by Instantiate, RefreshUI and Destroy. The item holds no value, so
 * Apply and Revert do nothing.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WELLEBEX.Core;

namespace WELLEBEX.Settings
{
    public class ButtonSettingItem : ISettingItem
    {
        /// <summary>
        /// Comes from the template's private settingNameText field or, failing that, the
        /// Text/OptionText child. It stays null until Instantiate runs.
        /// </summary>
        private TMP_Text _labelText;
        private TMP_Text _buttonTextComp;
        private Button _button;

        public string Id { get; }
        public string Label { get; set; }
        public string ButtonText { get; set; }
        public Action OnClick { get; set; }

        /// <summary>
        /// When null, Instantiate uses a width of 260, or 0 under Fill where the layout stretches
        /// the button, and a height of 44.
        /// </summary>
        public float? Width { get; set; }
        public float? Height { get; set; }

        /// <summary>
        /// A view over Alignment, so setting it to false always yields Center. For example,
        /// Alignment Right followed by FullWidth = false becomes Center.
        /// </summary>
        public bool FullWidth
        {
            get => Alignment == ButtonAlignment.Fill;
            set => Alignment = value ? ButtonAlignment.Fill : ButtonAlignment.Center;
        }

        public ButtonAlignment Alignment { get; set; } = ButtonAlignment.Center;
        /// <summary>
        /// When true, the button text auto-sizes on one line and ends in an ellipsis. When false,
        /// it wraps at a fixed size.
        /// </summary>
        public bool SquishTextToFit { get; set; } = true;

        /// <summary>
        /// Read only by Instantiate, except TextColor, which RefreshUI also applies. Hover and
        /// pressed colours take effect only when ButtonColor is set.
        /// </summary>
        public Color? ButtonColor { get; set; }
        public Color? TextColor { get; set; }
        public Color? HoverColor { get; set; }
        public Color? PressedColor { get; set; }
        public Color? LabelColor { get; set; }

        /// <summary>
        /// FontSize takes precedence over FontSizeMax as the largest text size. FontSizeMin falls
        /// back to 10.
        /// </summary>
        public float? FontSize { get; set; }
        public float? FontSizeMin { get; set; }
        public float? FontSizeMax { get; set; }

        /// <summary>
        /// These setters only parse the hex string into the matching Color property and have no
        /// getter.
        /// </summary>
        public string ButtonColorHex { set => ButtonColor = UIUtils.ParseColor(value); }
        public string TextColorHex { set => TextColor = UIUtils.ParseColor(value); }
        public string HoverColorHex { set => HoverColor = UIUtils.ParseColor(value); }
        public string PressedColorHex { set => PressedColor = UIUtils.ParseColor(value); }
        public string LabelColorHex { set => LabelColor = UIUtils.ParseColor(value); }

        public GameObject SpawnedObject { get; private set; }
        /// <summary>
        /// The item holds no value, so there is never anything to apply or revert.
        /// </summary>
        public bool HasPendingChanges => false;

        public ButtonSettingItem(string id, string label, string buttonText, Action onClick)
        {
            Id = id;
            Label = label;
            ButtonText = buttonText;
            OnClick = onClick;
        }

        public ButtonSettingItem WithSize(float width, float height)
        {
            Width = width;
            Height = height;
            return this;
        }

        public ButtonSettingItem WithWidth(float width)
        {
            Width = width;
            return this;
        }

        public ButtonSettingItem WithHeight(float height)
        {
            Height = height;
            return this;
        }

        public ButtonSettingItem WithAlignment(ButtonAlignment alignment)
        {
            Alignment = alignment;
            return this;
        }

        /// <summary>
        /// Height changes only when one is given. Passing false sets Alignment to Center.
        /// </summary>
        public ButtonSettingItem WithFullWidth(bool fullWidth = true, float? height = null)
        {
            FullWidth = fullWidth;
            if (height.HasValue) Height = height.Value;
            return this;
        }

        public ButtonSettingItem WithColors(Color buttonColor, Color textColor)
        {
            ButtonColor = buttonColor;
            TextColor = textColor;
            return this;
        }

        public ButtonSettingItem WithColors(string buttonHex, string textHex)
        {
            ButtonColorHex = buttonHex;
            TextColorHex = textHex;
            return this;
        }

        public ButtonSettingItem WithButtonColor(Color color)
        {
            ButtonColor = color;
            return this;
        }

        public ButtonSettingItem WithButtonColor(string hex)
        {
            ButtonColorHex = hex;
            return this;
        }

        public ButtonSettingItem WithTextColor(Color color)
        {
            TextColor = color;
            return this;
        }

        public ButtonSettingItem WithTextColor(string hex)
        {
            TextColorHex = hex;
            return this;
        }

        public ButtonSettingItem WithFontSize(float fontSize, bool squish = true)
        {
            FontSize = fontSize;
            SquishTextToFit = squish;
            return this;
        }

        public ButtonSettingItem WithSquish(bool squish = true)
        {
            SquishTextToFit = squish;
            return this;
        }

        /// <summary>
        /// Needs templates.ToggleTemplate and throws InvalidOperationException without it. Clones
        /// that row under parent, removes its toggle parts, and sizes the root to containerHeight.
        /// It then lays out the label and button with a HorizontalLayoutGroup whose settings depend
        /// on Alignment. Each call replaces SpawnedObject and the cached references, so RefreshUI
        /// and Destroy act on the latest clone only.
        /// </summary>
        public GameObject Instantiate(Transform parent, SettingsTemplates templates)
        {
            if (templates.ToggleTemplate == null)
            {
                throw new InvalidOperationException($"[WELLEBEX] Cannot instantiate ButtonSettingItem '{Id}': ToggleTemplate is null.");
            }

            GameObject root = UnityEngine.Object.Instantiate(templates.ToggleTemplate.gameObject, parent, false);
            root.name = Id;
            root.SetActive(true);
            SpawnedObject = root;

            ToggleSetting toggleSetting = root.GetComponent<ToggleSetting>();
            if (toggleSetting != null)
            {
                // The label reference is read through reflection from GameSetting's private
                // settingNameText field before the component is destroyed. If the field does not
                // exist, MissingFieldException leaves Instantiate.
                var field = typeof(GameSetting).GetField("settingNameText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    ?? throw new System.MissingFieldException(nameof(GameSetting), "settingNameText");
                _labelText = (TMP_Text)field.GetValue(toggleSetting);
                // DestroyImmediate removes the component now rather than at the end of the frame.
                // The GetComponent lookups and the forced layout rebuild later in this method
                // therefore no longer see it.
                UnityEngine.Object.DestroyImmediate(toggleSetting);
            }

            Toggle toggle = root.GetComponent<Toggle>();
            if (toggle != null) UnityEngine.Object.DestroyImmediate(toggle);

            Transform checkObj = root.transform.Find("Check");
            // Removing the Toggle and its Check visual leaves the clone as a plain row that does
            // not respond as a toggle.
            if (checkObj != null) UnityEngine.Object.DestroyImmediate(checkObj.gameObject);

            ContentSizeFitter existingFitter = root.GetComponent<ContentSizeFitter>();
            // Without this, a fitter on the root could resize it and override the fixed
            // containerHeight set below.
            if (existingFitter != null) UnityEngine.Object.DestroyImmediate(existingFitter);

            float buttonWidth = Width ?? (Alignment == ButtonAlignment.Fill ? 0f : 260f);
            float buttonHeight = Height ?? 44f;
            // The container is the button height plus 6, but at least 48. A null Height gives 44
            // and so 50; a Height of 60 gives 66; a Height of 30 gives 48.
            float containerHeight = Math.Max(48f, buttonHeight + 6f);

            RectTransform rootRT = root.GetComponent<RectTransform>();
            // The anchors stretch across the parent's top edge, so a zero x in sizeDelta means
            // exactly the parent's width.
            rootRT.anchorMin = new Vector2(0f, 1f);
            rootRT.anchorMax = new Vector2(1f, 1f);
            rootRT.pivot = new Vector2(0.5f, 1f);
            rootRT.offsetMin = new Vector2(0f, rootRT.offsetMin.y);
            rootRT.offsetMax = new Vector2(0f, rootRT.offsetMax.y);
            rootRT.sizeDelta = new Vector2(0f, containerHeight);

            // The fixed min and preferred heights make a parent layout group give the row
            // containerHeight. A flexibleWidth of 1 lets the row take spare width.
            LayoutElement rootLe = root.GetComponent<LayoutElement>() ?? root.AddComponent<LayoutElement>();
            rootLe.preferredHeight = containerHeight;
            rootLe.minHeight = containerHeight;
            rootLe.preferredWidth = -1f;
            rootLe.flexibleWidth = 1f;

            Transform textObj = root.transform.Find("Text");
            // This fallback covers templates with no ToggleSetting, where the reflected field gave
            // no label.
            if (_labelText == null && textObj != null)
            {
                _labelText = textObj.Find("OptionText")?.GetComponent<TMP_Text>();
            }

            bool hasLabel = !string.IsNullOrEmpty(Label);

            if (_labelText != null)
            {
                _labelText.text = Label ?? string.Empty;
                if (LabelColor.HasValue) _labelText.color = LabelColor.Value;
                _labelText.alignment = TextAlignmentOptions.MidlineLeft;
                _labelText.textWrappingMode = TextWrappingModes.NoWrap;
                _labelText.overflowMode = TextOverflowModes.Ellipsis;
                // The label auto-sizes between 14 and 28 on one line, and text that still does not
                // fit ends in an ellipsis.
                _labelText.enableAutoSizing = true;
                _labelText.fontSizeMin = 14f;
                _labelText.fontSizeMax = 28f;
                _labelText.fontSize = 28f;

                // The font is applied before ForceMeshUpdate, so preferredWidth, read below, is
                // measured with the final font and text.
                WELLEBEX.Core.UIUtils.ApplyFontSafe(_labelText);
                _labelText.ForceMeshUpdate();

                RectTransform rt = _labelText.rectTransform;
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
            }

            if (textObj != null)
            {
                // Layout groups and fitters are removed from the label container so the explicit
                // width set below is not recalculated.
                foreach (var h in textObj.GetComponents<HorizontalLayoutGroup>()) UnityEngine.Object.DestroyImmediate(h);

                foreach (var f in textObj.GetComponents<ContentSizeFitter>()) UnityEngine.Object.DestroyImmediate(f);

                // The label is hidden when empty or under Fill. Layout groups skip inactive
                // children, so the button then has the whole row.
                if (!hasLabel || Alignment == ButtonAlignment.Fill)
                {
                    textObj.gameObject.SetActive(false);
                }
                else
                {
                    textObj.gameObject.SetActive(true);
                    float measuredW = _labelText != null ? _labelText.preferredWidth : 200f;
                    // The width is the measured text width plus 8, kept between 40 and 650. A 180
                    // measure gives 188, 20 gives 40, and 700 gives 650. With no label component,
                    // 200 gives 208.
                    float finalLabelW = Mathf.Clamp(measuredW + 8f, 40f, 650f);

                    RectTransform textRt = textObj.GetComponent<RectTransform>();
                    textRt.sizeDelta = new Vector2(finalLabelW, containerHeight);

                    LayoutElement textLe = textObj.GetComponent<LayoutElement>() ?? textObj.gameObject.AddComponent<LayoutElement>();
                    textLe.preferredWidth = finalLabelW;
                    textLe.minWidth = finalLabelW;
                    textLe.preferredHeight = containerHeight;
                    textLe.flexibleWidth = 0f;

                    textObj.SetSiblingIndex(0);
                }
            }

            GameObject buttonGo;
            // Without a ButtonTemplate, a bare Image plus Button is built. That button has no text
            // child, so one is created further down.
            if (templates.ButtonTemplate != null)
            {
                buttonGo = UnityEngine.Object.Instantiate(templates.ButtonTemplate.gameObject, root.transform, false);
            }
            else
            {
                buttonGo = new GameObject(Id + "_Button");
                buttonGo.transform.SetParent(root.transform, false);
                buttonGo.AddComponent<Image>();
                buttonGo.AddComponent<Button>();
            }

            buttonGo.name = Id + "_Btn";
            buttonGo.SetActive(true);

            // Animation and localization components are removed from the clone and all its
            // children, inactive ones included. They could otherwise change the tint, size or text
            // set below.
            foreach (var btnAnim in buttonGo.GetComponentsInChildren<ButtonAnimation>(true)) UnityEngine.Object.DestroyImmediate(btnAnim);
            foreach (var anim in buttonGo.GetComponentsInChildren<Animator>(true)) UnityEngine.Object.DestroyImmediate(anim);
            foreach (var loc in buttonGo.GetComponentsInChildren<LocalizedTextUI>(true)) UnityEngine.Object.DestroyImmediate(loc);

            RectTransform btnRt = buttonGo.GetComponent<RectTransform>() ?? buttonGo.AddComponent<RectTransform>();
            btnRt.sizeDelta = new Vector2(buttonWidth, buttonHeight);

            LayoutElement btnLe = buttonGo.GetComponent<LayoutElement>() ?? buttonGo.AddComponent<LayoutElement>();
            // Under Fill, -1 leaves the preferred width unset, and flexibleWidth 1 lets the layout
            // group stretch the button. Otherwise min and preferred widths pin the button at
            // buttonWidth.
            if (Alignment == ButtonAlignment.Fill)
            {
                btnLe.preferredWidth = -1f;
                btnLe.flexibleWidth = 1f;
            }
            else
            {
                btnLe.preferredWidth = buttonWidth;
                btnLe.minWidth = buttonWidth;
                btnLe.flexibleWidth = 0f;
            }
            btnLe.preferredHeight = buttonHeight;
            btnLe.minHeight = buttonHeight;

            // The label goes at index 0 and the button at index 1, so the button sits to the right
            // of the label.
            buttonGo.transform.SetSiblingIndex(1);

            // The group does not control child heights, so the button keeps buttonHeight and is
            // centred vertically by childAlignment.
            HorizontalLayoutGroup containerHlg = root.GetComponent<HorizontalLayoutGroup>() ?? root.AddComponent<HorizontalLayoutGroup>();
            containerHlg.spacing = 24f;
            containerHlg.childControlHeight = false;
            containerHlg.childForceExpandHeight = false;

            // Fill lets the group control and expand widths, so the button spans the row minus 20
            // on each side. Left and Right keep fixed widths with 40 of padding. Center and any
            // other value keep fixed widths with no padding.
            switch (Alignment)
            {
                case ButtonAlignment.Fill:
                    containerHlg.childAlignment = TextAnchor.MiddleCenter;
                    containerHlg.padding = new RectOffset(20, 20, 0, 0);
                    containerHlg.childControlWidth = true;
                    containerHlg.childForceExpandWidth = true;
                    break;
                case ButtonAlignment.Left:
                    containerHlg.childAlignment = TextAnchor.MiddleLeft;
                    containerHlg.padding = new RectOffset(40, 40, 0, 0);
                    containerHlg.childControlWidth = false;
                    containerHlg.childForceExpandWidth = false;
                    break;
                case ButtonAlignment.Right:
                    containerHlg.childAlignment = TextAnchor.MiddleRight;
                    containerHlg.padding = new RectOffset(40, 40, 0, 0);
                    containerHlg.childControlWidth = false;
                    containerHlg.childForceExpandWidth = false;
                    break;
                case ButtonAlignment.Center:
                default:
                    containerHlg.childAlignment = TextAnchor.MiddleCenter;
                    containerHlg.padding = new RectOffset(0, 0, 0, 0);
                    containerHlg.childControlWidth = false;
                    containerHlg.childForceExpandWidth = false;
                    break;
            }

            _button = buttonGo.GetComponent<Button>() ?? buttonGo.AddComponent<Button>();
            _button.onClick.RemoveAllListeners();
            // The listener reads OnClick only at click time, so assigning OnClick after
            // Instantiate takes effect without a rebuild.
            _button.onClick.AddListener(() => {
                try
                {
                    // Any exception from playing the click sound is swallowed so that OnClick
                    // still runs.
                    StaticInstance<InitUI>.Instance.PlayClickSFX();
                }
                catch { }
                OnClick?.Invoke();
            });
            _button.interactable = true;
            _button.transition = Selectable.Transition.ColorTint;

            // The tint target is the Image on the button itself, or else the first Image among its
            // children.
            Image buttonBg = buttonGo.GetComponent<Image>() ?? buttonGo.GetComponentInChildren<Image>();
            if (buttonBg != null)
            {
                _button.targetGraphic = buttonBg;
            }

            // Without ButtonColor, the template's own colours stay. Hover and pressed default to
            // moves of 25% toward white and toward black. A base of (0.4, 0.2, 0.8) gives a hover
            // of (0.55, 0.4, 0.85) and a pressed colour of (0.3, 0.15, 0.6).
            if (ButtonColor.HasValue)
            {
                Color baseColor = ButtonColor.Value;
                Color hoverColor = HoverColor ?? Color.Lerp(baseColor, Color.white, 0.25f);
                Color pressedColor = PressedColor ?? Color.Lerp(baseColor, Color.black, 0.25f);

                Graphic[] graphics = buttonGo.GetComponentsInChildren<Graphic>(true);
                foreach (Graphic graphic in graphics)
                {
                    // Text is skipped so the tint does not cover TextColor. The tint multiplies
                    // onto the target graphic, so that one stays white and the tint gives it the
                    // colours below.
                    if (graphic is TMP_Text) continue;
                    graphic.color = graphic == _button.targetGraphic ? Color.white : baseColor;
                }

                ColorBlock colors = _button.colors;
                // A multiplier of 1 applies the colours as given. Setting selectedColor to the
                // base keeps a clicked, still-selected button from showing the template's selected
                // tint.
                colors.colorMultiplier = 1f;
                colors.normalColor = baseColor;
                colors.highlightedColor = hoverColor;
                colors.pressedColor = pressedColor;
                colors.selectedColor = baseColor;
                _button.colors = colors;
            }

            // The search includes inactive children. When none is found, as with the bare button,
            // a text child is created.
            _buttonTextComp = buttonGo.GetComponentInChildren<TMP_Text>(true);
            if (_buttonTextComp == null)
            {
                GameObject textGo = new GameObject("Text");
                textGo.transform.SetParent(buttonGo.transform, false);
                _buttonTextComp = textGo.AddComponent<TextMeshProUGUI>();
            }

            RectTransform btnTextRt = _buttonTextComp.rectTransform;
            btnTextRt.anchorMin = Vector2.zero;
            btnTextRt.anchorMax = Vector2.one;
            // The text fills the button with a 12 inset on the sides and a 2 inset at the top and
            // bottom.
            btnTextRt.offsetMin = new Vector2(12f, 2f);
            btnTextRt.offsetMax = new Vector2(-12f, -2f);

            _buttonTextComp.text = ButtonText ?? "Click";
            _buttonTextComp.alignment = TextAlignmentOptions.Center;
            WELLEBEX.Core.UIUtils.ApplyFontSafe(_buttonTextComp);

            Color textColor = TextColor ?? Color.white;
            _buttonTextComp.color = textColor;
            _buttonTextComp.faceColor = textColor;

            // If FontSize is null, FontSizeMax is 24 and FontSizeMin is null, the text runs from
            // 10 to 24. A FontSize of 18 caps it at 18 whatever FontSizeMax is. Without squishing,
            // the maximum is used as the fixed size.
            float targetMax = FontSize ?? FontSizeMax ?? 20f;
            float targetMin = FontSizeMin ?? 10f;

            if (SquishTextToFit)
            {
                _buttonTextComp.textWrappingMode = TextWrappingModes.NoWrap;
                _buttonTextComp.overflowMode = TextOverflowModes.Ellipsis;
                _buttonTextComp.enableAutoSizing = true;
                _buttonTextComp.fontSizeMin = targetMin;
                _buttonTextComp.fontSizeMax = targetMax;
                _buttonTextComp.fontSize = targetMax;
            }
            else
            {
                _buttonTextComp.textWrappingMode = TextWrappingModes.Normal;
                _buttonTextComp.overflowMode = TextOverflowModes.Overflow;
                _buttonTextComp.enableAutoSizing = false;
                _buttonTextComp.fontSize = targetMax;
            }

            // An immediate rebuild gives the row its final sizes in this frame, before the next
            // layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(root.transform as RectTransform);
            return root;
        }

        /// <summary>
        /// No value is held, so there is nothing to commit or restore.
        /// </summary>
        public void Apply() { }
        public void Revert() { }

        /// <summary>
        /// Reapplies the label text and its measured width, using the same 40 to 650 clamp as
        /// Instantiate, plus the button text and text colour. Size, alignment and button colours
        /// are not reapplied. Before Instantiate, or after Destroy, the references are null and
        /// nothing happens.
        /// </summary>
        public void RefreshUI()
        {
            if (_labelText != null)
            {
                _labelText.text = Label ?? string.Empty;
                _labelText.ForceMeshUpdate();

                if (SpawnedObject != null)
                {
                    var textObj = SpawnedObject.transform.Find("Text");
                    if (textObj != null)
                    {
                        float measuredW = _labelText.preferredWidth;
                        float finalLabelW = Mathf.Clamp(measuredW + 8f, 40f, 650f);

                        var rt = textObj.GetComponent<RectTransform>();
                        // Only the width changes; the height set in Instantiate is kept.
                        if (rt != null) rt.sizeDelta = new Vector2(finalLabelW, rt.sizeDelta.y);

                        var le = textObj.GetComponent<LayoutElement>();
                        if (le != null)
                        {
                            le.preferredWidth = finalLabelW;
                            le.minWidth = finalLabelW;
                        }
                    }
                }
            }
            if (_buttonTextComp != null)
            {
                _buttonTextComp.text = ButtonText ?? "Click";
                Color textColor = TextColor ?? Color.white;
                _buttonTextComp.color = textColor;
                _buttonTextComp.faceColor = textColor;
            }

            if (SpawnedObject != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(SpawnedObject.transform as RectTransform);
            }
        }

        /// <summary>
        /// Object.Destroy removes the row at the end of the frame. The references are cleared now,
        /// so later RefreshUI or Destroy calls do nothing.
        /// </summary>
        public void Destroy()
        {
            if (SpawnedObject != null)
            {
                UnityEngine.Object.Destroy(SpawnedObject);
                SpawnedObject = null;
            }
            _labelText = null;
            _buttonTextComp = null;
            _button = null;
        }
    }
}
