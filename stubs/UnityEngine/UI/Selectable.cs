// Stand-in for uGUI's Selectable (Unity UI package): interactable (with parent CanvasGroups), colours, navigation, selection.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        private bool m_Interactable = true;
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        private Transition m_Transition = Transition.ColorTint;
        private Graphic m_TargetGraphic;

        // False when this one is not interactable or an enabled CanvasGroup on it or a parent is not (Unity's IsInteractable).
        public bool interactable
        {
            get
            {
                if (!m_Interactable) return false;
                for (var t = transform; t != null; t = t.parent)
                    foreach (var g in t.GetComponents<CanvasGroup>())
                        if (g.enabled && !g.interactable) return false;
                return true;
            }
            set => m_Interactable = value;
        }

        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(gameObject);
        }

        // As Unity: the target graphic defaults to the object's own Graphic.
        protected virtual void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }
    }
}
