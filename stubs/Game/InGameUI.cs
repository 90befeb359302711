// Stand-in for the game's InGameUI: the game scene's UI singleton (pause menu, player cards, info banner, subtitles),
// driven by Escape and Return.
using System.Collections;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class InGameUI : StaticInstance<InGameUI>
{
    [SerializeField] private GameObject pauseMenu;
    [SerializeField] private EscapePlayerUI escapePlayerPrefab;
    [SerializeField] private Transform escapePlayerParent;
    [SerializeField] private TMP_Text playerCountText;
    [SerializeField] private GameObject infoObject;
    [SerializeField] private TMP_Text infoText;
    [SerializeField] private AudioClip infoClip;
    [SerializeField] private Transform subtitlesParent;
    [SerializeField] private GameObject subtitlePrefab;

    private Coroutine infoRoutine;

    public static bool IsGamePaused { get; private set; }

    internal bool Started { get; private set; }

    internal void SetParts(GameObject pause, EscapePlayerUI cardPrefab, Transform cardParent, TMP_Text countText,
        GameObject info, TMP_Text infoLabel, AudioClip clip, Transform subtitles, GameObject subtitle)
    {
        pauseMenu = pause; escapePlayerPrefab = cardPrefab; escapePlayerParent = cardParent; playerCountText = countText;
        infoObject = info; infoText = infoLabel; infoClip = clip; subtitlesParent = subtitles; subtitlePrefab = subtitle;
    }

    private void Awake()
    {
        Instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        IsGamePaused = false;
        pauseMenu.SetActive(false);
        foreach (var player in PlayerController.AllPlayers.ToArray()) AddPlayerCard(player);
        Started = true;
        RecalculateCursorLock();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) CalculateEscape();
        if (Input.GetKeyDown(KeyCode.Return)) CalculateEnter();
    }

    private void OnDestroy()
    {
        IsGamePaused = false;
        if (ReferenceEquals(Instance, this)) Instance = null;
    }

    // Escape: closes the settings panel when it is open, else pauses or resumes.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CalculateEscape()
    {
        if (InitUI.Instance != null && InitUI.Instance.IsSettingsOpen) InitUI.Instance.CloseSettings();
        else SetPauseStatus(!IsGamePaused);
    }

    // Return: answers Yes to the popup on top, if any.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CalculateEnter()
    {
        if (InitUI.PopupManager != null && InitUI.PopupManager.GetPopupCount > 0) InitUI.PopupManager.GetPopup(0).ClickYes_Btn();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPauseStatus(bool state)
    {
        IsGamePaused = state;
        pauseMenu.SetActive(state);
        RecalculateCursorLock();
    }

    // The cursor is free while the game is paused or the settings are open, else locked to the view.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RecalculateCursorLock()
    {
        bool free = IsGamePaused || (InitUI.Instance != null && InitUI.Instance.IsSettingsOpen);
        Cursor.lockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = free;
    }

    internal void AddPlayerCard(PlayerController player)
    {
        var card = Instantiate(escapePlayerPrefab, escapePlayerParent);
        card.name = "EscapePlayerUI_" + player.PlayerData.username;
        card.Initialize(player);
        ShowPlayerCount();
    }

    internal void ShowPlayerCount() => playerCountText.text = $"({PlayerController.AllPlayers.Count}/4)";

    // The game's own info banner (e.g. when a player joins).
    internal void ShowInfo(string message)
    {
        if (infoRoutine != null) StopCoroutine(infoRoutine);
        infoRoutine = StartCoroutine(Info(message));
    }

    private IEnumerator Info(string message)
    {
        InitUI.PlayUISFX(infoClip);
        infoObject.SetActive(true);
        infoText.text = message;
        yield return new WaitForSecondsRealtime(3f);
        infoText.text = "";
        infoObject.SetActive(false);
        infoRoutine = null;
    }
}
