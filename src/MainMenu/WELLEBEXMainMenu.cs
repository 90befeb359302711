/*
 * Keeps a static registry of custom main menu buttons and installs a MainMenuTabController onto
 * the game's main menu button container. Initialize subscribes to scene loads and starts a polling
 * coroutine, and every later scene load starts another one; each calls TryInstall once per frame
 * until it succeeds or gives up. Registration methods replace entries by case-insensitive id, then
 * ask the controller to redraw. Navigation and mode calls are forwarded to the controller instance
 * and do nothing when none exists. Shutdown unsubscribes and empties the registry so Initialize
 * can run again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BepInEx.Logging;

namespace WELLEBEX.MainMenu
{
    public static class WELLEBEXMainMenu
    {
        private static readonly List<MainMenuButtonRegistration> _registrations = new();
        /// <summary>
        /// Guards Initialize so the sceneLoaded handler is subscribed only once until Shutdown
        /// resets it.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// When this is null, no polling coroutine ever starts, and installation happens only
        /// through the Awake patch calling TryInstall directly.
        /// </summary>
        private static MonoBehaviour _coroutineHost = null;

        public static IReadOnlyList<MainMenuButtonRegistration> Registrations => _registrations.AsReadOnly();

        /// <summary>
        /// Initializes the main menu registration subsystem. Should be called in your plugin's Awake.
        /// </summary>
        public static void Initialize(MonoBehaviour host)
        {
            // Repeat calls return here, so a different host passed later is ignored.
            if (_initialized) return;
            _initialized = true;
            _coroutineHost = host;

            // The handler covers later scene loads; the coroutine started below covers the scene
            // that is active now.
            SceneManager.sceneLoaded += OnSceneLoaded;
            if (_coroutineHost != null)
            {
                _coroutineHost.StartCoroutine(InstallWhenReadyRoutine());
            }
        }

        // Pre-configured root "MORE" drawer for registering submenus and standalone buttons.
        public static MainMenuDrawer RootDrawer { get; } = new MainMenuDrawer(
            "wellebex_root_more",
            "MORE",
            paginated: true,
            breadcrumbHex: null
        );

        /// <summary>
        /// Registers a standard button on the current drawer (or root main menu if none pushed).
        /// </summary>
        public static MainMenuButtonRegistration RegisterButton(
            string id,
            string label,
            Action onClick,
            int priority = 0)
        {
            // Empty strings are rejected as well, still with ArgumentNullException.
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new ArgumentNullException(nameof(label));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));

            // Removing any entry with the same id, ignoring case, makes re-registration a
            // replacement; registering "Mods" after "mods" leaves one entry carrying the newer
            // label.
            _registrations.RemoveAll(r => r.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            var registration = new MainMenuButtonRegistration(id, label, onClick, priority);
            _registrations.Add(registration);

            RefreshUI();
            return registration;
        }

        /// <summary>
        /// Registers a multi-page submenu drawer directly on the root "MORE" menu.
        /// </summary>
        public static MainMenuDrawer RegisterSubmenu(
            string id,
            string label,
            bool paginated = true,
            int priority = 0,
            string breadcrumbHex = null)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new ArgumentNullException(nameof(label));

            // Parent is set to RootDrawer, but the entry that opens this drawer goes into the
            // top-level registry below, not into RootDrawer.Buttons.
            var drawer = new MainMenuDrawer(id, label, paginated, breadcrumbHex)
            {
                Parent = RootDrawer
            };

            // The button reuses the drawer's id, so a later RegisterButton or UnregisterButton
            // with that id replaces or removes the only way into this drawer.
            RegisterButton(id, label, () =>
            {
                // Looked up at click time; if no controller exists then, the click does nothing.
                MainMenuTabController.Instance?.PushDrawer(drawer);
            }, priority);

            return drawer;
        }

        /// <summary>
        /// Advanced: Registers a standard action button with fully configured properties.
        /// </summary>
        public static void RegisterButton(MainMenuButtonRegistration registration)
        {
            if (registration == null) throw new ArgumentNullException(nameof(registration));

            _registrations.RemoveAll(r => r.Id.Equals(registration.Id, StringComparison.OrdinalIgnoreCase));
            _registrations.Add(registration);
            RefreshUI();
        }

        /// <summary>
        /// Unregisters a custom button by its unique ID.
        /// </summary>
        public static bool UnregisterButton(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            // RemoveAll returns how many entries matched; the UI is refreshed only when at least
            // one was removed.
            var removed = _registrations.RemoveAll(r => r.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                RefreshUI();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the currently registered buttons and RootDrawer's buttons, sorted by priority
        /// then label: the root view lists both.
        /// </summary>
        public static List<MainMenuButtonRegistration> GetSortedRegistrations()
        {
            // Merges top-level registrations with RootDrawer's own buttons, drops hidden ones,
            // sorts by ascending Priority, then by label ignoring case; priorities 5 "Zeta", 0
            // "beta", 0 "Alpha" come out Alpha, beta, Zeta. Entries sharing an id across the two
            // sources are both kept.
            return _registrations.Concat(RootDrawer.Buttons)
                .Where(r => r.IsVisible)
                .OrderBy(r => r.Priority)
                .ThenBy(r => r.Label, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Triggers refresh on the tabbed view if it's currently active.
        /// </summary>
        public static void RefreshUI()
        {
            // Nothing is redrawn when no controller exists or it is in any mode other than Tabbed.
            if (MainMenuTabController.Instance != null && MainMenuTabController.Instance.CurrentMode == MainMenuMode.Tabbed)
            {
                MainMenuTabController.Instance.RefreshTabbedView();
            }
        }

        /// <summary>
        /// Transitions the main menu layout to the specified mode (Tabbed or Vanilla).
        /// </summary>
        public static void SetMode(MainMenuMode mode)
        {
            if (MainMenuTabController.Instance != null)
            {
                MainMenuTabController.Instance.SetMode(mode);
            }
        }

        /// <summary>
        /// Pushes a registered submenu drawer onto the active navigation stack. Ideal for custom settings menus!
        /// </summary>
        public static void PushDrawer(MainMenuDrawer drawer)
        {
            if (MainMenuTabController.Instance != null)
            {
                MainMenuTabController.Instance.PushDrawer(drawer);
            }
        }

        /// <summary>
        /// Pops the current drawer off the stack, returning to the previous menu (or exiting "MORE" mode completely).
        /// </summary>
        public static void PopDrawer()
        {
            if (MainMenuTabController.Instance != null)
            {
                MainMenuTabController.Instance.PopDrawer();
            }
        }

        /// <summary>
        /// Gets the currently active drawer, if any.
        /// </summary>
        public static MainMenuDrawer CurrentDrawer => MainMenuTabController.Instance?.CurrentDrawer;

        /// <summary>
        /// Runs on every scene load; in scenes without the menu the new coroutine simply polls its
        /// full frame budget and stops.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (_coroutineHost != null)
            {
                _coroutineHost.StartCoroutine(InstallWhenReadyRoutine());
            }
        }

        public static IEnumerator InstallWhenReadyRoutine()
        {
            // One attempt per frame for at most 120 frames, since the menu objects may not exist
            // yet when the scene loads; after that it stops without logging.
            for (int attempt = 0; attempt < 120; attempt++)
            {
                if (TryInstall())
                {
                    yield break;
                }
                yield return null;
            }
        }

        public static bool TryInstall()
        {
            var activeScene = SceneManager.GetActiveScene();
            // The splash scene and an unnamed scene count as not ready.
            if (activeScene.name == "SplashScreen" || string.IsNullOrEmpty(activeScene.name))
            {
                return false;
            }

            Transform buttonsParent = FindButtonsContainer();
            if (buttonsParent == null) return false;

            var existingController = buttonsParent.GetComponent<MainMenuTabController>();
            // An existing controller counts as success, which ends polling and prevents adding a
            // second controller.
            if (existingController != null) return true;

            Transform hostT = buttonsParent.Find("StartHostButton");
            Transform findT = buttonsParent.Find("FindGameButton");
            Transform settingsT = buttonsParent.Find("SettingsButton");
            Transform quitT = buttonsParent.Find("QuitGameButton");

            // All four vanilla buttons must be present before the controller is added.
            if (hostT == null || findT == null || settingsT == null || quitT == null)
            {
                return false;
            }

            // Added to the container itself, which is exactly where the existing-controller check
            // looks on later attempts.
            var controller = buttonsParent.gameObject.AddComponent<MainMenuTabController>();
            controller.Initialize(
                hostBtn: hostT.gameObject,
                joinBtn: findT.gameObject,
                settingsBtn: settingsT.gameObject,
                quitBtn: quitT.gameObject
            );

            Plugin.Log.LogInfo("[WELLEBEXMainMenu] Main Menu Tabbed Mode successfully installed!");
            return true;
        }

        private static Transform FindButtonsContainer()
        {
            // Three lookups in order: the "Buttons" child of MainMenuCanvas, then the parent of
            // MainMenuManager's private hostButton via reflection, then a scan of all loaded
            // GameObjects.
            var menuCanvasObj = GameObject.Find("MainMenuCanvas");
            if (menuCanvasObj != null)
            {
                var container = menuCanvasObj.transform.Find("Buttons");
                if (container != null) return container;
            }

            if (StaticInstance<MainMenuManager>.Instance != null)
            {
                try
                {
                    // Any reflection failure is swallowed so the search falls through to the scan
                    // below.
                    var field = typeof(MainMenuManager).GetField("hostButton", 
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    var btn = field?.GetValue(StaticInstance<MainMenuManager>.Instance) as Selectable;
                    if (btn != null && btn.transform.parent != null)
                    {
                        return btn.transform.parent;
                    }
                }
                catch { }
            }

            // FindObjectsOfTypeAll also returns inactive objects and assets; the scene.IsValid
            // check discards objects that are not part of a scene, such as prefab assets.
            var objects = Resources.FindObjectsOfTypeAll<GameObject>();
            foreach (var obj in objects)
            {
                if (obj.name == "Buttons" && obj.transform.parent != null && 
                    obj.transform.parent.name == "MainMenuCanvas" &&
                    obj.scene.IsValid())
                {
                    return obj.transform;
                }
            }

            return null;
        }

        public static void Shutdown()
        {
            // Only the handler is removed; a polling coroutine already running keeps going until
            // it ends, and RootDrawer's buttons are left as they are.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            _registrations.Clear();
            _coroutineHost = null;
            _initialized = false;
        }
    }
}
