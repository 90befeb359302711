// Stand-in for the event system's pointer delivery (Unity's ExecuteEvents.ExecuteHierarchy as the input module uses it); used by EngineHost.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    internal static class PointerDispatch
    {
        // Pointer down, up and click on target. False (nothing delivered) when the target cannot be hit:
        // not active in hierarchy, under a CanvasGroup that blocks no raycasts, or its Selectable is not interactable.
        public static bool Click(GameObject target)
        {
            if (!CanHit(target)) return false;
            var selectable = NearestSelectable(target);
            if (selectable != null && !selectable.interactable) return false;

            var data = NewData();
            Deliver<IPointerDownHandler>(target, h => h.OnPointerDown(data));

            // Selection as the input module does on press: deselect when another object is pressed,
            // then the pressed Selectable selects itself (when interactable and navigable).
            var es = EventSystem.current;
            if (es != null)
            {
                if (selectable == null || es.currentSelectedGameObject != selectable.gameObject)
                    es.SetSelectedGameObject(null);
                if (selectable != null && selectable.interactable && selectable.navigation.mode != Navigation.Mode.None)
                    es.SetSelectedGameObject(selectable.gameObject);
            }

            Deliver<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Deliver<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return true;
        }

        public static void Enter(GameObject target)
        {
            if (!CanHit(target)) return;
            var data = NewData();
            Deliver<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
        }

        // The pointer leaves: delivered even when the object no longer blocks raycasts (only live, enabled handlers get it).
        public static void Exit(GameObject target)
        {
            if (target == null) return;
            var data = NewData();
            Deliver<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        }

        private static PointerEventData NewData() =>
            new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };

        private static bool CanHit(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            for (var t = target.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.blocksRaycasts) return false;
            return true;
        }

        private static Selectable NearestSelectable(GameObject target)
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                var s = t.GetComponent<Selectable>();
                if (s != null && s.enabled) return s;
            }
            return null;
        }

        // Every enabled T component of the nearest object (target or an ancestor) that has one; an exception is logged
        // and delivery goes on, as ExecuteEvents does.
        private static void Deliver<T>(GameObject target, Action<T> send) where T : class, IEventSystemHandler
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = new List<T>();
                foreach (var c in t.GetComponents<Component>())
                    if (c is T h && (!(c is Behaviour b) || (b.enabled && b.gameObject.activeInHierarchy)))
                        handlers.Add(h);
                if (handlers.Count == 0) continue;
                foreach (var h in handlers)
                {
                    try { send(h); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
                return;
            }
        }
    }
}
