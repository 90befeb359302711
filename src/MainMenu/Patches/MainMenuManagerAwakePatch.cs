/*
 * Harmony postfix on MainMenuManager.Awake that tries to install the tabbed main menu controller
 * whenever the menu awakes.
 */
using HarmonyLib;
using UnityEngine;
using TMPro;

namespace WELLEBEX.MainMenu.Patches
{
    [HarmonyPatch(typeof(MainMenuManager), "Awake")]
    internal static class MainMenuManagerAwakePatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            WELLEBEXMainMenu.TryInstall();
        }
    }
}
