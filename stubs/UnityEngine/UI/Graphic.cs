// Stand-in for uGUI's Graphic and MaskableGraphic (Unity UI package): colour and raycast flag stored, no rendering.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = new Color(1f, 1f, 1f, 1f);
        private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        // A UI object's transform is a RectTransform (Unity's [RequireComponent(typeof(RectTransform))]).
        public RectTransform rectTransform =>
            transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        // As Unity: the object's CanvasRenderer, added when missing.
        public CanvasRenderer canvasRenderer =>
            GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
