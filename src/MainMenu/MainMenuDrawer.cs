using System;
using System.Collections.Generic;
using System.Linq;

namespace WELLEBEX.MainMenu
{
    /// <summary>
    /// Represents a drawer or submenu container in the WELLEBEX Main Menu that holds buttons with pagination support.
    /// </summary>
    public class MainMenuDrawer
    {
        public string Id { get; }
        public string Title { get; set; }
        public bool Paginated { get; set; } = true;
        public string BreadcrumbHex { get; set; }
        /// <summary>
        /// Set only for drawers made through AddSubmenu; a drawer built directly has no parent.
        /// </summary>
        public MainMenuDrawer Parent { get; internal set; }

        private readonly List<MainMenuButtonRegistration> _buttons = new List<MainMenuButtonRegistration>();
        /// <summary>
        /// A read-only view over the live list, so callers see later adds and removals.
        /// </summary>
        public IReadOnlyList<MainMenuButtonRegistration> Buttons => _buttons.AsReadOnly();

        public MainMenuDrawer(string id, string title, bool paginated = true, string breadcrumbHex = null)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Paginated = paginated;
            BreadcrumbHex = breadcrumbHex;
        }

        /// <summary>
        /// Adds or replaces a button on this drawer by its unique Id.
        /// </summary>
        public MainMenuButtonRegistration AddButton(string id, string label, Action onClick, int priority = 0)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(label)) throw new ArgumentNullException(nameof(label));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));

            // Ids match without regard to case, so "Foo" replaces "foo"; the replaced button loses
            // its place and goes to the end before sorting.
            _buttons.RemoveAll(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            // Only a warning: the button is still added, and with 4 existing buttons this call
            // makes 5.
            if (!Paginated && _buttons.Count >= 4)
            {
                Plugin.Log.LogWarning($"[WELLEBEXMainMenu] Drawer '{Id}' has Paginated=false but already contains {_buttons.Count} buttons. Only the first 4 buttons will be displayed.");
            }

            var registration = new MainMenuButtonRegistration(id, label, onClick, priority);
            _buttons.Add(registration);
            // Every add triggers a UI refresh, so registering many buttons refreshes once per
            // button.
            WELLEBEXMainMenu.RefreshUI();
            return registration;
        }

        /// <summary>
        /// Adds a submenu button that nests a child drawer inside this drawer.
        /// </summary>
        public MainMenuDrawer AddSubmenu(string id, string label, bool paginated = true, int priority = 0, string breadcrumbHex = null)
        {
            // A new child drawer is made on each call, so re-adding the same id drops the earlier
            // drawer and its buttons.
            var subDrawer = new MainMenuDrawer(id, label, paginated, breadcrumbHex)
            {
                Parent = this
            };

            AddButton(id, label, () =>
            {
                // The lambda captures this subDrawer; a missing controller makes the click do
                // nothing.
                MainMenuTabController.Instance?.PushDrawer(subDrawer);
            }, priority);

            return subDrawer;
        }

        /// <summary>
        /// Adds or replaces a button on this drawer using an existing MainMenuButtonRegistration object.
        /// </summary>
        public void AddButton(MainMenuButtonRegistration registration)
        {
            if (registration == null) throw new ArgumentNullException(nameof(registration));

            // Unlike the string overload, this skips the empty-label and paginated-count checks.
            _buttons.RemoveAll(b => b.Id.Equals(registration.Id, StringComparison.OrdinalIgnoreCase));
            _buttons.Add(registration);
            WELLEBEXMainMenu.RefreshUI();
        }

        /// <summary>
        /// Removes a button from this drawer by its unique Id.
        /// </summary>
        public bool RemoveButton(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            int removed = _buttons.RemoveAll(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                WELLEBEXMainMenu.RefreshUI();
                return true;
            }
            return false;
        }

        public List<MainMenuButtonRegistration> GetSortedButtons()
        {
            // Hidden buttons are dropped before sorting, so lower Priority comes first among
            // visible ones only.
            return _buttons.Where(b => b.IsVisible)
                           .OrderBy(b => b.Priority)
                           .ToList();
        }
    }
}
