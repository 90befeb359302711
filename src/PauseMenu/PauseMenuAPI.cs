using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// One registerable button inside a Drawer.
    /// </summary>
    public class PauseMenuButtonRegistration
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public Action OnClick { get; set; }
        public int Priority { get; set; } = 0;
        public Func<bool> VisibilityCondition { get; set; }
        public bool Interactable { get; set; } = true;

        /// <summary>
        /// Constructs a new button registration with required properties.
        /// </summary>
        public PauseMenuButtonRegistration(string id, string label, Action onClick, int priority = 0)
        {
            // Only null is rejected here. Empty strings pass.
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Label = label ?? throw new ArgumentNullException(nameof(label));
            OnClick = onClick ?? throw new ArgumentNullException(nameof(onClick));
            Priority = priority;
        }

        /// <summary>
        /// Evaluates the visibility condition; visible when no condition is set.
        /// </summary>
        public bool IsVisible => VisibilityCondition == null || VisibilityCondition();
    }

    /// <summary>
    /// Represents one logical menu drawer inside the Pause Menu Tabbed layout.
    /// </summary>
    public class PauseMenuDrawer
    {
        private readonly List<PauseMenuButtonRegistration> _buttons = new List<PauseMenuButtonRegistration>();
        private PauseMenuRightPanel _rightPanel;
        public string Id { get; }
        public string Title { get; set; }
        public string BreadcrumbHex { get; set; }
        public PauseMenuDrawer Parent { get; internal set; }

        /// <summary>
        /// The screen instance that owns this drawer (for decoupled architecture).
        /// </summary>
        internal WELLEBEX.Screens.WELLEBEXScreen OwningScreen { get; set; }

        /// <summary>
        /// Readonly view of registered buttons.
        /// </summary>
        public IReadOnlyList<PauseMenuButtonRegistration> Buttons => _buttons.AsReadOnly();
        /// <summary>
        /// Reading this property creates the panel, and its header defaults to the upper-cased
        /// drawer title. Merely reading it therefore makes HasRightPanel true whenever Title is
        /// non-empty.
        /// </summary>
        public PauseMenuRightPanel RightPanel => _rightPanel ?? (_rightPanel = new PauseMenuRightPanel(this));
        public bool HasRightPanel => _rightPanel != null && _rightPanel.HasContent;

        public bool Paginated { get; set; } = true;

        /// <summary>
        /// Constructs a new drawer section for the Tabbed Pause Menu layout.
        /// </summary>
        public PauseMenuDrawer(string id, string title, bool paginated = true, string breadcrumbHex = null)
        {
            // Only null is rejected. An empty title is allowed and leaves the default panel header
            // empty.
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Paginated = paginated;
            BreadcrumbHex = breadcrumbHex;
        }

        /// <summary>
        /// Registers a button into this drawer. A button with the same ID (case-insensitive) replaces the
        /// earlier registration. For non-Paginated drawers a warning is logged once 6 buttons are already registered.
        /// </summary>
        public PauseMenuButtonRegistration AddButton(string id, string label, Action onClick, int priority = 0)
        {
            // Empty strings are rejected here as well, with ArgumentNullException, although the
            // registration constructor accepts them.
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new ArgumentNullException(nameof(label));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));

            // An existing button with the same ID (case-insensitive) is dropped first, so a
            // replacement does not count toward the limit below. The re-added button moves to the
            // end of the list, which changes its place among buttons of equal priority.
            _buttons.RemoveAll(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

            // The count is taken before adding, so the warning fires on the 7th distinct button
            // and every one after it. The button is still added.
            if (!Paginated && _buttons.Count >= 6)
            {
                Plugin.Log.LogWarning($"[WELLEBEXPauseMenu] Drawer '{Id}' has Paginated=false but already contains {_buttons.Count} buttons. Only the first 6 buttons will be displayed.");
            }

            var registration = new PauseMenuButtonRegistration(id, label, onClick, priority);
            _buttons.Add(registration);
            
            NotifyDrawerModified();
            return registration;
        }

        /// <summary>
        /// Registers a full registration object directly.
        /// </summary>
        public void AddButton(PauseMenuButtonRegistration registration)
        {
            if (registration == null) throw new ArgumentNullException(nameof(registration));
            // This overload skips the empty-string checks and the 6-button warning. The
            // registration constructor still enforces non-null id, label and onClick.
            _buttons.RemoveAll(b => b.Id.Equals(registration.Id, StringComparison.OrdinalIgnoreCase));
            _buttons.Add(registration);
            NotifyDrawerModified();
        }

        /// <summary>
        /// Removes a registered button from this drawer safely.
        /// </summary>
        public bool RemoveButton(string id)
        {
            // A null or empty id removes nothing and triggers no refresh.
            if (string.IsNullOrEmpty(id)) return false;
            int removed = _buttons.RemoveAll(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                NotifyDrawerModified();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Screen-owned drawers refresh only their own screen. Other drawers trigger the global
        /// pause menu refresh. Every add or remove refreshes, so bulk registration refreshes once
        /// per call.
        /// </summary>
        private void NotifyDrawerModified()
        {
            if (OwningScreen != null)
            {
                WELLEBEX.Screens.WELLEBEXScreenController.RefreshIfOpen(OwningScreen);
            }
            else
            {
                // Automatically trigger a refresh if this drawer's content is currently rendered.
                WELLEBEXPauseMenu.RefreshUI();
            }
        }

        /// <summary>
        /// Returns visible buttons sorted by priority, ready for rendering.
        /// </summary>
        public List<PauseMenuButtonRegistration> GetSortedButtons()
        {
            // OrderBy is stable: lower Priority comes first, and equal priorities keep
            // registration order. Priorities 10, 0, 0 render as the two 0s in the order they were
            // added, then 10. VisibilityCondition runs again on every call.
            return _buttons
                .Where(b => b.IsVisible)
                .OrderBy(b => b.Priority)
                .ToList();
        }

        public PauseMenuDrawer AddSubmenu(string id, string label, bool paginated = true, int priority = 0, string breadcrumbHex = null)
        {
            // OwningScreen is copied from the parent now. Setting it on the parent later does not
            // reach this submenu.
            var subDrawer = new PauseMenuDrawer(id, label, paginated, breadcrumbHex)
            {
                Parent = this,
                OwningScreen = this.OwningScreen
            };

            // The entry button reuses the submenu ID. A later AddButton with that ID replaces the
            // entry, and the submenu can then no longer be reached from this drawer.
            AddButton(id, label, () =>
            {
                // The owner is checked at click time, so an OwningScreen assigned to the submenu
                // after creation still takes effect.
                if (subDrawer.OwningScreen != null)
                {
                    subDrawer.OwningScreen.PushDrawer(subDrawer);
                }
                else
                {
                    // When no tab controller instance exists, the click does nothing.
                    PauseMenuTabController.Instance?.PushDrawer(subDrawer);
                }
            }, priority);

            return subDrawer;
        }
    }

    /// <summary>
    /// Base class for optional contents on the right side of each drawer.
    /// </summary>
    public abstract class PauseMenuRightElement
    {
        public string Id { get; }
        public float Height { get; set; }
        internal UnityEngine.GameObject SpawnedObject { get; set; }
        protected PauseMenuRightElement(string id, float defaultHeight) 
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Height = defaultHeight;
        }
    }

    /// <summary>
    /// Represents a clickable icon button added to a card.
    /// Supports custom normal and hover colors and custom icons.
    /// </summary>
    public class PauseMenuRightCardAction
    {
        public string Id { get; }
        public UnityEngine.Sprite Icon { get; set; }
        public string Tooltip { get; set; }
        public Action OnClick { get; set; }
        public UnityEngine.Color? HoverColor { get; set; }
        public UnityEngine.Color? NormalColor { get; set; }
        public bool AlwaysVisible { get; set; }

        internal UnityEngine.GameObject SpawnedButtonObject { get; set; }

        public PauseMenuRightCardAction(string id, UnityEngine.Sprite icon, string tooltip, Action onClick, UnityEngine.Color? hoverColor = null, UnityEngine.Color? normalColor = null, bool alwaysVisible = true)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Icon = icon;
            Tooltip = tooltip;
            OnClick = onClick ?? throw new ArgumentNullException(nameof(onClick));
            HoverColor = hoverColor;
            NormalColor = normalColor;
            AlwaysVisible = alwaysVisible;
        }
    }

    /// <summary>
    /// Structured summary card rendered inside a drawer right panel.
    /// Optimised for player/character selection screens.
    /// </summary>
    public class PauseMenuRightCard : PauseMenuRightElement
    {
        private readonly PauseMenuRightPanel _owner;

        /// <summary>
        /// Attaches a custom visual GameObject inside this card (e.g. character-specific background art).
        /// </summary>
        public UnityEngine.GameObject CustomContentRoot { get; set; }

        /// <summary>
        /// If true, all standard icon and text elements of the card are hidden,
        /// leaving the card as a completely empty/clean container for custom visuals.
        /// </summary>
        public bool CustomContentOnly { get; set; }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string TitleHex { get; set; }
        public string SubtitleHex { get; set; }
        public string RightText { get; set; }
        public string RightTextHex { get; set; }
        public Sprite Icon { get; set; }
        public Action OnClick { get; set; }
        public bool IsSelected { get; set; }
        public Color? SelectedColor { get; set; }
        public Color? BackgroundColor { get; set; }

        public const float DefaultCardHeight = 72f;

        /// <summary>
        /// Gets the readonly view of buttons in the left cluster.
        /// </summary>
        public IReadOnlyList<PauseMenuRightCardAction> LeftButtons => _leftButtons.AsReadOnly();

        /// <summary>
        /// Gets the readonly view of buttons in the right cluster.
        /// </summary>
        public IReadOnlyList<PauseMenuRightCardAction> RightButtons => _rightButtons.AsReadOnly();

        private readonly List<PauseMenuRightCardAction> _leftButtons = new List<PauseMenuRightCardAction>();
        private readonly List<PauseMenuRightCardAction> _rightButtons = new List<PauseMenuRightCardAction>();

        public PauseMenuRightCard(PauseMenuRightPanel owner, string id, string title, string subtitle = null, Sprite icon = null, Action onClick = null, float height = DefaultCardHeight, string titleHex = null, string subtitleHex = null) 
            : base(id, height > 0 ? height : DefaultCardHeight)
        {
            _owner = owner;
            Title = title ?? string.Empty;
            Subtitle = subtitle;
            Icon = icon;
            OnClick = onClick;
            TitleHex = titleHex;
            SubtitleHex = subtitleHex;
        }

        /// <summary>
        /// Updates card height dynamically.
        /// </summary>
        public PauseMenuRightCard SetHeight(float height)
        {
            // Height is floored at 24: SetHeight(10) gives 24. A height change also rebuilds the
            // layout because sibling positions depend on it, while text and icon updates do not.
            Height = Mathf.Max(24f, height);
            // The live update happens only while the panel is shown and the card has a spawned
            // object. Otherwise only the stored value changes.
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyCardVisuals(this, SpawnedObject);
                PauseMenuRightPanelController.RebuildLayout();
            }
            return this;
        }

        /// <summary>
        /// Updates main title and subtitle labels live.
        /// </summary>
        public PauseMenuRightCard SetText(string title, string subtitle = null)
        {
            Title = title ?? string.Empty;
            Subtitle = subtitle;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyCardVisuals(this, SpawnedObject);
            }
            return this;
        }

        /// <summary>
        /// Updates card icon sprite live.
        /// </summary>
        public PauseMenuRightCard SetIcon(Sprite icon)
        {
            Icon = icon;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyCardVisuals(this, SpawnedObject);
            }
            return this;
        }

        /// <summary>
        /// Adds an action button to the right cluster.
        /// </summary>
        public PauseMenuRightCard AddRightButton(string id, Sprite icon, string tooltip, Action onClick, string hoverHex = "#4FC3F7", string normalHex = null, bool alwaysVisible = true)
        {
            if (string.IsNullOrEmpty(id)) throw new System.ArgumentNullException(nameof(id));
            if (onClick == null) throw new System.ArgumentNullException(nameof(onClick));

            // The left and right clusters are separate lists, so the same ID may exist in both. A
            // replaced button moves to the end of its cluster.
            _rightButtons.RemoveAll(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            var action = new PauseMenuRightCardAction(id, icon, tooltip, onClick, WELLEBEX.Core.UIUtils.ParseColor(hoverHex), WELLEBEX.Core.UIUtils.ParseColor(normalHex), alwaysVisible);
            _rightButtons.Add(action);

            if (_owner != null)
            {
                // A new button needs a new spawned object, so a full rebuild is requested. The
                // color and icon setters below update existing objects instead.
                _owner.NeedsFullRebuild = true;
                _owner.RefreshIfActive();
            }
            return this;
        }

        /// <summary>
        /// Updates normal and optional hover colors live on a right button by ID.
        /// </summary>
        public PauseMenuRightCard SetRightButtonColors(string id, string normalHex, string hoverHex = null)
        {
            if (string.IsNullOrEmpty(id)) return this;
            for (int i = 0; i < _rightButtons.Count; i++)
            {
                var action = _rightButtons[i];
                if (action.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    action.NormalColor = WELLEBEX.Core.UIUtils.ParseColor(normalHex);
                    // normalHex is always applied. The hover color is kept unless hoverHex is
                    // given.
                    if (hoverHex != null)
                    {
                        action.HoverColor = WELLEBEX.Core.UIUtils.ParseColor(hoverHex);
                    }
                    if (_owner != null && _owner.IsCurrentlyDisplayed && action.SpawnedButtonObject != null)
                    {
                        PauseMenuRightPanelController.ApplyRightButtonVisuals(action, action.SpawnedButtonObject);
                    }
                    // IDs are unique within a cluster because adding removes duplicates, so the
                    // first match is the only one.
                    break;
                }
            }
            return this;
        }

        /// <summary>
        /// Updates icon sprite live on a right button by ID.
        /// </summary>
        public PauseMenuRightCard SetRightButtonIcon(string id, Sprite icon)
        {
            if (string.IsNullOrEmpty(id)) return this;
            for (int i = 0; i < _rightButtons.Count; i++)
            {
                var action = _rightButtons[i];
                if (action.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    action.Icon = icon;
                    if (_owner != null && _owner.IsCurrentlyDisplayed && action.SpawnedButtonObject != null)
                    {
                        PauseMenuRightPanelController.ApplyRightButtonVisuals(action, action.SpawnedButtonObject);
                    }
                    break;
                }
            }
            return this;
        }

        /// <summary>
        /// Updates text shown in the right text slot of the card.
        /// </summary>
        public PauseMenuRightCard SetRightText(string text, string hexColor = null)
        {
            RightText = text;
            // The text is always replaced, null included. A null hexColor keeps the previous
            // color.
            if (hexColor != null) RightTextHex = hexColor;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyCardVisuals(this, SpawnedObject);
            }
            return this;
        }

        /// <summary>
        /// Applies or removes visual highlight styling for the active item in the gallery (by Unity Color).
        /// </summary>
        public PauseMenuRightCard SetSelected(bool selected, UnityEngine.Color? customColor = null)
        {
            IsSelected = selected;
            // Without a custom color, the earlier SelectedColor is kept, so deselecting and
            // reselecting restores it.
            if (customColor.HasValue) SelectedColor = customColor.Value;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyCardVisuals(this, SpawnedObject);
            }
            return this;
        }

        /// <summary>
        /// Applies or removes visual highlight styling for the active item using a hex color string.
        /// </summary>
        public PauseMenuRightCard SetSelected(bool selected, string hexColor)
        {
            return SetSelected(selected, WELLEBEX.Core.UIUtils.ParseColor(hexColor));
        }

        /// <summary>
        /// Overrides the card background color live (by Unity Color, or null for default style).
        /// </summary>
        public PauseMenuRightCard SetBackgroundColor(UnityEngine.Color? color)
        {
            BackgroundColor = color;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyCardVisuals(this, SpawnedObject);
            }
            return this;
        }

        /// <summary>
        /// Overrides the card background color live using a hex string (or null for default style).
        /// </summary>
        public PauseMenuRightCard SetBackgroundColor(string hexColor)
        {
            return SetBackgroundColor(WELLEBEX.Core.UIUtils.ParseColor(hexColor));
        }

        /// <summary>
        /// Adds an action button to the left cluster.
        /// </summary>
        public PauseMenuRightCard AddLeftButton(string id, Sprite icon, string tooltip, Action onClick, string hoverHex = "#4FC3F7", string normalHex = null, bool alwaysVisible = true)
        {
            if (string.IsNullOrEmpty(id)) throw new System.ArgumentNullException(nameof(id));
            if (onClick == null) throw new System.ArgumentNullException(nameof(onClick));

            _leftButtons.RemoveAll(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            var action = new PauseMenuRightCardAction(id, icon, tooltip, onClick, WELLEBEX.Core.UIUtils.ParseColor(hoverHex), WELLEBEX.Core.UIUtils.ParseColor(normalHex), alwaysVisible);
            _leftButtons.Add(action);

            if (_owner != null)
            {
                _owner.NeedsFullRebuild = true;
                _owner.RefreshIfActive();
            }
            return this;
        }

        /// <summary>
        /// Updates normal and optional hover colors live on a left button by ID.
        /// </summary>
        public PauseMenuRightCard SetLeftButtonColors(string id, string normalHex, string hoverHex = null)
        {
            if (string.IsNullOrEmpty(id)) return this;
            for (int i = 0; i < _leftButtons.Count; i++)
            {
                var action = _leftButtons[i];
                if (action.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    action.NormalColor = WELLEBEX.Core.UIUtils.ParseColor(normalHex);
                    if (hoverHex != null)
                    {
                        action.HoverColor = WELLEBEX.Core.UIUtils.ParseColor(hoverHex);
                    }
                    if (_owner != null && _owner.IsCurrentlyDisplayed && action.SpawnedButtonObject != null)
                    {
                        // Both clusters use the same visual routine.
                        PauseMenuRightPanelController.ApplyRightButtonVisuals(action, action.SpawnedButtonObject);
                    }
                    break;
                }
            }
            return this;
        }

        /// <summary>
        /// Updates icon sprite live on a left button by ID.
        /// </summary>
        public PauseMenuRightCard SetLeftButtonIcon(string id, Sprite icon)
        {
            if (string.IsNullOrEmpty(id)) return this;
            for (int i = 0; i < _leftButtons.Count; i++)
            {
                var action = _leftButtons[i];
                if (action.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    action.Icon = icon;
                    if (_owner != null && _owner.IsCurrentlyDisplayed && action.SpawnedButtonObject != null)
                    {
                        PauseMenuRightPanelController.ApplyRightButtonVisuals(action, action.SpawnedButtonObject);
                    }
                    break;
                }
            }
            return this;
        }

        /// <summary>
        /// Attaches a completely custom visual GameObject inside this card. 
        /// Set replaceStandardContent to true to hide the standard card content.
        /// </summary>
        public PauseMenuRightCard AttachCustomContent(UnityEngine.GameObject customRoot, bool replaceStandardContent = false)
        {
            // This replaces any earlier custom content. Passing false clears a previous
            // CustomContentOnly.
            CustomContentRoot = customRoot;
            CustomContentOnly = replaceStandardContent;
            if (_owner != null)
            {
                _owner.NeedsFullRebuild = true;
                _owner.RefreshIfActive();
            }
            return this;
        }
    }

    /// <summary>
    /// Represents a simple clickable action button displayed in the drawer right panel.
    /// </summary>
    public class PauseMenuRightButton : PauseMenuRightElement
    {
        private readonly PauseMenuRightPanel _owner;

        public string Label { get; set; }
        public Action OnClick { get; set; }
        public bool Interactable { get; set; } = true;
        public string TextHex { get; set; }
        public string BackgroundHex { get; set; }
        public const float DefaultButtonHeight = 56f;

        public PauseMenuRightButton(PauseMenuRightPanel owner, string id, string label, Action onClick, float height = DefaultButtonHeight, string textHex = null, string backgroundHex = null) 
            : base(id, height > 0 ? height : DefaultButtonHeight)
        {
            _owner = owner;
            Label = label ?? throw new ArgumentNullException(nameof(label));
            OnClick = onClick ?? throw new ArgumentNullException(nameof(onClick));
            TextHex = textHex;
            BackgroundHex = backgroundHex;
        }

        /// <summary>
        /// Updates button height dynamically.
        /// </summary>
        public PauseMenuRightButton SetHeight(float height)
        {
            // Height is floored at 24, and the layout is rebuilt for the same reason as in the
            // card.
            Height = Mathf.Max(24f, height);
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyButtonVisuals(this, SpawnedObject);
                PauseMenuRightPanelController.RebuildLayout();
            }
            return this;
        }

        /// <summary>
        /// Updates button text label live.
        /// </summary>
        public PauseMenuRightButton SetLabel(string label)
        {
            // A null label becomes empty here, although the constructor rejects null and the
            // panel's AddButton rejects empty.
            Label = label ?? string.Empty;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyButtonVisuals(this, SpawnedObject);
            }
            return this;
        }

        /// <summary>
        /// Enables or disables button interaction live.
        /// </summary>
        public PauseMenuRightButton SetInteractable(bool interactable)
        {
            Interactable = interactable;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyButtonVisuals(this, SpawnedObject);
            }
            return this;
        }
    }

    /// <summary>
    /// Represents the custom content panel on the right side of a drawer.
    /// </summary>
    public class PauseMenuRightPanel
    {
        public PauseMenuDrawer Drawer { get; }
        public string HeaderTitle { get; private set; }
        public string HeaderCounter { get; private set; }
        public string HeaderTitleHex { get; private set; }
        public string HeaderCounterHex { get; private set; }
        public float? DefaultItemHeight { get; private set; }

        /// <summary>
        /// If set, renders this custom GameObject as the entire right panel content, 
        /// bypassing standard header and list building, enabling fully custom UI canvases.
        /// </summary>
        public UnityEngine.GameObject CustomContentRoot { get; private set; }
        /// <summary>
        /// This is true either on the tabbed path, where the drawer is current and this panel is
        /// the active one, or when a screen reports it is displaying this panel.
        /// </summary>
        internal bool IsCurrentlyDisplayed =>
            (PauseMenuTabController.Instance != null && PauseMenuTabController.Instance.CurrentMode == PauseMenuMode.Tabbed && PauseMenuTabController.Instance.CurrentDrawer == Drawer && PauseMenuRightPanelController.CurrentActivePanel == this) ||
            WELLEBEX.Screens.WELLEBEXScreenController.IsDisplayingRightPanel(this);
        
        public IReadOnlyList<PauseMenuRightElement> Elements => _elements.AsReadOnly();
        public bool HasContent => !string.IsNullOrEmpty(HeaderTitle) || !string.IsNullOrEmpty(HeaderCounter) || _elements.Count > 0 || CustomContentRoot != null;

        /// <summary>
        /// This starts true so the first display builds everything. Structural changes (adding,
        /// removing or clearing elements, custom content) set it again. Property setters on
        /// existing elements update spawned objects in place instead.
        /// </summary>
        internal bool NeedsFullRebuild { get; set; } = true;

        private readonly List<PauseMenuRightElement> _elements = new List<PauseMenuRightElement>();

        public PauseMenuRightPanel(PauseMenuDrawer drawer) 
        {
            Drawer = drawer ?? throw new ArgumentNullException(nameof(drawer));
            // This is a snapshot: later changes to Drawer.Title do not update the header. "CUSTOM
            // PANEL" is used only when Title is null, which the drawer constructor rejects but the
            // setter allows.
            HeaderTitle = drawer.Title?.ToUpperInvariant() ?? "CUSTOM PANEL";
            HeaderCounter = string.Empty;
        }

        /// <summary>
        /// A null title is accepted. With no counter, elements or custom content, HasContent then
        /// becomes false.
        /// </summary>
        public PauseMenuRightPanel SetHeader(string title, string counter = "", string titleHex = null, string counterHex = null)
        {
            HeaderTitle = title;
            HeaderCounter = counter ?? string.Empty;
            HeaderTitleHex = titleHex;
            HeaderCounterHex = counterHex;
            if (IsCurrentlyDisplayed)
            {
                // The tab controller's header is touched only when this panel is its active one.
                // The screen controller is asked separately.
                if (PauseMenuRightPanelController.CurrentActivePanel == this)
                {
                    PauseMenuRightPanelController.ApplyHeader(this);
                }
                WELLEBEX.Screens.WELLEBEXScreenController.ApplyRightPanelHeaderIfDisplayed(this);
            }
            return this;
        }

        public PauseMenuRightPanel SetTitle(string title, string counter = "", string titleHex = null, string counterHex = null)
        {
            return SetHeader(title, counter, titleHex, counterHex);
        }

        /// <summary>
        /// This affects only elements added afterwards. Values below 24 are raised, so
        /// SetItemHeight(10) stores 24.
        /// </summary>
        public PauseMenuRightPanel SetItemHeight(float height)
        {
            DefaultItemHeight = Mathf.Max(24f, height);
            return this;
        }

        public PauseMenuRightCard AddCard(string id, string title, string subtitle = null, Sprite icon = null, Action onClick = null, float? height = null, string titleHex = null, string subtitleHex = null)
        {
            if (string.IsNullOrEmpty(id)) throw new System.ArgumentNullException(nameof(id));
            // Cards and buttons share one ID space here. Adding a card with an existing button's
            // ID replaces that button, and the new card goes to the end.
            _elements.RemoveAll(e => e.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            // Height precedence is the explicit value, then the panel's DefaultItemHeight, then
            // 72. The card constructor only replaces non-positive values: 0 becomes 72, but 10
            // stays 10, because the 24 floor applies only through SetHeight and SetItemHeight.
            var card = new PauseMenuRightCard(this, id, title, subtitle, icon, onClick, height ?? DefaultItemHeight ?? PauseMenuRightCard.DefaultCardHeight, titleHex, subtitleHex);
            _elements.Add(card);
            NeedsFullRebuild = true;
            RefreshIfActive();
            return card;
        }

        /// <summary>
        /// Generic alias for AddCard, convenient for character selection screens.
        /// </summary>
        public PauseMenuRightCard AddEntry(string id, string title, string subtitle = null, Sprite icon = null, Action onClick = null, float? height = null, string titleHex = null, string subtitleHex = null)
        {
            return AddCard(id, title, subtitle, icon, onClick, height, titleHex, subtitleHex);
        }

        public PauseMenuRightButton AddButton(string id, string label, Action onClick, float? height = null, string textHex = null, string backgroundHex = null)
        {
            if (string.IsNullOrEmpty(id)) throw new System.ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new System.ArgumentNullException(nameof(label));
            if (onClick == null) throw new System.ArgumentNullException(nameof(onClick));

            _elements.RemoveAll(e => e.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            var btn = new PauseMenuRightButton(this, id, label, onClick, height ?? DefaultItemHeight ?? PauseMenuRightButton.DefaultButtonHeight, textHex, backgroundHex);
            _elements.Add(btn);
            NeedsFullRebuild = true;
            RefreshIfActive();
            return btn;
        }

        public bool RemoveElement(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            int removed = _elements.RemoveAll(e => e.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                NeedsFullRebuild = true;
                RefreshIfActive();
                return true;
            }
            return false;
        }

        public PauseMenuRightPanel ClearElements()
        {
            // The header and custom content are kept, so HasContent can stay true after clearing.
            _elements.Clear();
            NeedsFullRebuild = true;
            RefreshIfActive();
            return this;
        }

        /// <summary>
        /// Attaches a completely custom visual GameObject as the sole right panel content, 
        /// bypassing all standard header, counters, and list rendering.
        /// </summary>
        public PauseMenuRightPanel SetCustomContent(UnityEngine.GameObject customRoot)
        {
            // Passing null removes the custom content.
            CustomContentRoot = customRoot;
            NeedsFullRebuild = true;
            RefreshIfActive();
            return this;
        }

        /// <summary>
        /// Unlike IsCurrentlyDisplayed, the tab path only needs this drawer to be current, not this
        /// panel to be the active one. Adding the first element to a current drawer therefore still
        /// triggers a sync. The screen path runs independently of the tab path.
        /// </summary>
        internal void RefreshIfActive()
        {
            if (PauseMenuTabController.Instance != null
                && PauseMenuTabController.Instance.CurrentMode == PauseMenuMode.Tabbed
                && PauseMenuTabController.Instance.CurrentDrawer == Drawer)
            {
                PauseMenuRightPanelController.SyncWithCurrentDrawer();
            }

            WELLEBEX.Screens.WELLEBEXScreenController.SyncRightPanelIfDisplayed(this);
        }
    }
}
