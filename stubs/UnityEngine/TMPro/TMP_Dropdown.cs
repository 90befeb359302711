// Stand-in for TextMeshPro's TMP_Dropdown (TMPro): options and value with onValueChanged; the chosen option's text goes to captionText.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Unlike TMP's dropdown, no list opens on click and options carry text only, with no image, so
    /// the value changes only through code.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            private string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
            public DropdownEvent() { }
        }

        private TMP_Text m_CaptionText;
        private TMP_Text m_ItemText;
        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        /// <summary>
        /// Stored only; unlike TMP, no item list is ever built from it.
        /// </summary>
        public TMP_Text itemText { get => m_ItemText; set => m_ItemText = value; }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        public void AddOptions(List<string> options)
        {
            foreach (var o in options) m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        // A new list, so a clone never shares its options with the original.
        public void ClearOptions()
        {
            m_Options = new List<OptionData>();
            m_Value = 0;
            RefreshShownValue();
        }

        private void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Options.Count > 0
                ? m_Options[m_Value < 0 ? 0 : m_Value >= m_Options.Count ? m_Options.Count - 1 : m_Value].text
                : "";
        }

        // As TMP: ignored when unchanged or when there are no options; clamped to the options.
        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = input < 0 ? 0 : input >= m_Options.Count ? m_Options.Count - 1 : input;
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
    }
}
