// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI package): the current event system and its selection.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // Enabled event systems, first one is current (as Unity).
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        private GameObject selected;

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

        private void OnEnable()
        {
            if (!systems.Contains(this)) systems.Add(this);
        }

        private void OnDisable() => systems.Remove(this);

        // Used by EngineHost.Reset: no selection is kept and no event system is current any more.
        internal static void ResetForHost()
        {
            foreach (var s in systems) s.selected = null;
            systems.Clear();
        }
    }
}
