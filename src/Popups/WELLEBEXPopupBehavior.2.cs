using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WELLEBEX.Core;

namespace WELLEBEX.Popups
{
    /// <summary>
    /// Component that carries the options of a popup on its game object; it holds only the options.
    /// </summary>
    public class WELLEBEXPopupBehavior : MonoBehaviour
    {
        public PopupOptions Options { get; set; }
    }
}
