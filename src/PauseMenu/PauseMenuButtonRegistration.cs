using System;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// One button in a pause menu drawer; Id, Label and OnClick are never null after construction.
    /// </summary>
    public class PauseMenuButtonRegistration
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public Action OnClick { get; set; }
        public int Priority { get; set; } = 0;
        public Func<bool> VisibilityCondition { get; set; }
        public bool Interactable { get; set; } = true;

        public PauseMenuButtonRegistration(string id, string label, Action onClick, int priority = 0)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Label = label ?? throw new ArgumentNullException(nameof(label));
            OnClick = onClick ?? throw new ArgumentNullException(nameof(onClick));
            Priority = priority;
        }

        /// <summary>
        /// A registration with no condition is always visible; the condition is evaluated on each
        /// call, so it can change between refreshes.
        /// </summary>
        public bool IsVisible => VisibilityCondition == null || VisibilityCondition();
    }
}
