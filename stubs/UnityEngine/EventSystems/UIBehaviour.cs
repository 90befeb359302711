// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity UI package): base of the uGUI components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        // Unity: isActiveAndEnabled.
        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
    }
}
