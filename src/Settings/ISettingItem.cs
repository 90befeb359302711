/*
 * Contract for one settings entry: it builds its UI object from templates under a parent, can
 * apply or revert changes, refresh its UI and destroy itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WELLEBEX.Settings
{
    public interface ISettingItem
    {
        string Id { get; }
        string Label { get; set; }
        GameObject SpawnedObject { get; }
        bool HasPendingChanges { get; }

        GameObject Instantiate(Transform parent, SettingsTemplates templates);
        void Apply();
        void Revert();
        void RefreshUI();
        void Destroy();
    }
}
