/*
 * Keeps a case-insensitive registry of settings panels, each owning a SettingContainer of items,
 * and shows a panel by cloning the scene's "settingsPanel" object under the canvas returned by
 * WELLEBEXSettings.FindCanvas. WELLEBEXPanel is the public face: its static methods register, look
 * up and open panels, and its instance methods pass item building, applying and reverting on to
 * the container. WELLEBEXPanelController keeps the single open panel in static state, builds a
 * clone on first open, wires its apply, revert and close buttons, and hides the clone on close,
 * asking for confirmation first when changes are pending. Clone and button references stay cached
 * on the panel until a scene loads, when the controller clears them so the next open builds a
 * fresh clone. Escape closes the open panel unless a popup is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WELLEBEX.Popups;
using WELLEBEX.Settings;

namespace WELLEBEX.Panels
{
    /// <summary>
    /// A data-driven settings/options panel that clones the vanilla "settingsPanel" hierarchy,
    /// populates it with WELLEBEX settings items, and exposes a clean API for building your mod's
    /// own configuration UI inside the main pause menu.
    /// </summary>
    public class WELLEBEXPanel
    {
        /// <summary>Gets read-only dictionary of all registered WELLEBEX panels by ID.</summary>
        public static IReadOnlyDictionary<string, WELLEBEXPanel> Registry => _registry;
        /// <summary>
        /// Keys are compared ordinally and without case, so "Audio" and "audio" name the same panel
        /// in Register, Get and Unregister.
        /// </summary>
        private static readonly Dictionary<string, WELLEBEXPanel> _registry = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Gets the currently active/open panel.</summary>
        public static WELLEBEXPanel CurrentOpenPanel => WELLEBEXPanelController.CurrentOpenPanel;

        // ── Public API ───────────────────────────────────────────────────────

        /// <summary>Unique ID for this panel.</summary>
        public string Id { get; }

        /// <summary>Display title shown in the panel header.</summary>
        public string Title { get; set; }

        /// <summary>Setting items managed by this panel.</summary>
        public IReadOnlyList<ISettingItem> Items => Container.Items;

        /// <summary>Gets whether there are pending unsaved setting changes.</summary>
        public bool HasPendingChanges => Container.HasPendingChanges;

        /// <summary>Called when the panel is opened.</summary>
        public Action OnOpened { get; set; }

        /// <summary>Called when the panel is closed.</summary>
        public Action OnClosed { get; set; }

        /// <summary>Called when pending changes are successfully applied.</summary>
        public Action OnApplied { get; set; }

        /// <summary>If true, shows an optional Revert button to revert pending settings.</summary>
        public bool ShowRevertButton { get; set; } = false;

        /// <summary>
        /// Set by BuildClonedPanel on first open and reset to null by Unregister and by the
        /// controller on every scene load, which makes the next open build a new clone.
        /// </summary>
        public GameObject ClonedObject { get; internal set; }
        /// <summary>
        /// Found in the clone as the first button outside the item content whose name contains
        /// "apply"; null before the first open or when no such button exists.
        /// </summary>
        public Button ApplyButton { get; internal set; }
        /// <summary>
        /// The clone's back or close button, or failing that its first other button outside the
        /// item content; its click runs ClosePanel.
        /// </summary>
        public Button CloseButton { get; internal set; }
        /// <summary>
        /// Created only when ShowRevertButton is true at the moment the clone is built and an apply
        /// button was found; changing ShowRevertButton later does not touch an existing clone.
        /// </summary>
        public Button RevertButton { get; internal set; }
        /// <summary>
        /// The clone's header text chosen by BuildClonedPanel; it is written once at build time, so
        /// setting Title afterwards does not change it.
        /// </summary>
        public TMP_Text TitleText { get; internal set; }
        // The OnItemAdded handler of the current clone, taken off when the next clone is built.
        internal Action<ISettingItem> ItemAddedHandler;

        /// <summary>
        /// Gets the configuration container holding and publishing settings for this panel.
        /// Settings changes are applied / reverted when Apply / Revert is clicked by the user.
        /// </summary>
        public SettingContainer Container { get; } = new();

        /// <summary>
        /// Creates a new settings panel.
        /// </summary>
        /// <param name="id">Unique ID for this panel.</param>
        /// <param name="title">Display title to show in the settings panel header.</param>
        public WELLEBEXPanel(string id, string title)
        {
            // A null id throws, while a null title is stored as an empty string.
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Title = title ?? string.Empty;
            // Subscribed once per panel for its whole lifetime; each change the container reports
            // enables the Apply and Revert buttons of the current clone, if one exists.
            Container.OnChangesMade += OnContainerChangesMade;
        }

        private void OnContainerChangesMade()
        {
            // The buttons are null before the first open and after a scene load, so changes can be
            // reported while no clone exists; OpenPanel later sets interactable from
            // HasPendingChanges.
            if (ApplyButton != null)
            {
                ApplyButton.interactable = true;
            }
            if (RevertButton != null)
            {
                RevertButton.interactable = true;
            }
        }

        /// <summary>
        /// Notifies the panel that changes have been applied to one or more setting items.
        /// Enables the Apply / Revert buttons if currently visible.
        /// </summary>
        public void NotifyChangesMade()
        {
            // Only passes the call to the container, which owns the pending-change state that
            // HasPendingChanges reads.
            Container.NotifyChangesMade();
        }

        // ─────────────────────────────────────────────────────────────────────
        // Static API
        // ─────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Initializes the panel controller. Safe to call multiple times.
        /// </summary>
        public static void Initialize(MonoBehaviour host)
        {
            // Repeat calls are harmless because the controller returns early once an Instance
            // exists.
            WELLEBEXPanelController.EnsureInitialized(host);
        }

        /// <summary>
        /// Registers a new settings panel under a unique ID.
        /// If a panel with the same ID exists, returns the existing panel.
        /// </summary>
        public static WELLEBEXPanel Register(string id, string title)
        {
            // Null and empty ids both throw here, whereas Get and Unregister return null or false
            // for them.
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));

            // Re-registering an id keeps the existing panel with its items and clone and only
            // replaces Title; an already built clone keeps its old header text.
            if (_registry.TryGetValue(id, out var existing))
            {
                existing.Title = title;
                return existing;
            }

            // The constructor is the only place that subscribes to Container.OnChangesMade, so
            // each registered id has exactly one such subscription.
            var panel = new WELLEBEXPanel(id, title);
            _registry[id] = panel;
            return panel;
        }

        /// <summary>
        /// Gets a panel by its ID, or null if not found.
        /// </summary>
        public static WELLEBEXPanel Get(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            _registry.TryGetValue(id, out var panel);
            return panel;
        }

        /// <summary>
        /// Unregisters and destroys a panel.
        /// </summary>
        public static bool Unregister(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (_registry.TryGetValue(id, out var panel))
            {
                // Close goes through ClosePanel, so pending changes bring up a confirmation and an
                // open popup stops the hide; the removal below runs in every case.
                if (CurrentOpenPanel == panel)
                {
                    panel.Close();
                }
                
                // Destroy cloned object
                if (panel.ClonedObject != null)
                {
                    // Unity's Destroy takes effect at the end of the frame, so the reference is
                    // cleared at once to make later checks see no clone.
                    UnityEngine.Object.Destroy(panel.ClonedObject);
                    panel.ClonedObject = null;
                }

                _registry.Remove(id);
                return true;
            }
            return false;
        }

        // ── Open / close wrappers ────────────────────────────────────────────

        /// <summary>Opens the panel with the specified ID.</summary>
        public static void Open(string id)
        {
            var panel = Get(id);
            if (panel == null)
            {
                // An unknown id is logged and ignored, whereas the overload taking a panel throws
                // on null.
                Plugin.Log.LogError($"[WELLEBEXPanel] Cannot open panel '{id}': not registered.");
                return;
            }
            panel.Open();
        }

        /// <summary>Opens the specified panel.</summary>
        public static void Open(WELLEBEXPanel panel)
        {
            if (panel == null) throw new ArgumentNullException(nameof(panel));
            panel.Open();
        }

        /// <summary>Closes the currently open panel (if any).</summary>
        public static void CloseCurrent()
        {
            // The controller holds one open-panel slot, so at most one panel is open, and
            // CloseActive and CloseAll come down to this same call.
            CurrentOpenPanel?.Close();
        }

        /// <summary>Closes the active panel (if any).</summary>
        public static void CloseActive()
        {
            CloseCurrent();
        }

        /// <summary>Closes all active panels.</summary>
        public static void CloseAll()
        {
            CloseCurrent();
        }

        // ─────────────────────────────────────────────────────────────────────
        // Instance open / close helpers
        // ─────────────────────────────────────────────────────────────────────

        public void Open()
        {
            // All opening goes through the controller, which owns the open-panel slot and builds
            // the clone when needed.
            WELLEBEXPanelController.OpenPanel(this);
        }

        public void Close()
        {
            // The panel may stay open: the controller ignores the call while a popup is showing
            // and asks before discarding pending changes.
            WELLEBEXPanelController.ClosePanel(this);
        }

        // ─────────────────────────────────────────────────────────────────────
        // Apply / Revert
        // ─────────────────────────────────────────────────────────────────────

        public void Apply()
        {
            // Pending values are committed first, then both buttons are disabled and their pressed
            // look cleared; OnApplied runs last, after the container has applied.
            Container.ApplyPending();
            if (ApplyButton != null)
            {
                ApplyButton.interactable = false;
                ResetButtonVisuals(ApplyButton);
            }
            if (RevertButton != null)
            {
                RevertButton.interactable = false;
                ResetButtonVisuals(RevertButton);
            }
            OnApplied?.Invoke();
        }

        public void Revert()
        {
            // Resets the buttons like Apply but raises no OnApplied; the discard path of
            // ClosePanel calls this before hiding the panel.
            Container.RevertPending();
            if (ApplyButton != null)
            {
                ApplyButton.interactable = false;
                ResetButtonVisuals(ApplyButton);
            }
            if (RevertButton != null)
            {
                RevertButton.interactable = false;
                ResetButtonVisuals(RevertButton);
            }
        }

        internal static void ResetButtonVisuals(Button button)
        {
            if (button == null) return;
            // Force transition to Normal state to clear Pressed/Selected colors
            var anim = button.GetComponent<UnityEngine.Animator>();
            if (anim != null && anim.runtimeAnimatorController != null)
            {
                // Cross-fades animator layer 0 to a state named "Exit" over 0.05 seconds, and only
                // when the button has an Animator with a controller.
                anim.CrossFadeInFixedTime("Exit", 0.05f, 0);
            }
            // Deselect button if currently selected
            if (UnityEngine.EventSystems.EventSystem.current != null && 
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == button.gameObject)
            {
                // Clears the EventSystem selection only when this button holds it, so a selection
                // on some other object is left alone.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            }
        }

        // ─────────────────────────────────────────────────────────────────────
        // RefreshUI
        // ─────────────────────────────────────────────────────────────────────

        public void RefreshUI()
        {
            // OpenPanel calls this on every open, including when it reuses a cached clone.
            Container.RefreshUI();
        }

        // ─────────────────────────────────────────────────────────────────────
        // Item-builder wrappers (stays inside panel context)
        // ─────────────────────────────────────────────────────────────────────

        public void AddItem(ISettingItem item) => Container.AddItem(item);

        /// <summary>
        /// These builders all pass through to the container; items that exist when the clone is
        /// built are instantiated then, and later ones reach the clone through the OnItemAdded
        /// handler set up in BuildClonedPanel.
        /// </summary>
        public ToggleSettingItem AddToggle(
            string id,
            string label,
            bool defaultValue,
            Action<bool> onApply = null,
            Action<bool> onChanged = null) =>
            Container.AddToggle(id, label, defaultValue, onApply, onChanged);

        public SliderSettingItem AddSlider(
            string id,
            string label,
            float minValue,
            float maxValue,
            float defaultValue,
            bool wholeNumbers = false,
            Func<float, string> valueFormatter = null,
            Action<float> onApply = null,
            Action<float> onChanged = null) =>
            Container.AddSlider(id, label, minValue, maxValue, defaultValue, wholeNumbers, valueFormatter, onApply, onChanged);

        public DropdownSettingItem AddDropdown(
            string id,
            string label,
            IList<string> options,
            int defaultIndex = 0,
            Action<int> onApply = null,
            Action<int> onChanged = null) =>
            Container.AddDropdown(id, label, options, defaultIndex, onApply, onChanged);

        public DropdownSettingItem AddDropdown<TEnum>(
            string id,
            string label,
            TEnum defaultValue = default,
            Action<TEnum> onApply = null,
            Action<TEnum> onChanged = null)
            where TEnum : struct, Enum =>
            Container.AddDropdown(id, label, defaultValue, onApply, onChanged);

        public HeaderSettingItem AddHeader(string title) => Container.AddHeader(title);
        public HeaderSettingItem AddHeader(string title, Color color) => Container.AddHeader(title, color);
        public HeaderSettingItem AddHeader(string title, string hexColor) => Container.AddHeader(title, hexColor);

        public HeaderSettingItem AddHeader(
            string id,
            string title,
            Color? color = null,
            TMP_FontAsset font = null,
            float? fontSize = null,
            FontStyles? fontStyle = null,
            float? height = null) =>
            Container.AddHeader(id, title, color, font, fontSize, fontStyle, height);

        public HeaderSettingItem AddHeader(string id, string title, string hexColor) =>
            Container.AddHeader(id, title, hexColor);

        public TextSettingItem AddCategory(string title) => Container.AddCategory(title);
        public TextSettingItem AddCategory(string title, Color color) => Container.AddCategory(title, color);
        public TextSettingItem AddCategory(string title, string hexColor) => Container.AddCategory(title, hexColor);
        
        public TextSettingItem AddCategory(
            string id,
            string title,
            Color? color = null,
            TMP_FontAsset font = null,
            float? fontSize = null,
            FontStyles? fontStyle = null,
            float? height = null) =>
            Container.AddCategory(id, title, color, font, fontSize, fontStyle, height);

        public TextSettingItem AddCategory(string id, string title, string hexColor) =>
            Container.AddCategory(id, title, hexColor);

        public TextSettingItem AddText(string text) => Container.AddText(text);
        public TextSettingItem AddText(string text, Color color) => Container.AddText(text, color);
        public TextSettingItem AddText(string text, string hexColor) => Container.AddText(text, hexColor);

        public TextSettingItem AddText(
            string id,
            string text,
            Color? color = null,
            TMP_FontAsset font = null,
            float? fontSize = null,
            FontStyles? fontStyle = null,
            TextAlignmentOptions? alignment = null,
            float? height = null) =>
            Container.AddText(id, text, color, font, fontSize, fontStyle, alignment, height);

        public TextSettingItem AddText(string id, string text, string hexColor) =>
            Container.AddText(id, text, hexColor);

        /// <summary>
        /// AddSpace and AddSpacer both default to a height of 15 and pass straight to the
        /// container.
        /// </summary>
        public SpaceSettingItem AddSpace(float height = 15f) => Container.AddSpace(height);
        public SpaceSettingItem AddSpacer(float height = 15f) => Container.AddSpacer(height);
        /// <summary>
        /// The id is optional and passed on as given, null included.
        /// </summary>
        public DividerSettingItem AddDivider(string id = null) => Container.AddDivider(id);

        public ButtonSettingItem AddButton(string id, string label, string buttonText, Action onClick) =>
            Container.AddButton(id, label, buttonText, onClick);

        public ButtonSettingItem AddButton(
            string id,
            string label,
            string buttonText,
            Action onClick,
            float? width = null,
            float? height = null,
            ButtonAlignment alignment = ButtonAlignment.Right,
            string buttonHex = null,
            string textHex = null,
            float? fontSize = null,
            bool squishTextToFit = true) =>
            Container.AddButton(id, label, buttonText, onClick, width, height, alignment, buttonHex, textHex, fontSize, squishTextToFit);

        public ButtonSettingItem AddButton(ButtonSettingItem item) =>
            Container.AddButton(item);
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Controller Component managing open/close logic & clone lifecycle
    // ─────────────────────────────────────────────────────────────────────────

    public class WELLEBEXPanelController : MonoBehaviour
    {
        public static WELLEBEXPanelController Instance { get; private set; }
        public static WELLEBEXPanel CurrentOpenPanel { get; private set; }
        /// <summary>
        /// Frame number of the last Escape press that was used on a panel, -1 before any; other
        /// code can compare it with Time.frameCount to see whether Escape was already taken this
        /// frame.
        /// </summary>
        public static int LastEscConsumedFrame { get; internal set; } = -1;

        public static void EnsureInitialized(MonoBehaviour host)
        {
            // Returns when any instance exists, whether it came from an earlier call or from
            // Awake.
            if (Instance != null) return;
            // With a host, the component goes on the host's own object, which DontDestroyOnLoad
            // then keeps across scene loads; without one, a new object is made.
            var go = host != null ? host.gameObject : new GameObject("WELLEBEXPanelController");
            // AddComponent on an active object runs Awake at once, which sets Instance and
            // subscribes to sceneLoaded before this line stores the same component.
            Instance = go.GetComponent<WELLEBEXPanelController>() ?? go.AddComponent<WELLEBEXPanelController>();
            DontDestroyOnLoad(Instance.gameObject);
        }

        private void Awake()
        {
            // The first controller to wake becomes the instance and is the only one subscribed to
            // sceneLoaded.
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                SceneManager.sceneLoaded += OnSceneLoaded;
            }
            else if (Instance != this)
            {
                // Destroy(this) removes only the extra component; its GameObject and any other
                // components stay.
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                // Only the instance unsubscribes, matching the single subscription made in Awake.
                SceneManager.sceneLoaded -= OnSceneLoaded;
                Instance = null;
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Reset local clones on scene transition as the canvas is scene-bound and destroyed
            CurrentOpenPanel = null;
            // References are cleared, not destroyed, so the next OpenPanel builds a fresh clone
            // for each panel; OnClosed is not raised for a panel that was open, and its old
            // ItemAddedHandler finds ClonedObject null and does nothing until the next build
            // replaces it.
            foreach (var panel in WELLEBEXPanel.Registry.Values)
            {
                panel.ClonedObject = null;
                panel.ApplyButton = null;
                panel.CloseButton = null;
                panel.RevertButton = null;
                panel.TitleText = null;
            }
        }

        private void Update()
        {
            // Close panel when Escape is pressed
            if (CurrentOpenPanel != null && Input.GetKeyDown(KeyCode.Escape))
            {
                // While a popup is showing, Escape is left to the popup and the panel stays open.
                if (InitUI.PopupManager != null && InitUI.PopupManager.GetPopupCount > 0)
                {
                    return;
                }
                // Stamped before closing, and kept even when ClosePanel then shows a discard
                // prompt instead of hiding.
                LastEscConsumedFrame = Time.frameCount;
                ClosePanel(CurrentOpenPanel);
            }
        }

        public static void OpenPanel(WELLEBEXPanel panel)
        {
            if (panel == null) throw new ArgumentNullException(nameof(panel));
            // Opening the panel that is already open returns before RefreshUI and OnOpened, so
            // repeated calls have no effect.
            if (ReferenceEquals(CurrentOpenPanel, panel)) return;

            // Close active panel first
            if (CurrentOpenPanel != null)
            {
                // The previous panel is hidden directly, which skips ClosePanel's discard prompt,
                // so its changes stay pending; this runs before the canvas lookup, so a failed
                // lookup below leaves no panel open.
                HidePanel(CurrentOpenPanel);
            }

            // Find Pause Menu InGameUICanvas
            var canvas = WELLEBEXSettings.FindCanvas();
            if (canvas == null)
            {
                Plugin.Log.LogError("[WELLEBEXPanel] Cannot open panel: InGameUICanvas could not be found in active scene.");
                return;
            }

            // Find existing vanilla settingsPanel
            var vanillaSettingsPanel = canvas.transform.Find("settingsPanel");
            if (vanillaSettingsPanel == null)
            {
                // Fallback search by name, ignoring case, over the canvas's direct children only.
                foreach (Transform child in canvas.transform)
                {
                    if (child.name.Equals("settingsPanel", StringComparison.OrdinalIgnoreCase))
                    {
                        vanillaSettingsPanel = child;
                        break;
                    }
                }
            }

            if (vanillaSettingsPanel == null)
            {
                Plugin.Log.LogError("[WELLEBEXPanel] Cannot open panel: vanilla 'settingsPanel' template was not found under InGameUICanvas.");
                return;
            }

            if (vanillaSettingsPanel.gameObject.activeSelf)
            {
                // The vanilla panel stays in the hierarchy as the clone source and position
                // reference, but is hidden so only the clone shows.
                vanillaSettingsPanel.gameObject.SetActive(false);
            }

            // Clone panel if it isn't already
            if (panel.ClonedObject == null)
            {
                // Builds only on first open or after Unregister or a scene load cleared the
                // reference; otherwise the cached clone with its items and buttons is reused.
                BuildClonedPanel(panel, canvas, vanillaSettingsPanel);
            }

            if (panel.ClonedObject == null)
            {
                Plugin.Log.LogError($"[WELLEBEXPanel] Failed to clone settings panel for '{panel.Id}'.");
                return;
            }

            panel.RefreshUI();

            // Button state is recomputed from the container on each open, because changes may have
            // been reported while the panel was hidden.
            if (panel.ApplyButton != null)
            {
                panel.ApplyButton.interactable = panel.HasPendingChanges;
                if (!panel.HasPendingChanges)
                {
                    WELLEBEXPanel.ResetButtonVisuals(panel.ApplyButton);
                }
            }
            if (panel.RevertButton != null)
            {
                panel.RevertButton.interactable = panel.HasPendingChanges;
                if (!panel.HasPendingChanges)
                {
                    WELLEBEXPanel.ResetButtonVisuals(panel.RevertButton);
                }
            }

            // Open the cloned panel
            panel.ClonedObject.SetActive(true);

            // Move cloned panel visually after the hidden vanilla panel in canvas hierarchy
            int vanillaIndex = vanillaSettingsPanel.GetSiblingIndex();
            // Later siblings draw on top in Unity UI, so placing the clone right after the vanilla
            // panel draws it above that panel; with the vanilla panel at index 3, the clone moves
            // to index 4.
            panel.ClonedObject.transform.SetSiblingIndex(vanillaIndex + 1);

            // Set only after every step above has succeeded; an early return leaves the slot null.
            CurrentOpenPanel = panel;

            // Select the first setting item if possible to bypass mouse cursor hover requirement
            var firstSelectable = panel.ClonedObject.GetComponentInChildren<Selectable>();
            // Picks the first active Selectable under the clone in hierarchy order, if any exists.
            firstSelectable?.Select();

            panel.OnOpened?.Invoke();
        }

        public static void ClosePanel(WELLEBEXPanel panel)
        {
            if (panel == null) return;

            // Mark Escape as consumed this frame
            if (UnityEngine.Input.GetKey(KeyCode.Escape) || UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                // A held or just pressed Escape is stamped even when the close is refused below,
                // so that press counts as used.
                LastEscConsumedFrame = UnityEngine.Time.frameCount;
            }

            // Prevent closing if a modal popup (like escape popup) is currently active
            if (InitUI.PopupManager != null && InitUI.PopupManager.GetPopupCount > 0)
            {
                // Returning leaves the clone shown and CurrentOpenPanel unchanged.
                return;
            }

            if (panel.HasPendingChanges)
            {
                // Nothing is hidden yet; only the confirm callback reverts the changes and hides
                // the panel, so until it runs the panel stays open and current.
                WELLEBEXPopup.ShowConfirmation(
                    "DISCARD CHANGES",
                    "You have unsaved changes. Are you sure you want to discard them?",
                    "Discard",
                    "Cancel",
                    () =>
                    {
                        panel.Revert();
                        HidePanel(panel);
                    },
                    null,
                    "#FF5252",
                    null,
                    null,
                    null,
                    null,
                    null,
                    true,
                    null,
                    null,
                    true,
                    true,
                    WELLEBEX.Popups.PopupChoice.Secondary
                );
                return;
            }

            // Without pending changes the panel hides at once, with no prompt.
            HidePanel(panel);
        }

        private static void HidePanel(WELLEBEXPanel panel)
        {
            if (panel.ClonedObject != null)
            {
                // Deactivated rather than destroyed, so the clone and its items are reused on the
                // next open.
                panel.ClonedObject.SetActive(false);
            }

            if (ReferenceEquals(CurrentOpenPanel, panel))
            {
                // The slot is cleared only when it holds this panel, so hiding some other panel
                // leaves the open one in place.
                CurrentOpenPanel = null;
            }

            // Raised on every hide, including when OpenPanel switches from one panel to another.
            panel.OnClosed?.Invoke();
        }

        private static void BuildClonedPanel(WELLEBEXPanel panel, GameObject canvas, Transform vanillaSettingsPanel)
        {
            // 1. Instantiate clone
            var cloned = UnityEngine.Object.Instantiate(vanillaSettingsPanel.gameObject, canvas.transform, false);
            // For id "audio" the clone is named "WELLEBEX_Panel_audio".
            cloned.name = "WELLEBEX_Panel_" + panel.Id;
            // Stored at once, so OpenPanel sees a clone even when the content, title or buttons
            // are not found below.
            panel.ClonedObject = cloned;

            // 2. Discover vanilla templates from original settings panel
            var vanillaContent = vanillaSettingsPanel.Find("Panel/Scroll View/Viewport/Content");
            // Templates are read from the vanilla panel's content, not from the clone's, whose
            // children are destroyed below.
            var templates = SettingsTemplates.Discover(vanillaContent, canvas.transform);

            // 3. Locate Content on cloned panel and clear leftover vanilla items
            var clonedContent = cloned.transform.Find("Panel/Scroll View/Viewport/Content");
            // Fallback: the first Transform named "Content" whose parent is named "Viewport",
            // inactive ones included.
            if (clonedContent == null)
            {
                // Search recursively for Content
                foreach (var t in cloned.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name.Equals("Content", StringComparison.OrdinalIgnoreCase) &&
                        t.parent != null && t.parent.name.Equals("Viewport", StringComparison.OrdinalIgnoreCase))
                    {
                        clonedContent = t;
                        break;
                    }
                }
            }

            if (clonedContent != null)
            {
                // Removes every copied vanilla child so that only this panel's items fill the
                // content.
                for (int i = clonedContent.childCount - 1; i >= 0; i--)
                {
                    UnityEngine.Object.Destroy(clonedContent.GetChild(i).gameObject);
                }

                // Instantiate settings items into the WELLEBEX panel
                foreach (var item in panel.Items)
                {
                    // Items added before the first open are instantiated here, in registration
                    // order.
                    item.Instantiate(clonedContent, templates);
                }

                // Subscribe to dynamically added items (including custom native scripts like virtual joysticks)
                panel.Container.OnItemAdded -= panel.ItemAddedHandler;
                panel.ItemAddedHandler = (newItem) =>
                {
                    if (panel.ClonedObject != null)
                    {
                        var content = panel.ClonedObject.transform.Find("Panel/Scroll View/Viewport/Content");
                        // Content is looked up by the fixed path on each call, and the item is
                        // skipped when Content already has a child named with its Id.
                        if (content != null && content.Find(newItem.Id) == null)
                        {
                            newItem.Instantiate(content, templates);
                        }
                    }
                };
                panel.Container.OnItemAdded += panel.ItemAddedHandler;
            }

            // 4. Update title on Header (prefer label under Panel/, not Content)
            var allTexts = cloned.GetComponentsInChildren<TextMeshProUGUI>(true);
            // Takes the first TextMeshProUGUI outside Content whose object name contains "title"
            // or "header", or whose text contains "setting", ignoring case; when no Content was
            // found, the first text in the clone is taken.
            var titleText = allTexts.FirstOrDefault(t =>
                clonedContent == null ||
                (!t.transform.IsChildOf(clonedContent) &&
                 (t.gameObject.name.IndexOf("title", StringComparison.OrdinalIgnoreCase) >= 0 ||
                  t.gameObject.name.IndexOf("header", StringComparison.OrdinalIgnoreCase) >= 0 ||
                  t.text.IndexOf("setting", StringComparison.OrdinalIgnoreCase) >= 0)));

            if (titleText == null)
            {
                var panelRoot = cloned.transform.Find("Panel");
                if (panelRoot != null)
                {
                    // Fallback: the first text anywhere under "Panel" that is not inside Content.
                    titleText = panelRoot.GetComponentsInChildren<TextMeshProUGUI>(true)
                        .FirstOrDefault(t => clonedContent == null || !t.transform.IsChildOf(clonedContent));
                }
            }

            if (titleText != null)
            {
                var localized = titleText.GetComponent<LocalizedTextUI>();
                if (localized != null) UnityEngine.Object.Destroy(localized);
                // The clone's LocalizedTextUI is destroyed before the title is written
                // upper-cased, so "Audio Mixer" is shown as "AUDIO MIXER".
                titleText.text = panel.Title.ToUpperInvariant();
                panel.TitleText = titleText;
            }

            // 5. Find action buttons and wire them
            var buttons = cloned.GetComponentsInChildren<Button>(true)
                                .Where(b => clonedContent == null || !b.transform.IsChildOf(clonedContent))
                                .ToList();
            
            var applyBtn = buttons.FirstOrDefault(b => b.name.IndexOf("apply", StringComparison.OrdinalIgnoreCase) >= 0);
            if (applyBtn != null)
            {
                panel.ApplyButton = applyBtn;
                // Replacing onClick with a new event drops the listeners copied from the vanilla
                // button, so a click only runs panel.Apply.
                applyBtn.onClick = new Button.ButtonClickedEvent();
                applyBtn.onClick.AddListener(() =>
                {
                    panel.Apply();
                });
                applyBtn.interactable = panel.HasPendingChanges;

                // Optionally create Revert button
                if (panel.ShowRevertButton)
                {
                    // The revert button is a copy of the apply button placed right after it under
                    // the same parent; with apply at index 2, revert goes to index 3.
                    var revertBtnGo = UnityEngine.Object.Instantiate(applyBtn.gameObject, applyBtn.transform.parent, false);
                    revertBtnGo.name = "RevertButton";
                    revertBtnGo.transform.SetSiblingIndex(applyBtn.transform.GetSiblingIndex() + 1);
                    
                    var revertBtn = revertBtnGo.GetComponent<Button>();
                    panel.RevertButton = revertBtn;
                    // The copy carries the apply listener, so its event is replaced to leave only
                    // Revert.
                    revertBtn.onClick = new Button.ButtonClickedEvent();
                    revertBtn.onClick.AddListener(() =>
                    {
                        panel.Revert();
                    });
                    revertBtn.interactable = panel.HasPendingChanges;

                    // Rename label
                    var revertText = revertBtnGo.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (revertText != null)
                    {
                        var localized = revertText.GetComponent<LocalizedTextUI>();
                        if (localized != null) UnityEngine.Object.Destroy(localized);
                        // The copied label loses its LocalizedTextUI and reads "REVERT".
                        revertText.text = "REVERT";
                    }
                }
            }

            // The button list was taken before the revert copy was made, so the revert button is
            // never picked as the close button.
            var backBtn = buttons.FirstOrDefault(b => b != applyBtn &&
                (b.name.IndexOf("back", StringComparison.OrdinalIgnoreCase) >= 0 ||
                 b.name.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0));
            
            if (backBtn == null)
            {
                // Without a name match, the first other button outside the content becomes the
                // close button.
                backBtn = buttons.FirstOrDefault(b => b != applyBtn);
            }

            if (backBtn != null)
            {
                panel.CloseButton = backBtn;
                backBtn.onClick = new Button.ButtonClickedEvent();
                backBtn.onClick.AddListener(() =>
                {
                    // The close button goes through ClosePanel, so the popup check and the discard
                    // prompt apply to it as well.
                    ClosePanel(panel);
                });
            }
        }
    }
}
