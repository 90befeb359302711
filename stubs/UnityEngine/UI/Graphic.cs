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

        // The engine gives a Graphic's object a RectTransform and a CanvasRenderer (Unity's [RequireComponent]).
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
