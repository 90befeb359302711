/*
 * A settings item that draws only a divider line by cloning the line template. It holds no value,
 * so Apply, Revert and RefreshUI do nothing.
 */
using System;
using UnityEngine;

namespace WELLEBEX.Settings
{
    public class DividerSettingItem : ISettingItem
    {
        public string Id { get; }
        public string Label { get; set; }
        public GameObject SpawnedObject { get; private set; }
        public bool HasPendingChanges => false;

        public DividerSettingItem(string id = null)
        {
            // Without an id, one is generated from the first 8 hex digits of a new GUID's 32-digit
            // "N" form.
            Id = string.IsNullOrEmpty(id) ? "WELLEBEX_Divider_" + Guid.NewGuid().ToString("N").Substring(0, 8) : id;
            Label = "";
        }

        public GameObject Instantiate(Transform parent, SettingsTemplates templates)
        {
            // Returns null instead of throwing when there is no line template, and SpawnedObject
            // keeps its previous value.
            if (templates.LineTemplate == null) return null;
            GameObject goLine = UnityEngine.Object.Instantiate(templates.LineTemplate.gameObject, parent, false);
            goLine.name = Id;
            SpawnedObject = goLine;
            return goLine;
        }

        public void Apply() { }
        public void Revert() { }
        public void RefreshUI() { }

        public void Destroy()
        {
            if (SpawnedObject != null)
            {
                UnityEngine.Object.Destroy(SpawnedObject);
                SpawnedObject = null;
            }
        }
    }
}
