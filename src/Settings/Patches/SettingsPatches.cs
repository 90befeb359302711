using HarmonyLib;

namespace WELLEBEX.Settings.Patches;

/// <summary>
/// Harmony patch to listen when settings are applied (ApplyChanges_Btn).
/// </summary>
[HarmonyPatch(typeof(InitUI), "ApplyChanges_Btn")]
internal static class ApplySettingsPatch
{
    /// <summary>
    /// The postfix runs after the game has applied its own settings, so WELLEBEX items are applied in
    /// the same Apply click.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix()
    {
        WELLEBEXSettings.ApplyPending();
    }
}

/// <summary>
/// Harmony patch to listen when settings are reverted (RevertAllChanges).
/// </summary>
[HarmonyPatch(typeof(InitUI), "RevertAllChanges")]
internal static class RevertSettingsPatch
{
    /// <summary>
    /// Reverting WELLEBEX items after the game's revert also disables the Apply button again.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix()
    {
        WELLEBEXSettings.RevertPending();
    }
}

/// <summary>
/// Harmony patch to listen when user opens settings menu.
/// </summary>
[HarmonyPatch(typeof(InitUI), "OpenSettings_Btn")]
internal static class OpenSettingsPatch
{
    /// <summary>
    /// After the game opens the panel, missing items are installed, values refreshed and Apply
    /// disabled, so opening the panel does not count as a change.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix()
    {
        WELLEBEXSettings.OnSettingsOpened();
    }
}

/// <summary>
/// Additional patch for centralized Back Button navigation which uses ButtonFunctions.OpenSettings_Btn().
/// </summary>
[HarmonyPatch(typeof(ButtonFunctions), "OpenSettings_Btn")]
internal static class ButtonFunctionsOpenSettingsPatch
{
    /// <summary>
    /// This second route into the settings screen needs the same hook, or items would be missing
    /// when the panel is reached through it.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix()
    {
        WELLEBEXSettings.OnSettingsOpened();
    }
}
