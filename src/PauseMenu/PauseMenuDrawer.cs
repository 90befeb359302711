using System;
using System.Collections.Generic;
using System.Linq;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// A menu level holding buttons and an optional side panel; Parent links submenus back toward
    /// the root.
    /// </summary>
    public class PauseMenuDrawer
    {
        public string Id { get; }
        public string Title { get; set; }
        public string BreadcrumbHex { get; set; }
        public PauseMenuDrawer Parent { get; internal set; }
        internal WELLEBEX.Screens.WELLEBEXScreen OwningScreen { get; set; }
        public bool Paginated { get; set; } = true;
        private readonly List<PauseMenuButtonRegistration> _buttons = new List<PauseMenuButtonRegistration>();
        public IReadOnlyList<PauseMenuButtonRegistration> Buttons => _buttons.AsReadOnly();

        private PauseMenuRightPanel _rightPanel;
        /// <summary>
        /// The panel is created on first access, so reading RightPanel alone makes one exist.
        /// </summary>
        public PauseMenuRightPanel RightPanel => _rightPanel ?? (_rightPanel = new PauseMenuRightPanel(this));
        /// <summary>
        /// True only once the panel has been created and given a header, elements or custom
        /// content.
        /// </summary>
        public bool HasRightPanel => _rightPanel != null && _rightPanel.HasContent;

        public PauseMenuDrawer(string id, string title, bool paginated = true, string breadcrumbHex = null)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Paginated = paginated;
            BreadcrumbHex = breadcrumbHex;
        }

        public PauseMenuButtonRegistration AddButton(string id, string label, Action onClick, int priority = 0)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new ArgumentNullException(nameof(label));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));

            // Ids are unique per drawer, case-insensitive: adding "Save" replaces an existing
            // "save" instead of duplicating it.
            _buttons.RemoveAll(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

            // Only a warning; the button is still added, and the display limit is applied
            // elsewhere.
            if (!Paginated && _buttons.Count >= 6)
            {
                Plugin.Log.LogWarning($"[WELLEBEXPauseMenu] Drawer '{Id}' has Paginated=false but already contains {_buttons.Count} buttons. Only the first 6 buttons will be displayed.");
            }

            var registration = new PauseMenuButtonRegistration(id, label, onClick, priority);
            _buttons.Add(registration);
            NotifyDrawerModified();
            return registration;
        }

        public PauseMenuDrawer AddSubmenu(string id, string label, bool paginated = true, int priority = 0, string breadcrumbHex = null)
        {
            // The submenu inherits the owning screen as it is now; a screen set on this drawer
            // later does not reach it.
            var subDrawer = new PauseMenuDrawer(id, label, paginated, breadcrumbHex)
            {
                Parent = this,
                OwningScreen = this.OwningScreen
            };
            // The submenu's own id is used as the button id, so it replaces any button with that
            // id here.
            AddButton(id, label, () => {
                if (subDrawer.OwningScreen != null)
                {
                    subDrawer.OwningScreen.PushDrawer(subDrawer);
                }
                else
                {
                    // Without a screen, navigation goes through the tabbed pause menu if it
                    // exists; otherwise the click does nothing.
                    PauseMenuTabController.Instance?.PushDrawer(subDrawer);
                }
            }, priority);
            return subDrawer;
        }

        public void AddButton(PauseMenuButtonRegistration registration)
        {
            if (registration == null) throw new ArgumentNullException(nameof(registration));

            // Same case-insensitive replacement as the other overload, but with no limit warning.
            _buttons.RemoveAll(b => b.Id.Equals(registration.Id, StringComparison.OrdinalIgnoreCase));
            _buttons.Add(registration);
            NotifyDrawerModified();
        }

        public bool RemoveButton(string id)
        {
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
        /// Redraws whichever host shows this drawer: its own screen if it has one, else the pause
        /// menu.
        /// </summary>
        private void NotifyDrawerModified()
        {
            if (OwningScreen != null)
            {
                WELLEBEX.Screens.WELLEBEXScreenController.RefreshIfOpen(OwningScreen);
            }
            else
            {
                WELLEBEXPauseMenu.RefreshUI();
            }
        }

        public List<PauseMenuButtonRegistration> GetSortedButtons()
        {
            // Hidden buttons are dropped, then lower Priority comes first; OrderBy is stable, so
            // equal priorities keep insertion order.
            return _buttons.Where(b => b.IsVisible).OrderBy(b => b.Priority).ToList();
        }
    }
}
