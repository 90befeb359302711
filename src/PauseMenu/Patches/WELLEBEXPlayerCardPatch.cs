using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.Core;
using WELLEBEX.Panels;

namespace WELLEBEX.PauseMenu.Patches
{
    [HarmonyPatch(typeof(InGameUI), "Start")]
    internal static class InGameUIStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            WELLEBEXPauseMenu.TryInstall();
        }
    }

    [HarmonyPatch(typeof(InGameUI), "SetPauseStatus")]
    internal static class InGameUISetPauseStatusPatch
    {
        [HarmonyPostfix]
        private static void Postfix(bool state)
        {
            // state is the new pause state passed to SetPauseStatus, and it is forwarded after the
            // game applies it.
            WELLEBEXPauseMenu.OnPauseStatusChanged(state);
        }
    }

    [HarmonyPatch(typeof(InGameUI), nameof(InGameUI.CalculateEscape))]
    internal static class InGameUICalculateEscapePatch
    {
        /// <summary>
        /// Returning false skips the game's own Escape handling. The checks run from the most
        /// specific layer to the least, so one key press closes only one thing.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix()
        {
            // 1. First priority: Custom native panels (HUD / Side), unless a popup sits over the
            // panel: the panel leaves Escape to the popup then.
            bool popupShown = InitUI.PopupManager != null && InitUI.PopupManager.GetPopupCount > 0;
            if ((Panels.WELLEBEXPanelController.CurrentOpenPanel != null && !popupShown)
                || Panels.WELLEBEXPanelController.LastEscConsumedFrame == UnityEngine.Time.frameCount)
            {
                if (Panels.WELLEBEXPanelController.CurrentOpenPanel != null)
                {
                    Panels.WELLEBEXPanelController.LastEscConsumedFrame = UnityEngine.Time.frameCount;
                    Panels.WELLEBEXPanelController.ClosePanel(Panels.WELLEBEXPanelController.CurrentOpenPanel);
                }
                return false;
            }

            // 2. Second priority: WELLEBEX Popups
            if (InitUI.PopupManager != null && InitUI.PopupManager.GetPopupCount > 0)
            {
                var popup = InitUI.PopupManager.GetPopup(0);
                if (popup != null)
                {
                    var behavior = popup.GetComponent<WELLEBEX.Popups.WELLEBEXPopupBehavior>();
                    if (behavior != null)
                    {
                        if (behavior.Options.DismissOnEscape)
                        {
                            Popups.WELLEBEXPopup.LastEscConsumedFrame = UnityEngine.Time.frameCount;
                            // When no Escape choice is set, Escape acts as the secondary button.
                            var escapeChoice = behavior.Options.EscapeChoice ?? WELLEBEX.Popups.PopupChoice.Secondary;
                            if (escapeChoice == WELLEBEX.Popups.PopupChoice.Primary)
                            {
                                popup.ClickYes_Btn();
                            }
                            else
                            {
                                popup.ClickNo_Btn();
                            }
                        }
                        else
                        {
                            // Mark frame as consumed so we don't fall through
                            Popups.WELLEBEXPopup.LastEscConsumedFrame = UnityEngine.Time.frameCount;
                        }
                        return false;
                    }
                }
                // A popup without WELLEBEX behaviour is left to the game, but the frame is still marked
                // so that later checks in this frame do not act on the same press.
                Popups.WELLEBEXPopup.LastEscConsumedFrame = UnityEngine.Time.frameCount;
                return true;
            }

            // 3. Third priority: WELLEBEX Settings overlay
            if (Popups.WELLEBEXPopup.LastEscConsumedFrame == UnityEngine.Time.frameCount)
            {
                return false;
            }

            // While the settings overlay is open, the game's handler is left to close it.
            if (InitUI.Instance != null && InitUI.Instance.IsSettingsOpen)
            {
                return true;
            }

            // 4. Fourth priority: WELLEBEX Screens
            if (Screens.WELLEBEXScreenController.CurrentOpenScreen != null
                || Screens.WELLEBEXScreenController.LastEscConsumedFrame == UnityEngine.Time.frameCount)
            {
                if (Screens.WELLEBEXScreenController.CurrentOpenScreen != null)
                {
                    Screens.WELLEBEXScreenController.Instance?.HandleEscape();
                }
                return false;
            }

            // 5. Fifth priority: WELLEBEX Pause Menu tab
            if (PauseMenuTabController.Instance != null && PauseMenuTabController.Instance.IsPauseMenuOpen && PauseMenuTabController.Instance.CurrentMode == PauseMenuMode.Tabbed)
            {
                // In tabbed mode Escape goes back within the tabs instead of closing the pause
                // menu.
                PauseMenuTabController.Instance.HandleEscape();
                InitUI.Instance?.PlayClickSFX();
                return false;
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(InGameUI), nameof(InGameUI.CalculateEnter))]
    internal static class InGameUICalculateEnterPatch
    {
        [HarmonyPrefix]
        private static bool Prefix()
        {
            // Do not block Enter on popups (allows form submit via Enter key)
            if (InitUI.PopupManager != null && InitUI.PopupManager.GetPopupCount > 0)
            {
                return true;
            }

            // Block Enter key from close the pause menu if our hud panel is active
            if (Screens.WELLEBEXScreenController.CurrentOpenScreen != null
                || Panels.WELLEBEXPanelController.CurrentOpenPanel != null)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Automatically attaches WELLEBEXPlayerCardExtension on player cards after the game
    /// initializes them.
    /// </summary>
    [HarmonyPatch(typeof(EscapePlayerUI), nameof(EscapePlayerUI.Initialize))]
    internal static class EscapePlayerUIInitializePatch
    {
        [HarmonyPostfix]
        private static void Postfix(EscapePlayerUI __instance, PlayerController player, bool __result)
        {
            // __result is the game's Initialize return value. Only cards that initialised
            // successfully with a player are extended. Attach reuses an existing component, so
            // re-initialising a card does not add a second one.
            if (__result && __instance != null && player != null)
            {
                WELLEBEXPlayerCardExtension.Attach(__instance, player);
            }
        }
    }
}
