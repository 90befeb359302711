/*
 * Adds a blank gap of a set height to the settings list, using a bare GameObject instead of a
 * template. It has no value, so Apply, Revert and RefreshUI do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.Core;

namespace WELLEBEX.Settings
{
    /// <summary>
    /// Empty vertical-spacing setting item.
    /// </summary>
    public class SpaceSettingItem : ISettingItem
    {
        public string Id { get; }
        public GameObject SpawnedObject { get; private set; }
        public bool HasPendingChanges => false;

        // Spacers aren't named.
        public string Label { get; set; } = "";

        public float Height { get; set; }

        public SpaceSettingItem(string id = null, float height = 15f)
        {
            // Without an id, the name takes the first 8 of the 32 hex digits of a new GUID, so
            // unnamed spacers get distinct names.
            Id = string.IsNullOrEmpty(id)
                ? "WELLEBEX_Space_" + Guid.NewGuid().ToString("N").Substring(0, 8)
                : id;
            Height = height;
        }

        public GameObject Instantiate(Transform parent, SettingsTemplates templates)
        {
            // An empty GameObject with only a RectTransform and a
            // LayoutElement carrying preferredHeight.
            GameObject go = new GameObject(Id, typeof(RectTransform), typeof(LayoutElement));
            go.transform.SetParent(parent, false);
            SpawnedObject = go;

            var rt = go.GetComponent<RectTransform>();
            // The height is written both to the rect and as the LayoutElement's minimum and
            // preferred height, so a layout group cannot shrink the gap below Height.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, Height);

            var le = go.GetComponent<LayoutElement>();
            le.preferredHeight = Height;
            le.minHeight = Height;

            return go;
        }

        public void Apply() { }
        public void Revert() { }
        public void RefreshUI() { }

        /// <summary>
        /// Destroy is deferred to the end of the frame, and the reference is cleared so a second
        /// call does nothing.
        /// </summary>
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
