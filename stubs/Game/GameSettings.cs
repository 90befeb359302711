// Stand-in for the game's settings rows: GameSetting (the row's name label) and its toggle, slider and dropdown kinds.
// A row starts reporting edits to InitUI at its Start; Apply keeps the shown value, Revert puts the kept one back.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSetting : MonoBehaviour
{
    [SerializeField] private TMP_Text settingNameText;

    internal TMP_Text SettingNameText { get => settingNameText; set => settingNameText = value; }

    internal virtual void Apply() { }
    internal virtual void Revert() { }

    protected void Changed()
    {
        if (InitUI.Instance != null) InitUI.Instance.SettingChanged();
    }
}

public class ToggleSetting : GameSetting
{
    [SerializeField] private Toggle toggle;
    private bool applied;
    private bool started;

    internal Toggle Toggle { set => toggle = value; }

    private void Start()
    {
        applied = toggle.isOn;
        started = true;
        toggle.onValueChanged.AddListener(_ => Changed());
    }

    internal override void Apply() { if (started) applied = toggle.isOn; }
    internal override void Revert() { if (started) toggle.SetIsOnWithoutNotify(applied); }
}

public class SliderSetting : GameSetting
{
    [SerializeField] private TMP_Text valueText;
    [SerializeField] private Slider slider;
    private float applied;
    private bool started;

    internal void Set(TMP_Text value, Slider slider) { valueText = value; this.slider = slider; }

    private void Start()
    {
        applied = slider.value;
        started = true;
        slider.onValueChanged.AddListener(v => { ShowValue(); Changed(); });
    }

    internal void ShowValue() => valueText.text = slider.value.ToString("0");

    internal override void Apply() { if (started) applied = slider.value; }
    internal override void Revert() { if (started) { slider.SetValueWithoutNotify(applied); ShowValue(); } }
}

public class DropdownSetting : GameSetting
{
    [SerializeField] private TMP_Dropdown dropdown;
    private int applied;
    private bool started;

    internal TMP_Dropdown Dropdown { set => dropdown = value; }

    private void Start()
    {
        applied = dropdown.value;
        started = true;
        dropdown.onValueChanged.AddListener(_ => Changed());
    }

    internal override void Apply() { if (started) applied = dropdown.value; }
    internal override void Revert() { if (started) dropdown.SetValueWithoutNotify(applied); }
}
