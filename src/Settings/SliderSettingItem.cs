/*
 * Wraps a float range as a settings row by cloning the slider template and reading its private
 * label, value text and Slider fields through reflection. It then removes the SliderSetting
 * component, so this item owns the widget. CurrentValue holds the committed number and
 * PendingValue follows the slider. Apply copies pending to current and fires OnApply; Revert
 * copies the other way and resets the slider and value text. Each visible number passes through
 * ValueFormatter.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using WELLEBEX.Core;

namespace WELLEBEX.Settings
{
    /// <summary>
    /// Vanilla slider setting wrapper.
    /// </summary>
    public class SliderSettingItem : ISettingItem
    {
        public string Id { get; }
        public string Label { get; set; }
        public GameObject SpawnedObject { get; private set; }

        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public bool WholeNumbers { get; set; }
        /// <summary>
        /// Turns a raw slider value into the text shown beside the slider.
        /// </summary>
        public Func<float, string> ValueFormatter { get; set; }

        public float CurrentValue { get; private set; }
        
        public float PendingValue { get; set; }
        /// <summary>
        /// Values are compared within a tolerance of 0.0001 to absorb float drift. For example, 0.5
        /// against 0.50005 differs by 0.00005, so no change is reported.
        /// </summary>
        public bool HasPendingChanges => Math.Abs(CurrentValue - PendingValue) > 0.0001f;

        public Action<float> OnApply { get; set; }
        public Action<float> OnChanged { get; set; }

        private Slider _slider;
        private TMP_Text _labelText;
        private TMP_Text _valueText;

        public SliderSettingItem(
            string id,
            string label,
            float minValue,
            float maxValue,
            float defaultValue,
            bool wholeNumbers = false,
            Func<float, string> valueFormatter = null,
            Action<float> onApply = null,
            Action<float> onChanged = null)
        {
            Id = id;
            Label = label;
            MinValue = minValue;
            MaxValue = maxValue;
            WholeNumbers = wholeNumbers;
            CurrentValue = defaultValue;
            PendingValue = defaultValue;
            // The default formatter captures the constructor's wholeNumbers argument, not the
            // property, so a later change to WholeNumbers leaves the format as it was. It turns
            // 3.456 into "3" with whole numbers, or "3.46" otherwise. The constructor does not
            // clamp defaultValue to the range.
            ValueFormatter = valueFormatter ?? (v => wholeNumbers ? v.ToString("0") : v.ToString("0.00"));
            OnApply = onApply;
            OnChanged = onChanged;
        }

        public GameObject Instantiate(Transform parent, SettingsTemplates templates)
        {
            // A missing template yields null instead of throwing, so callers must handle a null
            // row.
            if (templates.SliderTemplate == null)
                return null;

            GameObject clone = UnityEngine.Object.Instantiate(templates.SliderTemplate.gameObject, parent, false);
            clone.name = Id;
            SpawnedObject = clone;

            var ss = clone.GetComponent<SliderSetting>();
            if (ss == null)
            {
                throw new InvalidOperationException($"[WELLEBEX] Slider template '{templates.SliderTemplate?.name}' is missing the SliderSetting component.");
            }

            FieldInfo nameField = typeof(GameSetting).GetField("settingNameText", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("GameSetting", "settingNameText");
            _labelText = (TMP_Text)nameField.GetValue(ss) ?? throw new InvalidOperationException($"[WELLEBEX] Slider template '{ss.name}' has null settingNameText.");

            // Each private field is looked up by name. A missing field throws
            // MissingFieldException, and a null value throws InvalidOperationException.
            FieldInfo valField = typeof(SliderSetting).GetField("valueText", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("SliderSetting", "valueText");
            _valueText = (TMP_Text)valField.GetValue(ss) ?? throw new InvalidOperationException($"[WELLEBEX] Slider template '{ss.name}' has null valueText.");

            FieldInfo slField = typeof(SliderSetting).GetField("slider", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("SliderSetting", "slider");
            _slider = (Slider)slField.GetValue(ss) ?? throw new InvalidOperationException($"[WELLEBEX] Slider template '{ss.name}' has null slider.");

            // The component is removed immediately, after the three references have been read from
            // it.
            UnityEngine.Object.DestroyImmediate(ss);

            if (_slider != null)
            {
                // The range is set before the value; otherwise the Slider would clamp PendingValue
                // against the template's own range.
                _slider.minValue = MinValue;
                _slider.maxValue = MaxValue;
                _slider.wholeNumbers = WholeNumbers;
                _slider.onValueChanged.RemoveAllListeners();
                _slider.SetValueWithoutNotify(PendingValue);
                
                // A user drag updates only the pending value and the text; the committed value
                // waits for Apply.
                _slider.onValueChanged.AddListener(val =>
                {
                    PendingValue = val;
                    UpdateValueLabel(val);
                    OnChanged?.Invoke(val);
                    WELLEBEXSettings.MarkChangesMade();
                });
            }

            if (_labelText != null)
            {
                _labelText.text = Label;
                UIUtils.ApplyFontSafe(_labelText);
            }
            
            // The value text is filled once here, because the value was set above without
            // triggering the listener.
            UpdateValueLabel(PendingValue);

            return clone;
        }

        /// <summary>
        /// If ValueFormatter has been set to null, the text falls back to two decimals.
        /// </summary>
        private void UpdateValueLabel(float value)
        {
            if (_valueText != null)
            {
                _valueText.text = ValueFormatter != null ? ValueFormatter(value) : value.ToString("0.00");
                UIUtils.ApplyFontSafe(_valueText);
            }
        }

        /// <summary>
        /// This fires OnApply only when the values differ beyond the tolerance.
        /// </summary>
        public void Apply()
        {
            if (HasPendingChanges)
            {
                CurrentValue = PendingValue;
                OnApply?.Invoke(CurrentValue);
            }
        }

        /// <summary>
        /// The slider is reset without notification, so reverting neither fires OnChanged nor marks
        /// changes.
        /// </summary>
        public void Revert()
        {
            PendingValue = CurrentValue;
            if (_slider != null)
            {
                _slider.SetValueWithoutNotify(CurrentValue);
            }
            UpdateValueLabel(CurrentValue);
        }

        /// <summary>
        /// Pushes Label and the pending value to the spawned clone's TMP_Text labels and Slider.
        /// </summary>
        public void RefreshUI()
        {
            if (_slider != null)
            {
                _slider.SetValueWithoutNotify(PendingValue);
            }
            UpdateValueLabel(PendingValue);

            if (_labelText != null)
            {
                _labelText.text = Label;
            }
        }

        /// <summary>
        /// The clone is destroyed at the end of the frame, and all three references are dropped, so
        /// later Revert or RefreshUI calls touch only the values.
        /// </summary>
        public void Destroy()
        {
            if (SpawnedObject != null)
            {
                UnityEngine.Object.Destroy(SpawnedObject);
                SpawnedObject = null;
            }
            _slider = null;
            _labelText = null;
            _valueText = null;
        }
    }
}
