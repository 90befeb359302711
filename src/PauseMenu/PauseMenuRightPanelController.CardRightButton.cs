/*
 * Builds one action button on a player card by cloning the card's native kick button, pinning it
 * to the card's right edge, and swapping its Button for a new one that keeps the old colors,
 * transition and target graphic. A click runs the action's callback inside a try/catch, so an
 * exception goes to the crash handler and the log instead of escaping the UI event. The spawned
 * object is stored on the action and is active at once only when the action is always visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using WELLEBEX.Core;
using WELLEBEX.Screens;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// Replaces the vanilla in-game players list (top-right) with a fully
    /// configurable custom panel per active drawer.
    /// </summary>
    internal static partial class PauseMenuRightPanelController
    {
        /// <summary>
        /// Both anchors sit at x = 1, so xCenter is an offset from the card's right edge; for
        /// example, xCenter = -20 with btnSize = 32 puts a 32 by 32 button centred 20 units left of
        /// that edge.
        /// </summary>
        private static GameObject CreateCardRightButton(Transform cardTransform, GameObject kickTemplate, PauseMenuRightCardAction action, float btnSize, float xCenter)
        {
            // No template means nothing is created and null is returned, so callers must handle a
            // null button.
            if (kickTemplate == null)
            {
                Plugin.Log.LogError("[PauseMenuRightPanel] Cannot spawn card action button '" + action.Id + "': native KickButton template not found.");
                return null;
            }

            GameObject actionObj = UnityEngine.Object.Instantiate(kickTemplate, cardTransform);
            actionObj.name = "WELLEBEX_CardBtn_" + action.Id;
            actionObj.SetActive(false);

            RectTransform btnRect = actionObj.GetComponent<RectTransform>();
            if (btnRect != null)
            {
                btnRect.anchorMin = new Vector2(1f, 0.5f);
                btnRect.anchorMax = new Vector2(1f, 0.5f);
                btnRect.pivot = new Vector2(0.5f, 0.5f);
                btnRect.sizeDelta = new Vector2(btnSize, btnSize);
                btnRect.anchoredPosition = new Vector2(xCenter, 0f);
            }

            // Save native button interactivity/colors
            Button nativeBtn = actionObj.GetComponent<Button>();
            // These are the fallbacks for a template without a Button: Unity's default color
            // block, color-tint transition, and the object's own Graphic as the target.
            ColorBlock nativeColors = ColorBlock.defaultColorBlock;
            Selectable.Transition nativeTransition = Selectable.Transition.ColorTint;
            Graphic nativeTarget = actionObj.GetComponent<Graphic>();
            if (nativeBtn != null)
            {
                nativeColors = nativeBtn.colors;
                nativeTransition = nativeBtn.transition;
                // The old button's target graphic is kept, and the object's own Graphic is used
                // only when that target is null.
                nativeTarget = nativeBtn.targetGraphic ?? nativeTarget;
                // DestroyImmediate so AddComponent<Button> below does not see an existing Button.
                // The original colors, transition and target were saved above, and the new button
                // has no old listeners.
                UnityEngine.Object.DestroyImmediate(nativeBtn);
            }

            // Re-create clean button
            Button btn = actionObj.AddComponent<Button>();
            // With navigation off, keyboard or controller navigation never moves onto this button.
            btn.navigation = new Navigation { mode = Navigation.Mode.None };
            btn.colors = nativeColors;
            btn.transition = nativeTransition;
            btn.targetGraphic = nativeTarget;

            ApplyRightButtonVisuals(action, actionObj);

            btn.onClick.AddListener(() => {
                try
                {
                    action.OnClick?.Invoke();
                }
                catch (Exception ex)
                {
                    // The crash handler gets the assembly that declares the callback's method, or
                    // null when the callback or its declaring type is missing.
                    WELLEBEXCrashHandler.HandleException(ex, "PauseMenuRightCardAction '" + action.Id + "'", action.OnClick?.Method?.DeclaringType?.Assembly);
                    Plugin.Log.LogError(string.Format("[PauseMenuRightPanel] Error in card right button '{0}': {1}", action.Id, ex));
                }
            });

            // An action that is not always visible leaves its button inactive here, and the object
            // stored on the action is the only handle to it.
            actionObj.SetActive(action.AlwaysVisible);
            action.SpawnedButtonObject = actionObj;

            return actionObj;
        }
    }
}
