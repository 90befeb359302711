// Stand-in for the game's InitUI: the kept UI singleton (popups, UI sounds) that runs the settings panel of the scene that loads.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InitUI : StaticInstance<InitUI>
{
    [SerializeField] private bool changesMade;
    [SerializeField] private Button applyButton;
    [SerializeField] private GameObject settingsPanel;

    public static PopupManager PopupManager { get; private set; }

    public bool IsSettingsOpen => settingsPanel != null && settingsPanel.activeSelf;

    private void Awake()
    {
        Instance = this;
        PopupManager = GetComponent<PopupManager>();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        if (ReferenceEquals(Instance, this)) { Instance = null; PopupManager = null; }
    }

    // Binds the settings panel of the scene's InGameUICanvas and wires its Apply and Back buttons.
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        var canvas = GameObject.Find("InGameUICanvas");
        settingsPanel = canvas != null ? canvas.transform.Find("settingsPanel")?.gameObject : null;
        applyButton = settingsPanel != null ? settingsPanel.transform.Find("Panel/ApplyButton")?.GetComponent<Button>() : null;
        changesMade = false;
        if (settingsPanel == null) return;
        applyButton.onClick.AddListener(ApplyChanges_Btn);
        settingsPanel.transform.Find("Panel/BackButton").GetComponent<Button>().onClick.AddListener(CloseSettings);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenSettings_Btn()
    {
        settingsPanel.SetActive(true);
        changesMade = false;
        applyButton.interactable = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyChanges_Btn()
    {
        foreach (var setting in settingsPanel.GetComponentsInChildren<GameSetting>(true)) setting.Apply();
        changesMade = false;
        applyButton.interactable = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RevertAllChanges()
    {
        foreach (var setting in settingsPanel.GetComponentsInChildren<GameSetting>(true)) setting.Revert();
        changesMade = false;
        applyButton.interactable = false;
    }

    // The Back button: pending changes are reverted, then the panel closes.
    internal void CloseSettings()
    {
        if (changesMade) RevertAllChanges();
        settingsPanel.SetActive(false);
    }

    // A vanilla setting row was edited.
    internal void SettingChanged()
    {
        changesMade = true;
        applyButton.interactable = true;
    }

    public static void PlayUISFX(AudioClip clip, float volume = 1f)
    {
    }

    public void PlayClickSFX() => PlayUISFX(null);

    public void PlayHoverSFX() => PlayUISFX(null);
}
