using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WELLEBEX.Core;
using WELLEBEX.Screens;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// Base for side panel items; Height is in UI units and SpawnedObject is the live object while
    /// the panel is shown.
    /// </summary>
    public abstract class PauseMenuRightElement
    {
        public string Id { get; }
        public float Height { get; set; }
        internal GameObject SpawnedObject { get; set; }

        protected PauseMenuRightElement(string id, float defaultHeight)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Height = defaultHeight;
        }
    }

    /// <summary>
    /// An icon button on the right side of a card; colors are null when no usable hex was given.
    /// </summary>
    public class PauseMenuRightCardAction
    {
        public string Id { get; }
        public Sprite Icon { get; set; }
        public string Tooltip { get; set; }
        public Action OnClick { get; set; }
        public Color? HoverColor { get; set; }
        public Color? NormalColor { get; set; }
        public bool AlwaysVisible { get; set; }
        internal GameObject SpawnedButtonObject { get; set; }

        public PauseMenuRightCardAction(string id, Sprite icon, string tooltip, Action onClick,
                                        Color? hoverColor = null, Color? normalColor = null, bool alwaysVisible = true)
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
    /// A clickable row with title, subtitle, icon and optional action buttons; changes update in
    /// place when the panel is visible.
    /// </summary>
    public class PauseMenuRightCard : PauseMenuRightElement
    {
        /// <summary>Default height for cards when no explicit height is provided.</summary>
        public const float DefaultCardHeight = 72f;

        private readonly PauseMenuRightPanel _owner;

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string TitleHex { get; set; }
        public string SubtitleHex { get; set; }
        public Sprite Icon { get; set; }
        public Action OnClick { get; set; }
        public IReadOnlyList<PauseMenuRightCardAction> RightButtons => _rightButtons.AsReadOnly();
        private readonly List<PauseMenuRightCardAction> _rightButtons = new List<PauseMenuRightCardAction>();

        public PauseMenuRightCard(PauseMenuRightPanel owner, string id, string title, string subtitle = null,
                                  Sprite icon = null, Action onClick = null, float height = DefaultCardHeight,
                                  string titleHex = null, string subtitleHex = null) : base(id, height > 0 ? height : DefaultCardHeight)
        {
            _owner = owner;
            Title = title ?? string.Empty;
            Subtitle = subtitle;
            Icon = icon;
            OnClick = onClick;
            TitleHex = titleHex;
            SubtitleHex = subtitleHex;
        }

        public PauseMenuRightCard AddRightButton(string id, Sprite icon, string tooltip, Action onClick,
                                                  string hoverHex = "#4FC3F7", string normalHex = null, bool alwaysVisible = true)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));

            // Action ids are unique per card, case-insensitive; a repeat replaces the earlier
            // action and moves it to the end.
            _rightButtons.RemoveAll(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

            var action = new PauseMenuRightCardAction(
                id,
                icon,
                tooltip,
                onClick,
                UIUtils.ParseColor(hoverHex),
                UIUtils.ParseColor(normalHex),
                alwaysVisible);

            _rightButtons.Add(action);

            if (_owner != null)
            {
                // Adding an action changes the card structure, so the panel is fully rebuilt
                // instead of updated in place.
                _owner.NeedsFullRebuild = true;
                _owner.RefreshIfActive();
            }

            return this;
        }

        public PauseMenuRightCard SetRightButtonColors(string id, string normalHex, string hoverHex = null)
        {
            if (string.IsNullOrEmpty(id)) return this;
            foreach (var b in _rightButtons)
            {
                if (b.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    b.NormalColor = UIUtils.ParseColor(normalHex);
                    // A null hover hex keeps the current hover color, while the normal color is
                    // always overwritten, even with null.
                    if (hoverHex != null)
                    {
                        b.HoverColor = UIUtils.ParseColor(hoverHex);
                    }
                    // Only live objects are touched; otherwise the new values are used at the next
                    // build.
                    if (_owner != null && _owner.IsCurrentlyDisplayed && b.SpawnedButtonObject != null)
                    {
                        PauseMenuRightPanelController.ApplyRightButtonVisuals(b, b.SpawnedButtonObject);
                    }
                    break;
                }
            }
            return this;
        }

        public PauseMenuRightCard SetRightButtonIcon(string id, Sprite icon)
        {
            if (string.IsNullOrEmpty(id)) return this;
            foreach (var b in _rightButtons)
            {
                if (b.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    b.Icon = icon;
                    if (_owner != null && _owner.IsCurrentlyDisplayed && b.SpawnedButtonObject != null)
                    {
                        PauseMenuRightPanelController.ApplyRightButtonVisuals(b, b.SpawnedButtonObject);
                    }
                    break;
                }
            }
            return this;
        }

        public PauseMenuRightCard SetHeight(float height)
        {
            // Heights below 24 are raised to 24, unlike the constructor which only replaces
            // non-positive values.
            Height = Mathf.Max(24f, height);
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyCardVisuals(this, SpawnedObject);
                // Height changes affect siblings' positions, so layout is rebuilt as well as the
                // card itself.
                PauseMenuRightPanelController.RebuildLayout();
            }
            return this;
        }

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

        public PauseMenuRightCard SetIcon(Sprite icon)
        {
            Icon = icon;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyCardVisuals(this, SpawnedObject);
            }
            return this;
        }
    }

    /// <summary>
    /// A full-width button item in the side panel.
    /// </summary>
    public class PauseMenuRightButton : PauseMenuRightElement
    {
        /// <summary>Default height for buttons when no explicit height is provided.</summary>
        public const float DefaultButtonHeight = 56f;

        private readonly PauseMenuRightPanel _owner;

        public string Label { get; set; }
        public bool Interactable { get; set; } = true;
        public Action OnClick { get; set; }
        public string TextHex { get; set; }
        public string BackgroundHex { get; set; }

        public PauseMenuRightButton(PauseMenuRightPanel owner, string id, string label, Action onClick,
                                    float height = DefaultButtonHeight, string textHex = null, string backgroundHex = null)
            : base(id, height > 0 ? height : DefaultButtonHeight)
        {
            _owner = owner;
            // The constructor rejects a null label, but SetLabel turns null into an empty label.
            Label = label ?? throw new ArgumentNullException(nameof(label));
            OnClick = onClick ?? throw new ArgumentNullException(nameof(onClick));
            TextHex = textHex;
            BackgroundHex = backgroundHex;
        }

        public PauseMenuRightButton SetHeight(float height)
        {
            Height = Mathf.Max(24f, height);
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyButtonVisuals(this, SpawnedObject);
                PauseMenuRightPanelController.RebuildLayout();
            }
            return this;
        }

        public PauseMenuRightButton SetLabel(string label)
        {
            Label = label ?? string.Empty;
            if (_owner != null && _owner.IsCurrentlyDisplayed && SpawnedObject != null)
            {
                PauseMenuRightPanelController.ApplyButtonVisuals(this, SpawnedObject);
            }
            return this;
        }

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
    /// Side panel content for one drawer; it can be shown by the tabbed pause menu or by a screen.
    /// </summary>
    public class PauseMenuRightPanel
    {
        public PauseMenuDrawer Drawer { get; }
        public string HeaderTitle { get; private set; }
        public string HeaderCounter { get; private set; }
        public string HeaderTitleHex { get; private set; }
        public string HeaderCounterHex { get; private set; }

        /// <summary>
        /// Shown means either the tabbed menu has this drawer open and this panel active, or a
        /// screen is displaying it.
        /// </summary>
        internal bool IsCurrentlyDisplayed =>
            (PauseMenuTabController.Instance != null &&
             PauseMenuTabController.Instance.CurrentMode == PauseMenuMode.Tabbed &&
             PauseMenuTabController.Instance.CurrentDrawer == this.Drawer &&
             PauseMenuRightPanelController.CurrentActivePanel == this) ||
            WELLEBEXScreenController.IsDisplayingRightPanel(this);

        public float? DefaultItemHeight { get; private set; }
        public IReadOnlyList<PauseMenuRightElement> Elements => _elements.AsReadOnly();
        /// <summary>
        /// A panel with only an empty header and no elements counts as empty; the constructor
        /// header makes it non-empty as soon as the drawer has a title.
        /// </summary>
        public bool HasContent => !string.IsNullOrEmpty(HeaderTitle) || !string.IsNullOrEmpty(HeaderCounter) || _elements.Count > 0 || CustomContentRoot != null;
        public GameObject CustomContentRoot { get; private set; }

        private readonly List<PauseMenuRightElement> _elements = new List<PauseMenuRightElement>();

        internal bool NeedsFullRebuild { get; set; } = true;

        public PauseMenuRightPanel(PauseMenuDrawer drawer)
        {
            Drawer = drawer ?? throw new ArgumentNullException(nameof(drawer));
            // The default header is the drawer title in upper case.
            HeaderTitle = drawer.Title?.ToUpperInvariant() ?? "CUSTOM PANEL";
            HeaderCounter = string.Empty;
        }

        public PauseMenuRightPanel SetHeader(string title, string counter = "", string titleHex = null, string counterHex = null)
        {
            HeaderTitle = title;
            HeaderCounter = counter ?? string.Empty;
            HeaderTitleHex = titleHex;
            HeaderCounterHex = counterHex;

            if (IsCurrentlyDisplayed)
            {
                // The tabbed menu header is updated only when this panel is the active one;
                // screens check for themselves.
                if (PauseMenuRightPanelController.CurrentActivePanel == this)
                {
                    PauseMenuRightPanelController.ApplyHeader(this);
                }
                WELLEBEXScreenController.ApplyRightPanelHeaderIfDisplayed(this);
            }

            return this;
        }

        public PauseMenuRightPanel SetTitle(string title, string counter = "", string titleHex = null, string counterHex = null)
        {
            return SetHeader(title, counter, titleHex, counterHex);
        }

        public PauseMenuRightPanel SetItemHeight(float height)
        {
            // Applies only to items added afterward; existing items keep their heights. Values
            // below 24 become 24.
            DefaultItemHeight = Mathf.Max(24f, height);
            return this;
        }

        public PauseMenuRightCard AddCard(string id, string title, string subtitle = null, Sprite icon = null, Action onClick = null,
                                           float? height = null, string titleHex = null, string subtitleHex = null)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            // Element ids are shared by cards and buttons, case-insensitive; a repeat replaces the
            // old element of either kind.
            _elements.RemoveAll(e => e.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

            // Height precedence: explicit value, then panel default, then 72. An explicit value of
            // 0 or less still becomes 72 in the card.
            float finalHeight = height ?? DefaultItemHeight ?? PauseMenuRightCard.DefaultCardHeight;
            var card = new PauseMenuRightCard(this, id, title, subtitle, icon, onClick, finalHeight, titleHex, subtitleHex);
            _elements.Add(card);
            NeedsFullRebuild = true;
            RefreshIfActive();
            return card;
        }

        public PauseMenuRightCard AddEntry(string id, string title, string subtitle = null, Sprite icon = null, Action onClick = null,
                                            float? height = null, string titleHex = null, string subtitleHex = null)
        {
            return AddCard(id, title, subtitle, icon, onClick, height, titleHex, subtitleHex);
        }

        public PauseMenuRightButton AddButton(string id, string label, Action onClick, float? height = null, string textHex = null, string backgroundHex = null)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new ArgumentNullException(nameof(label));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));

            _elements.RemoveAll(e => e.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

            // Same precedence as cards, ending at 56.
            float finalHeight = height ?? DefaultItemHeight ?? PauseMenuRightButton.DefaultButtonHeight;
            var btn = new PauseMenuRightButton(this, id, label, onClick, finalHeight, textHex, backgroundHex);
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
            _elements.Clear();
            NeedsFullRebuild = true;
            RefreshIfActive();
            return this;
        }

        public PauseMenuRightPanel SetCustomContent(GameObject customRoot)
        {
            CustomContentRoot = customRoot;
            NeedsFullRebuild = true;
            RefreshIfActive();
            return this;
        }

        internal void RefreshIfActive()
        {
            // Unlike IsCurrentlyDisplayed, this does not require this panel to be active; any
            // refresh while its drawer is open resyncs.
            if (PauseMenuTabController.Instance != null &&
                PauseMenuTabController.Instance.CurrentMode == PauseMenuMode.Tabbed &&
                PauseMenuTabController.Instance.CurrentDrawer == this.Drawer)
            {
                PauseMenuRightPanelController.SyncWithCurrentDrawer();
            }

            // Screens are also synced, so a panel shown in both places stays current in both.
            WELLEBEXScreenController.SyncRightPanelIfDisplayed(this);
        }
    }
}
