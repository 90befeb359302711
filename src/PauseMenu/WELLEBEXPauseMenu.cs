using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using WELLEBEX.Core;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// Main API surface for WELLEBEX.PauseMenu system.
    /// Allows other mods to add buttons beautifully placed at equal vertical spacing
    /// without disturbing default game buttons or vertical layout geometry.
    /// </summary>
    public static class WELLEBEXPauseMenu
    {
        private static readonly List<PauseMenuButtonRegistration> _registrations = new List<PauseMenuButtonRegistration>();
        private static readonly List<WELLEBEXPlayerAction> _playerActions = new List<WELLEBEXPlayerAction>();
        private static bool _initialized = false;

        /// <summary>
        /// Root drawer representing the base menu level drawer for registering custom user buttons.
        /// </summary>
        public static PauseMenuDrawer RootDrawer { get; } =
            new PauseMenuDrawer("wellebex_root_pause_more", "MORE", true, null);

        /// <summary>
        /// Gets a read-only list of all button registrations.
        /// </summary>
        public static IReadOnlyList<PauseMenuButtonRegistration> Registrations => _registrations.AsReadOnly();

        /// <summary>
        /// Gets the read-only list of player-specific action buttons appended to player cards.
        /// </summary>
        public static IReadOnlyList<WELLEBEXPlayerAction> PlayerActions => _playerActions.AsReadOnly();

        /// <summary>
        /// Global user-configurable icon resolver for player cards.
        /// </summary>
        public static Func<PlayerController, Sprite> PlayerIconResolver { get; set; }

        public static bool IsOpen => InGameUI.IsGamePaused;

        public static void Close()
        {
            InGameUI instance = StaticInstance<InGameUI>.Instance;
            if (instance != null)
                instance.SetPauseStatus(false);
        }

        /// <summary>
        /// Programmatically opens the game's pause menu UI.
        /// </summary>
        public static void Open()
        {
            InGameUI instance = StaticInstance<InGameUI>.Instance;
            if (instance != null)
                instance.SetPauseStatus(true);
        }

        /// <summary>
        /// Initializes the UI system inside the provided MonoBehaviour host. Safe to call multiple times.
        /// </summary>
        public static void Initialize(MonoBehaviour host)
        {
            // Later calls are ignored even when they pass a different host, so the first host owns
            // every install coroutine.
            if (_initialized) return;
            _initialized = true;
            _coroutineHost = host;

            // Listen to scene loads
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;

            // Install in scene that is already loaded (e.g. if InGame)
            if (_coroutineHost != null)
            {
                // If the host is null, only the sceneLoaded hook is attached, and that hook also
                // needs a host before it can install anything.
                _coroutineHost.StartCoroutine(InstallWhenReadyRoutine());
            }
        }

        /// <summary>
        /// Registers a custom button to appear beautifully on the pause menu.
        /// </summary>
        /// <param name="id">Unique key (e.g. "com.example.mymod").</param>
        /// <param name="label">Text displayed on the button.</param>
        /// <param name="onClick">Action called when clicked.</param>
        /// <param name="priority">Sorting order — lower numbers appear higher.</param>
        public static PauseMenuButtonRegistration RegisterButton(string id, string label, Action onClick, int priority = 0)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new ArgumentNullException(nameof(label));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));

            // Ids are unique regardless of case. Registering an existing id replaces the old entry
            // instead of adding a duplicate.
            _registrations.RemoveAll(r => r.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            var reg = new PauseMenuButtonRegistration(id, label, onClick, priority);
            _registrations.Add(reg);
            RefreshUI();
            return reg;
        }

        /// <summary>
        /// Registers a custom button directly onto the Root (MORE) Drawer that opens a submenu Drawer on click.
        /// </summary>
        public static PauseMenuDrawer RegisterSubmenu(string id, string label, bool paginated = true, int priority = 0, string breadcrumbHex = null)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new ArgumentNullException(nameof(label));

            var drawer = new PauseMenuDrawer(id, label, paginated, breadcrumbHex)
            {
                Parent = RootDrawer
            };
            // The click resolves the controller at click time, so the submenu still works after
            // the controller is rebuilt for a new scene. If no controller exists, the click does
            // nothing.
            RegisterButton(id, label, () => PauseMenuTabController.Instance?.PushDrawer(drawer), priority);
            return drawer;
        }

        /// <summary>
        /// Registers a button using an existing registration object.
        /// </summary>
        public static void RegisterButton(PauseMenuButtonRegistration registration)
        {
            if (registration == null) throw new ArgumentNullException(nameof(registration));
            _registrations.RemoveAll(r => r.Id.Equals(registration.Id, StringComparison.OrdinalIgnoreCase));
            _registrations.Add(registration);
            RefreshUI();
        }

        /// <summary>
        /// Removes a custom button by ID.
        /// </summary>
        public static bool UnregisterButton(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            int removed = _registrations.RemoveAll(r => r.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                RefreshUI();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets registrations and RootDrawer's buttons sorted by priority then by display label:
        /// the root view lists both.
        /// </summary>
        public static List<PauseMenuButtonRegistration> GetSortedRegistrations()
        {
            // Hidden registrations are excluded here. Equal priorities fall back to label order,
            // ignoring case, so the order stays stable.
            return _registrations.Concat(RootDrawer.Buttons).Where(r => r.IsVisible)
                                 .OrderBy(r => r.Priority)
                                 .ThenBy(r => r.Label, StringComparer.OrdinalIgnoreCase)
                                 .ToList();
        }

        /// <summary>
        /// Triggers a refresh of the custom pause menu if it is active.
        /// </summary>
        public static void RefreshUI()
        {
            // A refresh happens only in tabbed mode. In other modes, registrations take effect the
            // next time the tabbed view is built.
            if (PauseMenuTabController.Instance != null && PauseMenuTabController.Instance.CurrentMode == PauseMenuMode.Tabbed)
            {
                PauseMenuTabController.Instance.RefreshTabbedView();
            }
        }

        /// <summary>
        /// Manually sets the active pause menu display mode.
        /// </summary>
        public static void SetMode(PauseMenuMode mode)
        {
            if (PauseMenuTabController.Instance != null)
            {
                PauseMenuTabController.Instance.SetMode(mode);
            }
        }

        /// <summary>
        /// Pushes a submenu drawer, stacking it over the current active view.
        /// </summary>
        public static void PushDrawer(PauseMenuDrawer drawer)
        {
            if (PauseMenuTabController.Instance != null)
            {
                PauseMenuTabController.Instance.PushDrawer(drawer);
            }
        }

        /// <summary>
        /// Pops the current submenu, returning to the parent level.
        /// </summary>
        public static void PopDrawer()
        {
            if (PauseMenuTabController.Instance != null)
            {
                PauseMenuTabController.Instance.PopDrawer();
            }
        }

        /// <summary>
        /// Gets the current active drawer, or null if there is no controller.
        /// </summary>
        public static PauseMenuDrawer CurrentDrawer => PauseMenuTabController.Instance?.CurrentDrawer;

        /// <summary>
        /// Adds a square action button inside each player card footer bar.
        /// </summary>
        public static WELLEBEXPlayerAction AddPlayerActionButton(string id, Sprite icon, string tooltip, Action<PlayerController> onClick, string hoverHex = null, string normalHex = null, bool alwaysVisible = false, Func<PlayerController, bool> visibilityPredicate = null)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));

            _playerActions.RemoveAll(a => a.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            // A null or unparsable hex presumably becomes null, which keeps the vanilla color for
            // that state.
            Color? hover = UIUtils.ParseColor(hoverHex);
            Color? normal = UIUtils.ParseColor(normalHex);
            var action = new WELLEBEXPlayerAction(id, icon, tooltip, onClick, hover, normal, alwaysVisible, visibilityPredicate);
            _playerActions.Add(action);
            RefreshPlayerCards();
            return action;
        }

        /// <summary>
        /// Removes a player card action button by ID.
        /// </summary>
        public static bool RemovePlayerActionButton(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            int removed = _playerActions.RemoveAll(a => a.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                RefreshPlayerCards();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Triggered after the player cards have been refreshed.
        /// </summary>
        public static event Action OnPlayerCardsRefreshed;

        /// <summary>
        /// Forces a refresh of all active player cards across all active pause menus.
        /// </summary>
        public static void RefreshPlayerCards()
        {
            // Find all EscapePlayerUI instances
            var allPlayerUIs = Resources.FindObjectsOfTypeAll<EscapePlayerUI>();
            for (int i = 0; i < allPlayerUIs.Length; i++)
            {
                var ui = allPlayerUIs[i];
                // This also filters out the prefab and asset copies that FindObjectsOfTypeAll
                // returns. Cards without the extension component are skipped.
                if (ui != null && ui.gameObject.scene.IsValid())
                {
                    var ext = ui.GetComponent<WELLEBEXPlayerCardExtension>();
                    if (ext != null)
                    {
                        ext.RebuildButtons();
                    }
                }
            }
            OnPlayerCardsRefreshed?.Invoke();
        }

        private static string _customHeaderTitle;
        private static string _customHeaderCounter;
        private static string _customHeaderTitleHex;
        private static string _customHeaderCounterHex;
        private static string _cachedVanillaTitle;
        private static string _cachedVanillaCounter;

        /// <summary>
        /// Sets a custom header for the players section.
        /// </summary>
        public static void SetPlayersHeader(string title = null, string counter = null, string titleHex = null, string counterHex = null)
        {
            _customHeaderTitle = title;
            _customHeaderCounter = counter;
            _customHeaderTitleHex = titleHex;
            _customHeaderCounterHex = counterHex;
            ApplyPlayersHeader();
        }

        /// <summary>
        /// Resets the players header back to standard vanilla text.
        /// </summary>
        public static void ResetPlayersHeader()
        {
            _customHeaderTitle = null;
            _customHeaderCounter = null;
            _customHeaderTitleHex = null;
            _customHeaderCounterHex = null;
            ApplyPlayersHeader();
        }

        /// <summary>
        /// Applies the currently active header properties to the native UI nodes.
        /// </summary>
        public static void ApplyPlayersHeader()
        {
            try
            {
                var canvasGo = GameObject.Find("InGameUICanvas");
                if (canvasGo == null) return;

                var topPanel = canvasGo.transform.Find("pausePanel/Players/Players/Top");
                if (topPanel == null) return;

                var titleTransform = topPanel.Find("ConnectedPlayers");
                var titleText = titleTransform?.GetComponent<TMP_Text>();
                var titleLocalized = titleTransform?.GetComponent<LocalizedTextUI>();

                var counterTransform = topPanel.Find("ConnectedPlayersCountIndicatorText");
                var counterText = counterTransform?.GetComponent<TMP_Text>();

                if (titleText != null)
                {
                    if (_customHeaderTitle != null)
                    {
                        // The title is cached only while the localizer is still enabled, meaning
                        // the text is still the game's own. A second call with a custom title
                        // finds the localizer disabled and keeps the first cached value instead of
                        // caching custom text.
                        if (titleLocalized == null || titleLocalized.enabled)
                        {
                            _cachedVanillaTitle = titleText.text;
                        }

                        // The localizer is disabled so it cannot write its localized string over
                        // the custom title. It is enabled again on reset.
                        if (titleLocalized != null) titleLocalized.enabled = false;

                        if (!string.IsNullOrEmpty(_customHeaderTitleHex))
                        {
                            // A leading '#' is stripped so that both "ff0000" and "#ff0000"
                            // produce a valid TextMeshPro color tag.
                            titleText.text = $"<color=#{_customHeaderTitleHex.TrimStart('#')}>{_customHeaderTitle}</color>";
                        }
                        else
                        {
                            titleText.text = _customHeaderTitle;
                        }
                    }
                    else
                    {
                        // If nothing was cached, the current text stays as it is. Turning the
                        // localizer back on is then the only way the vanilla title comes back.
                        if (!string.IsNullOrEmpty(_cachedVanillaTitle))
                        {
                            titleText.text = _cachedVanillaTitle;
                        }
                        if (titleLocalized != null)
                        {
                            titleLocalized.enabled = true;
                        }
                    }
                }

                if (counterText != null)
                {
                    if (_customHeaderCounter != null)
                    {
                        // The vanilla counter is cached only while it still looks like the game's
                        // own "(n/4)" text. Custom text that doesn't start with "(" is never
                        // cached, so applying the header again doesn't overwrite the saved vanilla
                        // value.
                        if (string.IsNullOrEmpty(_cachedVanillaCounter) || counterText.text.StartsWith("(", StringComparison.Ordinal))
                        {
                            _cachedVanillaCounter = counterText.text;
                        }

                        if (!string.IsNullOrEmpty(_customHeaderCounterHex))
                        {
                            counterText.text = $"<color=#{_customHeaderCounterHex.TrimStart('#')}>{_customHeaderCounter}</color>";
                        }
                        else
                        {
                            counterText.text = _customHeaderCounter;
                        }
                    }
                    else
                    {
                        // When the game reports no players (null or empty list), the count shows
                        // as 1, so the text never reads "(0/4)". Example: three players gives
                        // "(3/4)". Both branches build the same string, so the cached counter only
                        // decides when the cache is refreshed.
                        int playerCount = (PlayerController.AllPlayers != null && PlayerController.AllPlayers.Count > 0) ? PlayerController.AllPlayers.Count : 1;
                        counterText.text = (!string.IsNullOrEmpty(_cachedVanillaCounter) && _cachedVanillaCounter.StartsWith("(", StringComparison.Ordinal)) 
                            ? $"({playerCount}/4)" 
                            : $"({playerCount}/4)";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, because this runs from pause events and
                // public setters.
                Plugin.Log.LogWarning($"[WELLEBEXPauseMenu] Error applying players header: {ex.Message}");
            }
        }

        private static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            if (_coroutineHost != null)
            {
                _coroutineHost.StartCoroutine(InstallWhenReadyRoutine());
            }
        }

        private static MonoBehaviour _coroutineHost;

        public static IEnumerator InstallWhenReadyRoutine()
        {
            // This retries once per frame for up to 120 frames, then gives up quietly. TryInstall
            // returns true once the controller exists, which ends the loop early.
            for (int i = 0; i < 120; i++)
            {
                if (TryInstall())
                {
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Called directly by WELLEBEX hooks when the game's pause status changes.
        /// </summary>
        public static void OnPauseStatusChanged(bool state)
        {
            if (state)
            {
                // TryInstall runs first so the controller exists before the refreshes below use
                // it.
                TryInstall();
                RefreshUI();
                ApplyPlayersHeader();
                RefreshPlayerCards();
            }
            else
            {
                // Game is resuming.
                PauseMenuTabController.Instance?.OnPauseMenuClosed();
            }
        }

        public static bool TryInstall()
        {
            var activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            // The pause menu does not exist in these scenes, so installing is never tried there.
            // An unnamed scene is also skipped.
            if (activeScene.name == "SplashScreen" || activeScene.name == "MainMenu" || string.IsNullOrEmpty(activeScene.name))
            {
                return false;
            }

            var buttonsContainer = FindButtonsContainer();
            if (buttonsContainer == null) return false;

            // If the container already has a controller, the install counts as done. This keeps
            // repeated scene loads and pause events from adding a second controller.
            var existing = buttonsContainer.GetComponent<PauseMenuTabController>();
            if (existing != null) return true;

            // Vanilla container names
            Transform header = buttonsContainer.Find("Header");
            Transform continueBtn = buttonsContainer.Find("ContinueButton");
            Transform inviteBtn = buttonsContainer.Find("InviteButton");
            Transform settingsBtn = buttonsContainer.Find("SettingsButton");
            // Both names are looked up, and whichever is found first is used.
            Transform returnToLobbyBtn = buttonsContainer.Find("ReturnToLobby") ?? buttonsContainer.Find("ReturnToLobbyButton");
            Transform returnToMainMenuBtn = buttonsContainer.Find("ReturnToMainMenu");
            Transform quitBtn = buttonsContainer.Find("QuitButton");

            // Continue, Settings and Quit must be present before installing. The other buttons are
            // passed as null when absent, and the controller has to accept that.
            if (continueBtn == null || settingsBtn == null || quitBtn == null)
            {
                // Vanilla controls not populated yet - wait for the next retry frame
                return false;
            }

            var controller = buttonsContainer.gameObject.AddComponent<PauseMenuTabController>();
            controller.Initialize(
                header != null ? header.gameObject : null,
                continueBtn.gameObject,
                inviteBtn != null ? inviteBtn.gameObject : null,
                settingsBtn.gameObject,
                returnToLobbyBtn != null ? returnToLobbyBtn.gameObject : null,
                returnToMainMenuBtn != null ? returnToMainMenuBtn.gameObject : null,
                quitBtn.gameObject
            );

            Plugin.Log.LogInfo("[WELLEBEXPauseMenu] In-game Pause Menu Tabbed Mode successfully installed!");
            return true;
        }

        private static Transform FindButtonsContainer()
        {
            // 1. Reflect InGameUI pauseMenu field directly (highly accurate)
            if (StaticInstance<InGameUI>.Instance != null)
            {
                try
                {
                    // The private "pauseMenu" field is read by reflection. Any failure, such as
                    // the field being renamed, is swallowed so that the name-based lookups below
                    // still get a chance.
                    var field = typeof(InGameUI).GetField("pauseMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    var pauseMenuGo = field?.GetValue(StaticInstance<InGameUI>.Instance) as UnityEngine.GameObject;
                    if (pauseMenuGo != null)
                    {
                        var container = pauseMenuGo.transform.Find("Buttons/Buttons");
                        if (container != null) return container;
                    }
                }
                catch { }
            }

            // 2. Fallback: Direct Find hierarchy lookup
            var canvasGo = GameObject.Find("InGameUICanvas");
            if (canvasGo != null)
            {
                var container = canvasGo.transform.Find("pausePanel/Buttons/Buttons");
                if (container != null) return container;
            }
            
            // 3. Ultimate fallback by scene hierarchy
            var allGos = Resources.FindObjectsOfTypeAll<UnityEngine.GameObject>();
            foreach (var go in allGos)
            {
                // Only objects in a valid scene are considered, because FindObjectsOfTypeAll also
                // returns prefabs and other assets that belong to no scene. The child check
                // confirms the object is really the pause buttons container.
                if (go.name == "Buttons" && go.transform.parent != null && go.transform.parent.name == "Buttons" && go.scene.IsValid())
                {
                    if (go.transform.Find("ContinueButton") != null && go.transform.Find("QuitButton") != null)
                    {
                        return go.transform;
                    }
                }
            }

            return null;
        }

        public static void Shutdown()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            // Player actions and header settings are not cleared here, so they carry over into a
            // later Initialize.
            _registrations.Clear();
            _coroutineHost = null;
            _initialized = false;
        }
    }

    /// <summary>
    /// Represents a fully dynamic button on the WELLEBEX pause menu's player cards.
    /// </summary>
    public class WELLEBEXPlayerAction
    {
        /// <summary>
        /// Unique key identifying this button.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The square icon image.
        /// </summary>
        public Sprite Icon { get; set; }

        /// <summary>
        /// Tooltip string displayed when hovering over the button.
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Action invoked when the button is clicked, passing the card's PlayerController.
        /// </summary>
        public Action<PlayerController> OnClick { get; set; }

        /// <summary>
        /// Override color on hover (null inherits vanilla colors).
        /// </summary>
        public Color? HoverColor { get; set; }

        /// <summary>
        /// Override color on normal state (null inherits vanilla colors).
        /// </summary>
        public Color? NormalColor { get; set; }

        /// <summary>
        /// If true, the button is shown on all player cards.
        /// </summary>
        public bool AlwaysVisible { get; set; } = false;

        /// <summary>
        /// Optional filtering condition evaluated against a PlayerController.
        /// </summary>
        public Func<PlayerController, bool> VisibilityPredicate { get; set; }

        public WELLEBEXPlayerAction(
            string id,
            Sprite icon,
            string tooltip,
            Action<PlayerController> onClick,
            Color? hoverColor = null,
            Color? normalColor = null,
            bool alwaysVisible = false,
            Func<PlayerController, bool> visibilityPredicate = null)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Icon = icon;
            Tooltip = tooltip;
            OnClick = onClick ?? throw new ArgumentNullException(nameof(onClick));
            HoverColor = hoverColor;
            NormalColor = normalColor;
            AlwaysVisible = alwaysVisible;
            VisibilityPredicate = visibilityPredicate;
        }
    }
}
