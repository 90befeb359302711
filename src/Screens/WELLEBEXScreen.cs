/*
 * Named full-screen menus are built on the game's pause panel, kept in a case-insensitive static
 * registry and shown one at a time. WELLEBEXScreen holds each screen's data and hands button,
 * submenu and card building to its root drawer and that drawer's right panel.
 * WELLEBEXScreenController owns the single open screen. Opening hides the previous screen, closes
 * any panel and the pause menu, builds the view lazily from the vanilla pause panel, then sets the
 * game's pause flag and frees the cursor. Escape and scene-load handling compare frame counts and
 * clear views whose objects are about to disappear.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using WELLEBEX.PauseMenu;
using WELLEBEX.Panels;
using WELLEBEX.Popups;

namespace WELLEBEX.Screens
{
    /// <summary>
    /// One registered screen. Its view object is created only when it is first opened, so drawer
    /// and card calls before that only change the drawer and panel data.
    /// </summary>
    public class WELLEBEXScreen
    {
        /// <summary>
        /// Read-only view over the same dictionary that Register fills, so it reflects later
        /// registrations and removals.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyDictionary<string, WELLEBEXScreen> Registry => _registry;
        /// <summary>
        /// Read through the controller, so only one screen across the registry can be open at a
        /// time.
        /// </summary>
        public static WELLEBEXScreen CurrentOpenScreen => WELLEBEXScreenController.CurrentOpenScreen;
        public static bool IsAnyScreenOpen => WELLEBEXScreenController.CurrentOpenScreen != null;

        public string Id { get; }
        public string Title { get; set; } = string.Empty;
        public string TitleHex { get; set; }
        public bool ShowLeftHeader { get; set; } = true;
        public string CloseButtonLabel { get; set; } = "CLOSE";

        public PauseMenuDrawer RootDrawer { get; }
        /// <summary>
        /// Resolved through RootDrawer on every access rather than stored.
        /// </summary>
        public PauseMenuRightPanel RightPanel => RootDrawer.RightPanel;

        /// <summary>
        /// Invoked at the end of a successful OpenScreen, after the view is shown and the cursor is
        /// unlocked.
        /// </summary>
        public System.Action OnOpened { get; set; }
        /// <summary>
        /// Invoked from HideScreenInternal, so it also fires when another screen replaces this one,
        /// not only on an explicit close.
        /// </summary>
        public System.Action OnClosed { get; set; }
        public bool IsOpen => CurrentOpenScreen == this;

        /// <summary>
        /// Set by the controller on first open and set back to null on scene load, Unregister and
        /// Shutdown, so a null value means the next open rebuilds the view.
        /// </summary>
        internal WELLEBEXScreenView ViewInstance { get; set; }

        /// <summary>
        /// OrdinalIgnoreCase means "Inv" and "inv" register, find and remove the same screen.
        /// </summary>
        private static readonly Dictionary<string, WELLEBEXScreen> _registry =
            new Dictionary<string, WELLEBEXScreen>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// An empty or null id throws; a null title becomes empty. The root drawer's id is derived
        /// from the screen id, so "inv" gives "wellebex_screen_root_inv".
        /// </summary>
        public WELLEBEXScreen(string id, string title, bool paginated = true, string titleHex = null)
        {
            // Empty ids throw ArgumentNullException too, not ArgumentException.
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            Id = id;
            Title = title ?? string.Empty;
            TitleHex = titleHex;

            RootDrawer = new PauseMenuDrawer("wellebex_screen_root_" + id, Title, paginated, titleHex)
            {
                OwningScreen = this
            };

            // The right header is set only here from the uppercased title; SetTitle and Register's
            // update path change RootDrawer.Title but do not call SetHeader.
            RootDrawer.RightPanel.SetHeader(Title.ToUpperInvariant(), string.Empty, titleHex, null);
        }

        /// <summary>
        /// Needed before Escape handling and scene-load cleanup can run, since those live on the
        /// controller component.
        /// </summary>
        public static void Initialize(MonoBehaviour host)
        {
            WELLEBEXScreenController.EnsureInitialized(host);
        }

        /// <summary>
        /// Registering an existing id updates that instance in place and returns it, so earlier
        /// references stay valid. Unlike SetTitle, a null titleHex here overwrites the stored
        /// colour, and an open view is not refreshed.
        /// </summary>
        public static WELLEBEXScreen Register(string id, string title, bool paginated = true, string titleHex = null)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));

            if (_registry.TryGetValue(id, out var existing))
            {
                existing.Title = title ?? string.Empty;
                existing.TitleHex = titleHex;
                existing.RootDrawer.Title = existing.Title;
                existing.RootDrawer.Paginated = paginated;
                existing.RootDrawer.BreadcrumbHex = titleHex;
                return existing;
            }

            var screen = new WELLEBEXScreen(id, title, paginated, titleHex);
            _registry[id] = screen;
            return screen;
        }

        /// <summary>
        /// Null or empty ids and unknown ids all give null rather than throwing.
        /// </summary>
        public static WELLEBEXScreen Get(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            _registry.TryGetValue(id, out var screen);
            return screen;
        }

        /// <summary>
        /// Closing comes first so OnClosed runs and the pause flag is cleared while the screen is
        /// still current; the view is then destroyed before the entry is removed.
        /// </summary>
        public static bool Unregister(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (_registry.TryGetValue(id, out var screen))
            {
                if (CurrentOpenScreen == screen)
                {
                    screen.Close();
                }
                if (screen.ViewInstance != null)
                {
                    screen.ViewInstance.DestroyView();
                    screen.ViewInstance = null;
                }
                _registry.Remove(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unknown ids only log a warning, so callers get no error back.
        /// </summary>
        public static void Open(string id)
        {
            var screen = Get(id);
            if (screen == null)
            {
                Plugin.Log.LogWarning("[WELLEBEXScreen] Screen with ID '" + id + "' is not registered.");
                return;
            }
            screen.Open();
        }

        public static void Toggle(string id)
        {
            var screen = Get(id);
            if (screen == null)
            {
                Plugin.Log.LogWarning("[WELLEBEXScreen] Screen with ID '" + id + "' is not registered.");
                return;
            }
            screen.Toggle();
        }

        /// <summary>
        /// Goes straight to the controller, so the open screen's OnClosed fires and the pause flag
        /// is cleared.
        /// </summary>
        public static void CloseActive()
        {
            if (CurrentOpenScreen != null)
            {
                WELLEBEXScreenController.CloseScreen(CurrentOpenScreen);
            }
        }

        /// <summary>
        /// After this every view is destroyed and Get returns null for all ids; screens must be
        /// registered again to be used.
        /// </summary>
        public static void Shutdown()
        {
            CloseActive();
            foreach (var screen in _registry.Values)
            {
                if (screen.ViewInstance != null)
                {
                    screen.ViewInstance.DestroyView();
                    screen.ViewInstance = null;
                }
            }
            _registry.Clear();
        }

        /// <summary>
        /// Opening the screen that is already open only refreshes its view.
        /// </summary>
        public void Open()
        {
            WELLEBEXScreenController.OpenScreen(this);
        }

        /// <summary>
        /// Does nothing when another screen, or none, is open, so OnClosed is not raised for a
        /// closed screen.
        /// </summary>
        public void Close()
        {
            if (CurrentOpenScreen == this)
            {
                WELLEBEXScreenController.CloseScreen(this);
            }
        }

        public void Toggle()
        {
            if (IsOpen)
            {
                Close();
            }
            else
            {
                this.Open();
            }
        }

        /// <summary>
        /// The owner is set even when no view exists yet, but the drawer is only pushed onto a live
        /// view.
        /// </summary>
        public void PushDrawer(PauseMenuDrawer drawer)
        {
            if (drawer == null) return;
            drawer.OwningScreen = this;
            ViewInstance?.PushDrawer(drawer);
        }

        public void PopDrawer()
        {
            ViewInstance?.PopDrawer();
        }

        /// <summary>
        /// A null titleHex keeps the current colour, unlike Register. The open view is refreshed so
        /// the new title shows at once.
        /// </summary>
        public WELLEBEXScreen SetTitle(string title, string titleHex = null)
        {
            Title = title ?? string.Empty;
            if (titleHex != null) TitleHex = titleHex;
            RootDrawer.Title = Title;
            if (titleHex != null) RootDrawer.BreadcrumbHex = titleHex;
            WELLEBEXScreenController.RefreshIfOpen(this);
            return this;
        }

        public PauseMenuButtonRegistration AddButton(string id, string label, System.Action onClick, int priority = 0)
        {
            return RootDrawer.AddButton(id, label, onClick, priority);
        }

        public PauseMenuDrawer AddSubmenu(string id, string label, bool paginated = true, int priority = 0, string breadcrumbHex = null)
        {
            return RootDrawer.AddSubmenu(id, label, paginated, priority, breadcrumbHex);
        }

        public bool RemoveButton(string id)
        {
            return RootDrawer.RemoveButton(id);
        }

        public WELLEBEXScreen SetRightHeader(string title, string counter = "", string titleHex = null, string counterHex = null)
        {
            RightPanel.SetHeader(title, counter, titleHex, counterHex);
            return this;
        }

        public WELLEBEXScreen SetContent(GameObject customRoot)
        {
            RightPanel.SetCustomContent(customRoot);
            return this;
        }

        public PauseMenuRightCard AddCard(string id, string title, string subtitle = null, Sprite icon = null, System.Action onClick = null, float? height = null, string titleHex = null, string subtitleHex = null)
        {
            return RightPanel.AddCard(id, title, subtitle, icon, onClick, height, titleHex, subtitleHex);
        }
        
        /// <summary>
        /// Passes the same arguments to RightPanel.AddCard as AddCard does.
        /// </summary>
        public PauseMenuRightCard AddEntry(string id, string title, string subtitle = null, Sprite icon = null, System.Action onClick = null, float? height = null, string titleHex = null, string subtitleHex = null)
        {
            return RightPanel.AddCard(id, title, subtitle, icon, onClick, height, titleHex, subtitleHex);
        }

        public PauseMenuRightButton AddRightButton(string id, string label, System.Action onClick, float? height = null, string textHex = null, string backgroundHex = null)
        {
            return RightPanel.AddButton(id, label, onClick, height, textHex, backgroundHex);
        }
    }

    /// <summary>
    /// Unity component that owns the open-screen state, the Escape handling and the scene-load
    /// cleanup; the open and close methods are static and work on the shared state.
    /// </summary>
    public class WELLEBEXScreenController : MonoBehaviour
    {
        public static WELLEBEXScreenController Instance { get; private set; }
        public static WELLEBEXScreen CurrentOpenScreen { get; private set; }
        /// <summary>
        /// Starts at -1 so it can never match a real frame count.
        /// </summary>
        public static int LastEscConsumedFrame { get; internal set; } = -1;

        /// <summary>
        /// Looked up once by reflection; if the property is missing this is null and the pause flag
        /// is left alone.
        /// </summary>
        private static readonly PropertyInfo IsGamePausedProp = typeof(InGameUI)
            .GetProperty("IsGamePaused", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// A host's own GameObject is reused and so also kept across scene loads; with a null host
        /// a new object is made. Adding the component runs Awake, which subscribes to sceneLoaded.
        /// </summary>
        public static void EnsureInitialized(MonoBehaviour host)
        {
            if (Instance != null) return;
            var go = host != null ? host.gameObject : new GameObject("WELLEBEXScreenController");
            Instance = go.GetComponent<WELLEBEXScreenController>() ?? go.AddComponent<WELLEBEXScreenController>();
            DontDestroyOnLoad(Instance.gameObject);
        }

        /// <summary>
        /// A second controller removes only its component, not the GameObject it sits on.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            }
            else if (Instance != this)
            {
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
                Instance = null;
            }
        }

        /// <summary>
        /// The views' objects go away with the old scene, so each is cleaned up and dropped, and
        /// the next open rebuilds it. CurrentOpenScreen is cleared without raising OnClosed.
        /// </summary>
        private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            CurrentOpenScreen = null;
            foreach (var screen in WELLEBEXScreen.Registry.Values)
            {
                if (screen.ViewInstance != null)
                {
                    screen.ViewInstance.CleanupBeforeSceneUnload();
                    screen.ViewInstance = null;
                }
            }
        }

        /// <summary>
        /// Returns true when Escape belongs to a screen, whether or not it acts. For example, if a
        /// popup closed on frame 500 and recorded 500, a call on frame 500 returns true and leaves
        /// the screen open.
        /// </summary>
        public bool HandleEscape()
        {
            if (CurrentOpenScreen == null) return false;

            // A second call in the same frame is reported as consumed without popping or closing
            // again.
            if (Time.frameCount == LastEscConsumedFrame) return true;

            // If a panel is open, the underlying WELLEBEXScreen should let the panel handle ESC first
            if (WELLEBEXPanelController.CurrentOpenPanel != null || WELLEBEXPanelController.LastEscConsumedFrame == Time.frameCount)
            {
                return true;
            }

            // If a popup was just closed by ESC this frame, do not let the underlying screen close as well
            if (WELLEBEXPopup.LastEscConsumedFrame == Time.frameCount)
            {
                return true;
            }

            // The frame is marked before acting so later Escape checks in this frame see it as
            // consumed.
            LastEscConsumedFrame = Time.frameCount;
            StaticInstance<InitUI>.Instance?.PlayClickSFX();

            var view = CurrentOpenScreen.ViewInstance;
            // Escape first walks back through nested drawers and closes the screen only from its
            // root drawer.
            if (view != null && view.HasNestedDrawers)
            {
                view.PopDrawer();
            }
            else
            {
                CloseScreen(CurrentOpenScreen);
            }
            return true;
        }

        /// <summary>
        /// Order matters: the previous screen is hidden, then any panel and the pause menu are
        /// closed, and only after the canvas and template are found does this screen become
        /// current.
        /// </summary>
        public static void OpenScreen(WELLEBEXScreen screen)
        {
            if (screen == null) throw new ArgumentNullException(nameof(screen));

            if (CurrentOpenScreen == screen)
            {
                screen.ViewInstance?.RefreshView();
                return;
            }

            if (CurrentOpenScreen != null)
            {
                HideScreenInternal(CurrentOpenScreen);
            }

            if (WELLEBEXPanel.CurrentOpenPanel != null)
            {
                WELLEBEXPanel.CloseActive();
            }

            if (WELLEBEXPauseMenu.IsOpen)
            {
                WELLEBEXPauseMenu.Close();
            }

            // On these failures the method returns with no screen open, even if a previous screen
            // was already hidden.
            var canvas = Settings.WELLEBEXSettings.FindCanvas();
            if (canvas == null)
            {
                Plugin.Log.LogError("[WELLEBEXScreen] Cannot open screen '" + screen.Id + "': InGameUICanvas not found in active scene.");
                return;
            }

            var vanillaPausePanel = FindVanillaPausePanel(canvas);
            if (vanillaPausePanel == null)
            {
                Plugin.Log.LogError("[WELLEBEXScreen] Cannot open screen '" + screen.Id + "': vanilla pausePanel template not found.");
                return;
            }

            // An existing view is reused unless Unity has destroyed its root object, in which case
            // it is rebuilt.
            if (screen.ViewInstance == null || screen.ViewInstance.RootObject == null)
            {
                screen.ViewInstance = WELLEBEXScreenView.Create(screen, canvas.transform, vanillaPausePanel);
            }

            if (screen.ViewInstance == null || screen.ViewInstance.RootObject == null)
            {
                Plugin.Log.LogError("[WELLEBEXScreen] Failed to build screen view for '" + screen.Id + "'.");
                return;
            }

            CurrentOpenScreen = screen;
            // Places the screen just above the vanilla pause panel; a panel at sibling index 4
            // puts the screen at 5.
            screen.ViewInstance.Show(vanillaPausePanel.transform.GetSiblingIndex() + 1);

            // The game's own cursor recalculation runs first, then ApplyCursorAndInputLock forces
            // the pause flag and a free, visible cursor.
            InGameUI.RecalculateCursorLock();
            ApplyCursorAndInputLock();

            screen.OnOpened?.Invoke();
        }

        /// <summary>
        /// Also accepts a screen that is not current; it is still hidden and its OnClosed still
        /// fires.
        /// </summary>
        public static void CloseScreen(WELLEBEXScreen screen)
        {
            if (screen == null) return;

            // A close made while Escape is held marks this frame, so HandleEscape ignores the same
            // key press for the rest of the frame.
            if (Input.GetKey(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Escape))
            {
                LastEscConsumedFrame = Time.frameCount;
            }

            // Opening set the game's paused flag (ApplyCursorAndInputLock); closing the open screen
            // clears it the same way, before OnClosed handlers run.
            if (CurrentOpenScreen == screen)
            {
                try
                {
                    IsGamePausedProp?.SetValue(null, false);
                }
                catch
                {
                    // Ignore.
                }
            }

            HideScreenInternal(screen);
            InGameUI.RecalculateCursorLock();
        }

        /// <summary>
        /// Leaves the pause flag alone, so switching from one screen to another keeps the game
        /// paused.
        /// </summary>
        private static void HideScreenInternal(WELLEBEXScreen screen)
        {
            if (screen.ViewInstance != null)
            {
                screen.ViewInstance.Hide();
            }

            if (CurrentOpenScreen == screen)
            {
                CurrentOpenScreen = null;
            }

            screen.OnClosed?.Invoke();
        }

        /// <summary>
        /// Lets changes to a screen show at once only while that screen is open; otherwise the next
        /// open picks them up.
        /// </summary>
        internal static void RefreshIfOpen(WELLEBEXScreen screen)
        {
            if (screen != null && CurrentOpenScreen == screen && screen.ViewInstance != null)
            {
                screen.ViewInstance.RefreshView();
            }
        }

        /// <summary>
        /// True only when this exact panel is the one the open screen's view is showing now.
        /// </summary>
        internal static bool IsDisplayingRightPanel(PauseMenuRightPanel panel)
        {
            return panel != null && CurrentOpenScreen != null && CurrentOpenScreen.ViewInstance != null &&
                   CurrentOpenScreen.ViewInstance.CurrentRightPanel == panel;
        }

        /// <summary>
        /// Lets a panel ask for a redraw without knowing whether any screen shows it.
        /// </summary>
        internal static void SyncRightPanelIfDisplayed(PauseMenuRightPanel panel)
        {
            if (IsDisplayingRightPanel(panel))
            {
                CurrentOpenScreen.ViewInstance.SyncRightPanel();
            }
        }

        internal static void ApplyRightPanelHeaderIfDisplayed(PauseMenuRightPanel panel)
        {
            if (IsDisplayingRightPanel(panel))
            {
                CurrentOpenScreen.ViewInstance.ApplyRightPanelHeader();
            }
        }

        internal static void RebuildActiveRightLayout()
        {
            if (CurrentOpenScreen != null && CurrentOpenScreen.ViewInstance != null)
            {
                CurrentOpenScreen.ViewInstance.RebuildRightLayout();
            }
        }

        /// <summary>
        /// Does nothing with no screen open, so the pause flag is never set without an open screen.
        /// </summary>
        internal static void ApplyCursorAndInputLock()
        {
            if (CurrentOpenScreen == null) return;
            try
            {
                IsGamePausedProp?.SetValue(null, true);
            }
            catch
            {
                // Ignore.
            }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>
        /// Tries the game's private pauseMenu field first, then a direct child named pausePanel,
        /// because Transform.Find without a path only searches immediate children.
        /// </summary>
        private static GameObject FindVanillaPausePanel(GameObject canvas)
        {
            if (StaticInstance<InGameUI>.Instance != null)
            {
                try
                {
                    var field = typeof(InGameUI).GetField("pauseMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                    var go = field?.GetValue(StaticInstance<InGameUI>.Instance) as GameObject;
                    if (go != null) return go;
                }
                catch
                {
                    // Ignore reflection errors.
                }
            }

            if (canvas != null)
            {
                var direct = canvas.transform.Find("pausePanel");
                if (direct != null) return direct.gameObject;
            }

            return null;
        }
    }
}
