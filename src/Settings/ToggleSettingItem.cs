/*
 * Wraps a boolean as a settings row by cloning the toggle template, reading its private label and
 * Toggle fields through reflection, and then removing ToggleSetting, so this item owns the Toggle.
 * CurrentValue holds the committed state and PendingValue follows clicks. Apply commits pending
 * and fires OnApply; Revert restores pending and resets the Toggle without notification. Before
 * Instantiate, or after Destroy, only the two values change.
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
    /// Vanilla boolean toggle setting wrapper.
    /// </summary>
    public class ToggleSettingItem : ISettingItem
    {
        public string Id { get; }
        public string Label { get; set; }
        public GameObject SpawnedObject { get; private set; }

        public bool CurrentValue { get; private set; }
        
        public bool PendingValue { get; set; }
        /// <summary>
        /// A pending change exists only while a click has flipped the state and no Apply or Revert
        /// has run since.
        /// </summary>
        public bool HasPendingChanges => CurrentValue != PendingValue;

        public Action<bool> OnApply { get; set; }
        public Action<bool> OnChanged { get; set; }

        private Toggle _toggle;
        private TMP_Text _labelText;

        public ToggleSettingItem(string id, string label, bool defaultValue, Action<bool> onApply = null, Action<bool> onChanged = null)
        {
            Id = id;
            Label = label;
            CurrentValue = defaultValue;
            PendingValue = defaultValue;
            OnApply = onApply;
            OnChanged = onChanged;
        }

        public GameObject Instantiate(Transform parent, SettingsTemplates templates)
        {
            // A missing template yields null instead of throwing.
            if (templates.ToggleTemplate == null)
                return null;

            GameObject clone = UnityEngine.Object.Instantiate(templates.ToggleTemplate.gameObject, parent, false);
            clone.name = Id;
            SpawnedObject = clone;

            var ts = clone.GetComponent<ToggleSetting>();
            if (ts == null)
            {
                throw new InvalidOperationException($"[WELLEBEX] Toggle template '{templates.ToggleTemplate?.name}' is missing the ToggleSetting component.");
            }

            // Both fields are read by their private names. A missing field throws
            // MissingFieldException, and a null value throws InvalidOperationException.
            FieldInfo nameField = typeof(GameSetting).GetField("settingNameText", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("GameSetting", "settingNameText");
            _labelText = (TMP_Text)nameField.GetValue(ts) ?? throw new InvalidOperationException($"[WELLEBEX] Toggle template '{ts.name}' has null settingNameText.");

            FieldInfo toggleField = typeof(ToggleSetting).GetField("toggle", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("ToggleSetting", "toggle");
            _toggle = (Toggle)toggleField.GetValue(ts) ?? throw new InvalidOperationException($"[WELLEBEX] Toggle template '{ts.name}' has null toggle.");

            // The component is removed at once, after both references have been taken.
            UnityEngine.Object.DestroyImmediate(ts);

            if (_toggle != null)
            {
                _toggle.onValueChanged.RemoveAllListeners();
                // The state is set without notification and before this item's listener is
                // attached, so spawning never marks changes.
                _toggle.SetIsOnWithoutNotify(PendingValue);
                
                // A click updates only PendingValue; CurrentValue changes only in Apply.
                _toggle.onValueChanged.AddListener(val =>
                {
                    PendingValue = val;
                    OnChanged?.Invoke(val);
                    WELLEBEXSettings.MarkChangesMade();
                });
            }

            if (_labelText != null)
            {
                _labelText.text = Label;
                UIUtils.ApplyFontSafe(_labelText);
            }

            return clone;
        }

        /// <summary>
        /// OnApply fires only when the states differ, so an unchanged toggle stays silent.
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
        /// Unlike the slider and dropdown items, there is no label to refresh, so only the Toggle
        /// is reset.
        /// </summary>
        public void Revert()
        {
            PendingValue = CurrentValue;
            if (_toggle != null)
            {
                _toggle.SetIsOnWithoutNotify(CurrentValue);
            }
        }

        /// <summary>
        /// Pushes Label and the pending value to the spawned clone's TMP_Text and Toggle.
        /// </summary>
        public void RefreshUI()
        {
            if (_toggle != null)
            {
                _toggle.SetIsOnWithoutNotify(PendingValue);
            }

            if (_labelText != null)
            {
                _labelText.text = Label;
            }
        }

        /// <summary>
        /// The clone is destroyed at the end of the frame, while both values are kept for a later
        /// Instantiate.
        /// </summary>
        public void Destroy()
        {
            if (SpawnedObject != null)
            {
                UnityEngine.Object.Destroy(SpawnedObject);
                SpawnedObject = null;
            }
            _toggle = null;
            _labelText = null;
        }
    }
}
