/*
 * Starts the library under BepInEx and wires its parts together in a fixed order. Awake first sets
 * the static Instance, Log and EnableExampleModules, then installs the crash handler and Harmony
 * patches. It then initializes the UI subsystems and registers the library's own main-menu drawer,
 * pause-menu drawer and settings panel. Last, it finds and starts the concrete IZUIModule types in
 * this assembly. OnDestroy shuts the subsystems down, then the crash handler, and removes this
 * plug-in's patches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using WELLEBEX.Core;
using WELLEBEX.MainMenu;
using WELLEBEX.PauseMenu;
using WELLEBEX.Panels;
using WELLEBEX.Settings;
using WELLEBEX.Notifications;
using WELLEBEX.Popups;
using WELLEBEX.Screens;

namespace WELLEBEX
{
    [BepInPlugin("mods.jalnodor.zuilib", "WELLEBEX-Lib", "0.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assigned in Awake and null before it runs; any code that logs through it before then
        /// gets a null reference.
        /// </summary>
        public static ManualLogSource Log { get; private set; }
        public static Plugin Instance { get; private set; }
        /// <summary>
        /// LoadModules reads this entry; a null entry, meaning Awake has not bound it, is treated
        /// as enabled.
        /// </summary>
        public static ConfigEntry<bool> EnableExampleModules { get; private set; }
        private Harmony _harmony;
        /// <summary>
        /// Holds only modules whose constructor and Initialize both finished without throwing. The
        /// final startup log line reports its count.
        /// </summary>
        private readonly List<IZUIModule> _loadedModules = new List<IZUIModule>();

        private void Awake()
        {
            Instance = this;
            Log = base.Logger;
            // Bind reads the value from the plug-in's config file under section "General", or
            // creates it there with default true.
            EnableExampleModules = Config.Bind(
                "General",
                "EnableExampleModules",
                true,
                "Whether to load the built-in WELLEBEX.Example showcase modules on startup.");
            Log.LogInfo("WELLEBEX-Lib v0.1.0 initializing...");
            
            // Initialize crash handler to log all crashes in BepInEx logger
            WELLEBEXCrashHandler.Initialize(this);

            // The Harmony id matches the plugin GUID, so UnpatchAll(_harmony.Id) in OnDestroy removes
            // only these patches, not other plug-ins' patches of the same methods.
            _harmony = new Harmony("mods.jalnodor.zuilib");
            // With no argument, PatchAll applies every Harmony patch class in the calling
            // assembly. It runs before any subsystem initializer, so the patches are in place when
            // they start.
            _harmony.PatchAll();
            
            // 1. Initialize settings screen (WELLEBEXSettings)
            WELLEBEXSettings.Initialize(this);

            // 2. Initialize panels, main menu, pause menu, screens and notifications
            WELLEBEXPanel.Initialize(this);
            WELLEBEXMainMenu.Initialize(this);
            WELLEBEXPauseMenu.Initialize(this);
            WELLEBEXScreen.Initialize(this);
            WELLEBEXInfoText.Initialize(this);
            
            // Register "WELLEBEX-Lib" submenu drawer
            MainMenuDrawer wellebexLibDrawer = WELLEBEXMainMenu.RegisterSubmenu(
                "wellebex_lib_drawer",
                "WELLEBEX-Lib",
                false,
                -100);
            
            // The pause-menu drawer below registers a matching About button and Settings button
            // under different ids. Both Settings buttons open the same panel.
            wellebexLibDrawer.AddButton("wellebex_lib_about", "About", () => {
                WELLEBEXPopup.ShowInfo(
                    "WELLEBEX-Lib", 
                    "WELLEBEX-Lib v0.1.0\nModular UI library for Zort mods.\nDeveloped by JALNODOR.", 
                    "Awesome", 
                    null, 
                    "#64B5F6"
                );
            });

            wellebexLibDrawer.AddButton("wellebex_lib_settings", "Settings", () => {
                // The panel is looked up by id only when the button is clicked. By then the
                // Register call just below has run, even though it comes after this line.
                WELLEBEXPanel.Open("wellebex_lib_settings");
            });

            // Register configuration settings panel
            WELLEBEXPanel settingsPanel = WELLEBEXPanel.Register("wellebex_lib_settings", "WELLEBEX-LIB SETTINGS");
            settingsPanel.AddHeader("Core Preferences");
            // The callback only writes the new value to the log. Nothing else in this file reads
            // the preference.
            settingsPanel.AddToggle("wellebex_pref_verbose", "Verbose Logging", false, (val) => {
                Log.LogInfo($"[WELLEBEX-Lib] Verbose logging preference set to: {val}");
            });
            // The range is 0.5 to 2.0 with a default of 1.0. The formatter shows one decimal, so
            // 1.0 displays as "1.0x" and 0.64 as "0.6x".
            settingsPanel.AddSlider("wellebex_pref_ui_scale", "Interface Scale", 0.5f, 2.0f, 1.0f, false, 
                (v) => $"{v:F1}x");
            settingsPanel.AddDivider();
            settingsPanel.AddHeader("Diagnostics & Inspection");
            settingsPanel.AddButton("wellebex_pref_dump", "Hierarchy Dump", "EXPORT", () => {
                // The hierarchy is written to the log before the popup opens, so the popup's text
                // is already true when it shows.
                global::WELLEBEX.Debug.WELLEBEXDebug.DumpHierarchy();
                WELLEBEXPopup.ShowInfo("Diagnostics Exported", "Full UI hierarchy and state have been dumped to BepInEx log.", "OK", null, "#64B5F6");
            });

            // Register Pause Menu submenu drawer
            PauseMenuDrawer wellebexLibPauseDrawer = WELLEBEXPauseMenu.RegisterSubmenu(
                "wellebex_lib_pause_drawer",
                "WELLEBEX-Lib",
                false,
                -100);

            wellebexLibPauseDrawer.AddButton("wellebex_lib_pause_about", "About", () => {
                WELLEBEXPopup.ShowInfo(
                    "WELLEBEX-Lib", 
                    "WELLEBEX-Lib v0.1.0\nModular UI library for Zort mods.\nDeveloped by JALNODOR.", 
                    "Awesome", 
                    null, 
                    "#64B5F6"
                );
            });

            wellebexLibPauseDrawer.AddButton("wellebex_lib_pause_settings", "Settings", () => {
                WELLEBEXPanel.Open("wellebex_lib_settings");
            });

            // Register the WELLEBEX Debug pause menu submenu and other developer sections
            global::WELLEBEX.Debug.WELLEBEXDebug.RegisterPauseDebugSubsection(wellebexLibPauseDrawer);
            
            // Scan and load modular extensions contained in this assembly
            LoadModules();
            
            // The count covers only modules that loaded; failed ones were logged but not added.
            Log.LogInfo($"WELLEBEX-Lib v0.1.0 loaded successfully with {_loadedModules.Count} module(s)!");
        }

        /// <summary>
        /// Reflects over this assembly for concrete types that implement IZUIModule and skips the
        /// example namespaces when that is configured. Each remaining type is built with its
        /// parameterless constructor and initialized. Each module has its own try, so one failing
        /// module does not stop the rest. The outer try covers GetTypes itself, which throws
        /// ReflectionTypeLoadException if some type cannot load; in that case no module is loaded.
        /// </summary>
        private void LoadModules()
        {
            // Clearing first means a second call does not list a module twice.
            _loadedModules.Clear();
            try 
            {
                var moduleTypes = Assembly.GetExecutingAssembly().GetTypes()
                    .Where(t => typeof(IZUIModule).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);

                // Read once, so every type in this scan is filtered the same way.
                bool includeExampleModules = EnableExampleModules == null || EnableExampleModules.Value;

                foreach (Type type in moduleTypes)
                {
                    // Skips namespaces starting with "WELLEBEX.Example", including nested ones such as
                    // WELLEBEX.Example.Foo, when the config is off.
                    if (!includeExampleModules &&
                        type.Namespace != null &&
                        type.Namespace.StartsWith("WELLEBEX.Example", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    try
                    {
                        // Activator.CreateInstance needs a public parameterless constructor and
                        // throws otherwise; the catch below handles that. A module whose
                        // Initialize throws is never added to the list.
                        var instance = (IZUIModule)Activator.CreateInstance(type);
                        instance.Initialize();
                        _loadedModules.Add(instance);
                        Log.LogInfo($"[WELLEBEX] Loaded modular extension: {instance.Name}");
                    }
                    catch (Exception ex)
                    {
                        // The failure is reported with the module type's assembly and also logged
                        // with the full exception.
                        WELLEBEXCrashHandler.HandleException(ex, $"Module '{type.FullName}'", type.Assembly);
                        Log.LogError($"[WELLEBEX] Failed to initialize module {type.FullName}: {ex}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"[WELLEBEX] Error scanning for modules: {ex}");
            }
        }

        /// <summary>
        /// Unity calls this when the plug-in object is destroyed. The four subsystems shut down in
        /// the reverse of their Initialize order, then the crash handler does. The null-conditional
        /// skips unpatching if Awake never created the Harmony instance.
        /// </summary>
        private void OnDestroy()
        {
            WELLEBEXScreen.Shutdown();
            WELLEBEXPauseMenu.Shutdown();
            WELLEBEXMainMenu.Shutdown();
            WELLEBEXSettings.Shutdown();
            WELLEBEXCrashHandler.Shutdown();
            _harmony?.UnpatchAll(_harmony.Id);
        }
    }
}
