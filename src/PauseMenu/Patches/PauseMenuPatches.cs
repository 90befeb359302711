using HarmonyLib;
using UnityEngine;
using WELLEBEX.PauseMenu;
using WELLEBEX.Panels;
using WELLEBEX.Screens;
using WELLEBEX.Settings;

namespace WELLEBEX.PauseMenu.Patches
{
    // ── Tab UI interactions ──────────────────────────────────────────────────

    [HarmonyPatch(typeof(EscapePlayerUI), nameof(EscapePlayerUI.OnPointerEnter))]
    internal static class EscapePlayerUIOnPointerEnterPatch
    {
        [HarmonyPostfix]
        private static void Postfix(EscapePlayerUI __instance)
        {
            // Unity's overloaded null check also catches a card whose GameObject was already
            // destroyed, so GetComponent is never called on it.
            if (__instance == null) return;
            // Only cards that carry the extension component react; vanilla cards without it keep
            // their normal hover behaviour.
            var ext = __instance.GetComponent<WELLEBEXPlayerCardExtension>();
            if (ext != null)
            {
                ext.OnHoverChanged(true);
            }
        }
    }

    [HarmonyPatch(typeof(EscapePlayerUI), nameof(EscapePlayerUI.OnPointerExit))]
    internal static class EscapePlayerUIOnPointerExitPatch
    {
        [HarmonyPostfix]
        private static void Postfix(EscapePlayerUI __instance)
        {
            // Same guard as on enter, so hover enter and exit stay paired for every card that has
            // the extension.
            if (__instance == null) return;
            var ext = __instance.GetComponent<WELLEBEXPlayerCardExtension>();
            if (ext != null)
            {
                ext.OnHoverChanged(false);
            }
        }
    }

    // ── Supplemental input / cursor lock ────────────────────────────────────
    //
    // The Harmony Postfix fires immediately after vanilla
    // InGameUI.RecalculateCursorLock() runs, so our cursor state is applied last.

    [HarmonyPatch(typeof(InGameUI), nameof(InGameUI.RecalculateCursorLock))]
    internal static class InGameUIRecalculateCursorLockPatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            // If a WELLEBEX screen is open, its cursor and input lock override the vanilla state.
            if (WELLEBEXScreenController.CurrentOpenScreen != null)
            {
                // Runs after vanilla RecalculateCursorLock, so every recalculation while a screen
                // is open ends in that screen's lock state rather than the game's.
                WELLEBEXScreenController.ApplyCursorAndInputLock();
            }
        }
    }
}
