using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// Detects mouse hover over the panel's area.
    /// Moving the cursor onto the panel shows buttons and keeps them visible.
    /// Moving off hides them.
    /// </summary>
    internal class RightPanelCardHoverTracker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private List<GameObject> _hoverButtons;

        public void Initialize(List<GameObject> hoverButtons)
        {
            // The list is kept by reference, so changes the caller makes later take effect.
            _hoverButtons = hoverButtons;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetButtonsActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetButtonsActive(false);
        }

        /// <summary>
        /// Hides the buttons when the panel is disabled, since no pointer-exit arrives then and
        /// they would otherwise stay visible on the next enable.
        /// </summary>
        private void OnDisable()
        {
            SetButtonsActive(false);
        }

        private void SetButtonsActive(bool active)
        {
            // Before Initialize runs, hover events do nothing.
            if (_hoverButtons == null) return;
            for (int b = 0; b < _hoverButtons.Count; b++)
            {
                // Unity's overloaded null check also skips destroyed buttons, so a missing button
                // never throws.
                if (_hoverButtons[b] != null)
                {
                    _hoverButtons[b].SetActive(active);
                }
            }
        }
    }
}
