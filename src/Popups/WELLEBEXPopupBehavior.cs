using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.Core;

namespace WELLEBEX.Popups
{
    /// <summary>
    /// Behaviour attached to popup panels that holds the popup's options.
    /// </summary>
    public class WELLEBEXPopupBehavior : MonoBehaviour
    {
        /// <summary>
        /// Popup configuration used to build this behaviour.
        /// </summary>
        public PopupOptions Options { get; set; }
    }
}
