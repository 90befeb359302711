/*
 * Turns a fixed list of string choices into one settings row by cloning the dropdown template and
 * reading the template's private label and TMP_Dropdown fields through reflection. It then removes
 * the DropdownSetting component, so this item drives the widget from then on. Two indices carry
 * the state: CurrentIndex is the committed choice, and PendingIndex follows the user's picks until
 * Apply commits it or Revert discards it. Before Instantiate runs, or after Destroy, RefreshUI and
 * Revert change only the index fields, because the widget references are null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using WELLEBEX.Core;

namespace WELLEBEX.Settings
{
    public class DropdownSettingItem : ISettingItem
    {
        public string Id { get; }
        public string Label { get; set; }
        public GameObject SpawnedObject { get; private set; }
        public List<string> Options { get; } = new List<string>();

        /// <summary>
        /// Only the constructor and Apply change the committed index.
        /// </summary>
        public int CurrentIndex { get; private set; }
        
        /// <summary>
        /// The setter does no clamping; an index outside the option range shows "NONE" in the
        /// caption instead of throwing.
        /// </summary>
        public int PendingIndex { get; set; }
        public bool HasPendingChanges => CurrentIndex != PendingIndex;

        /// <summary>
        /// OnApply fires only from Apply, and only when the two indices differ. OnChanged fires on
        /// each user pick, never on the WithoutNotify updates made by this class.
        /// </summary>
        public Action<int> OnApply { get; set; }
        public Action<int> OnChanged { get; set; }

        private TMP_Dropdown _dropdown;
        private TMP_Text _labelText;

        public DropdownSettingItem(string id, string label, IList<string> options, int defaultIndex = 0, Action<int> onApply = null, Action<int> onChanged = null)
        {
            Id = id;
            Label = label;
            
            if (options != null)
            {
                Options.AddRange(options);
            }
            
            // The default is clamped into the option range. With 3 options and defaultIndex 5,
            // Clamp(5, 0, 2) gives 2. With no options, Math.Max(0, -1) keeps the upper bound at 0,
            // so the index is 0 and the caption reads "NONE".
            CurrentIndex = Mathf.Clamp(defaultIndex, 0, Math.Max(0, Options.Count - 1));
            PendingIndex = CurrentIndex;
            OnApply = onApply;
            OnChanged = onChanged;
        }

        public GameObject Instantiate(Transform parent, SettingsTemplates templates)
        {
            // A missing template throws here, whereas the slider and toggle items return null in
            // the same case.
            if (templates.DropdownTemplate == null)
            {
                throw new InvalidOperationException("[WELLEBEX] Dropdown template could not be found in Settings panel.");
            }

            GameObject clone = UnityEngine.Object.Instantiate(templates.DropdownTemplate.gameObject, parent, false);
            clone.name = Id;
            SpawnedObject = clone;

            var ds = clone.GetComponent<DropdownSetting>();
            if (ds == null)
            {
                throw new InvalidOperationException($"[WELLEBEX] Dropdown template '{templates.DropdownTemplate?.name}' is missing the DropdownSetting component.");
            }

            // Both fields are found by their private names. A renamed field throws
            // MissingFieldException, and a field left unset on the template throws
            // InvalidOperationException.
            FieldInfo nameField = typeof(GameSetting).GetField("settingNameText", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("GameSetting", "settingNameText");
            _labelText = (TMP_Text)nameField.GetValue(ds) ?? throw new InvalidOperationException($"[WELLEBEX] Dropdown template '{ds.name}' has null settingNameText.");

            FieldInfo ddField = typeof(DropdownSetting).GetField("dropdown", BindingFlags.NonPublic | BindingFlags.Instance) ?? throw new MissingFieldException("DropdownSetting", "dropdown");
            _dropdown = (TMP_Dropdown)ddField.GetValue(ds) ?? throw new InvalidOperationException($"[WELLEBEX] Dropdown template '{ds.name}' has null dropdown.");

            // The component is removed at once, after both widget references have been taken from
            // it.
            UnityEngine.Object.DestroyImmediate(ds);

            _dropdown.ClearOptions();
            _dropdown.AddOptions(Options);
            _dropdown.onValueChanged.RemoveAllListeners();
            // The value is set without notification and before the listener below is attached, so
            // building the row never fires OnChanged or marks changes.
            _dropdown.SetValueWithoutNotify(PendingIndex);
            UpdateCaption();
            
            // A user pick updates only PendingIndex; CurrentIndex waits for Apply.
            _dropdown.onValueChanged.AddListener(idx =>
            {
                PendingIndex = idx;
                UpdateCaption();
                OnChanged?.Invoke(idx);
                WELLEBEXSettings.MarkChangesMade();
            });

            if (_labelText != null)
            {
                _labelText.text = Label;
                UIUtils.ApplyFontSafe(_labelText);
            }
            
            if (_dropdown.captionText != null)
                UIUtils.ApplyFontSafe(_dropdown.captionText);
            if (_dropdown.itemText != null)
                UIUtils.ApplyFontSafe(_dropdown.itemText);

            return clone;
        }

        /// <summary>
        /// The caption is written directly from the option text at PendingIndex. For example, with
        /// 3 options and PendingIndex 3, the bounds check fails and the caption shows "NONE".
        /// </summary>
        private void UpdateCaption()
        {
            if (_dropdown != null && _dropdown.captionText != null)
            {
                if (_dropdown.options.Count > 0 && PendingIndex >= 0 && PendingIndex < _dropdown.options.Count)
                {
                    _dropdown.captionText.text = _dropdown.options[PendingIndex].text;
                }
                else
                {
                    _dropdown.captionText.text = "NONE";
                }
            }
        }
        
        /// <summary>
        /// When nothing changed, this does nothing, and it never touches the widget.
        /// </summary>
        public void Apply()
        {
            if (HasPendingChanges)
            {
                CurrentIndex = PendingIndex;
                OnApply?.Invoke(CurrentIndex);
            }
        }
        
        /// <summary>
        /// SetValueWithoutNotify keeps the revert from firing OnChanged or marking changes.
        /// </summary>
        public void Revert()
        {
            PendingIndex = CurrentIndex;
            if (_dropdown != null)
            {
                _dropdown.SetValueWithoutNotify(CurrentIndex);
            }
            UpdateCaption();
        }

        /// <summary>
        /// Pushes Label and the pending index to the spawned clone's TMP_Dropdown.
        /// </summary>
        public void RefreshUI()
        {
            if (_dropdown != null)
            {
                _dropdown.SetValueWithoutNotify(PendingIndex);
            }
            UpdateCaption();

            if (_labelText != null)
            {
                _labelText.text = Label;
            }
        }

        /// <summary>
        /// Object.Destroy removes the clone at the end of the frame. The indices survive, so a
        /// later Instantiate shows the pending choice again.
        /// </summary>
        public void Destroy()
        {
            if (SpawnedObject != null)
            {
                UnityEngine.Object.Destroy(SpawnedObject);
                SpawnedObject = null;
            }
            _dropdown = null;
            _labelText = null;
        }
    }
}
