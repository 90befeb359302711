using System;

namespace WELLEBEX.MainMenu
{
    /// <summary>
    /// Represents a custom button registered to appear on the main menu tab.
    /// </summary>
    public class MainMenuButtonRegistration
    {
        /// <summary>
        /// Unique identifier for the button.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Text label displayed on the button.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Callback executed when the button is clicked.
        /// </summary>
        public Action OnClick { get; set; }

        /// <summary>
        /// Optional delegate returning whether the button should be visible.
        /// If null, the button is always visible.
        /// </summary>
        public Func<bool> VisibilityCondition { get; set; }

        /// <summary>
        /// Sorting priority for button placement (lower values appear first).
        /// </summary>
        public int Priority { get; set; } = 0;

        /// <summary>
        /// Indicates if the button is clickable/interactable.
        /// </summary>
        public bool Interactable { get; set; } = true;

        /// <summary>
        /// Creates a new main menu button registration instance.
        /// </summary>
        /// <param name="id">Unique identifier.</param>
        /// <param name="label">Button label text.</param>
        /// <param name="onClick">Action callback on click.</param>
        /// <param name="priority">Sorting priority.</param>
        public MainMenuButtonRegistration(string id, string label, Action onClick, int priority = 0)
        {
            // Nulls are rejected, but empty strings pass here; AddButton on a drawer is stricter.
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Label = label ?? throw new ArgumentNullException(nameof(label));
            OnClick = onClick ?? throw new ArgumentNullException(nameof(onClick));
            // Equal priorities keep insertion order when sorted, because OrderBy is stable.
            Priority = priority;
        }

        /// <summary>
        /// Evaluates whether the button should currently be visible.
        /// </summary>
        public bool IsVisible => VisibilityCondition == null || VisibilityCondition();
    }
}
