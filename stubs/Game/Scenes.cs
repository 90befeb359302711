// Stand-in for the game's scene files: "MainMenu", "Game" and the kept "InitUI" objects, built in code.
// A scene's roots are built inactive and switched on at the end, so their components wake up with the scene complete.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal static class Scenes
{
    private static EscapePlayerUI cardPrefab;
    private static GameObject subtitlePrefab;

    internal static void Register()
    {
        cardPrefab = null;
        subtitlePrefab = null;
        EngineHost.RegisterScene("MainMenu", BuildMainMenu);
        EngineHost.RegisterScene("Game", BuildGame);
    }

    // ---- scenes ----

    private static void BuildMainMenu()
    {
        if (InitUI.Instance == null) BuildInitUI();

        var eventSystem = Root("EventSystem");
        eventSystem.AddComponent<EventSystem>();

        var menuCanvas = Root("MainMenuCanvas", typeof(RectTransform));
        menuCanvas.AddComponent<Canvas>();
        var buttons = UI("Buttons", menuCanvas.transform);
        buttons.AddComponent<VerticalLayoutGroup>();
        var host = MenuButton("StartHostButton", buttons.transform, "menu_host", nameof(ButtonFunctions.StartHost_Btn));
        MenuButton("FindGameButton", buttons.transform, "menu_find", nameof(ButtonFunctions.FindGame_Btn));
        MenuButton("SettingsButton", buttons.transform, "menu_settings", nameof(ButtonFunctions.OpenSettings_Btn));
        MenuButton("QuitGameButton", buttons.transform, "menu_quit", nameof(ButtonFunctions.Quit_Btn));

        var manager = Root("MainMenuManager");
        manager.AddComponent<MainMenuManager>().HostButton = host;

        var canvas = Root("InGameUICanvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        SettingsPanel(canvas.transform);

        Activate(eventSystem, menuCanvas, canvas, manager);
    }

    private static void BuildGame()
    {
        var eventSystem = Root("EventSystem");
        eventSystem.AddComponent<EventSystem>();

        var canvas = Root("InGameUICanvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>();

        // pausePanel: Buttons/Buttons on the left, Players/Players (header row and cards) on the right.
        var pause = UI("pausePanel", canvas.transform);
        pause.AddComponent<Image>();
        pause.SetActive(false);
        var buttons = UI("Buttons", UI("Buttons", pause.transform).transform);
        buttons.AddComponent<VerticalLayoutGroup>();
        Localized(Text("Header", buttons.transform, ""), "pause_header");
        MenuButton("ContinueButton", buttons.transform, "pause_continue", nameof(ButtonFunctions.Continue_Btn));
        MenuButton("InviteButton", buttons.transform, "pause_invite", nameof(ButtonFunctions.Invite_Btn));
        MenuButton("SettingsButton", buttons.transform, "pause_settings", nameof(ButtonFunctions.OpenSettings_Btn));
        MenuButton("ReturnToLobby", buttons.transform, "pause_lobby", nameof(ButtonFunctions.ReturnToLobby_Btn));
        MenuButton("ReturnToMainMenu", buttons.transform, "pause_main_menu", nameof(ButtonFunctions.ReturnToMainMenu_Btn));
        MenuButton("QuitButton", buttons.transform, "pause_quit", nameof(ButtonFunctions.Quit_Btn));
        var players = UI("Players", UI("Players", pause.transform).transform);
        players.AddComponent<VerticalLayoutGroup>();
        var top = UI("Top", players.transform);
        top.AddComponent<HorizontalLayoutGroup>();
        Localized(Text("ConnectedPlayers", top.transform, ""), "players_connected");
        var count = Text("ConnectedPlayersCountIndicatorText", top.transform, "(0/4)");

        SettingsPanel(canvas.transform);

        var info = UI("InfoBanner", canvas.transform);
        info.AddComponent<Image>();
        info.SetActive(false);
        var infoText = Text("InfoText", info.transform, "");

        var subtitles = UI("Subtitles", canvas.transform);
        subtitles.AddComponent<VerticalLayoutGroup>();

        if (cardPrefab == null) cardPrefab = CardPrefab();
        if (subtitlePrefab == null) subtitlePrefab = SubtitlePrefab();

        var ui = Root("InGameUI");
        ui.AddComponent<InGameUI>().SetParts(pause, cardPrefab, players.transform, count, info, infoText,
            AudioClip.Create("InfoNotification", 22050, 1, 44100, false), subtitles.transform, subtitlePrefab);

        PlayerController.Spawn("LocalPlayer", true);
        PlayerController.Spawn("Friend", false);

        Activate(eventSystem, canvas, ui);
    }

    // Kept across scenes: InitUI with PopupManager, the popup canvas and the popup prefabs.
    private static void BuildInitUI()
    {
        var root = Root("InitUI");
        var popupCanvas = UI("PopupCanvas", root.transform);
        popupCanvas.AddComponent<Canvas>();
        var prefabs = new List<Popup>();
        foreach (AllPopups type in Enum.GetValues(typeof(AllPopups))) prefabs.Add(PopupPrefab(type));
        root.AddComponent<PopupManager>().SetPrefabs(popupCanvas.transform, prefabs);
        root.AddComponent<InitUI>();
        UnityEngine.Object.DontDestroyOnLoad(root);
        root.SetActive(true);
    }

    // ---- parts ----

    // InGameUICanvas/settingsPanel/Panel: Title, Scroll View/Viewport/Content with the setting rows, ApplyButton, BackButton.
    private static void SettingsPanel(Transform canvas)
    {
        var settings = UI("settingsPanel", canvas);
        settings.AddComponent<Image>();
        settings.SetActive(false);
        var panel = UI("Panel", settings.transform);
        panel.AddComponent<Image>();
        Localized(Text("Title", panel.transform, ""), "settings_title");
        var content = UI("Content", UI("Viewport", UI("Scroll View", panel.transform).transform).transform);
        content.AddComponent<VerticalLayoutGroup>();
        content.AddComponent<ContentSizeFitter>();
        Line(content.transform);
        ToggleRow("subtitlesToggle", content.transform, "settings_subtitles", true);
        ToggleRow("fullscreenToggle", content.transform, "settings_fullscreen", true);
        Line(content.transform);
        SliderRow("masterVolumeSlider", content.transform, "settings_master_volume", 80f);
        SliderRow("voicechatVolumeSlider", content.transform, "settings_voicechat_volume", 100f);
        Line(content.transform);
        DropdownRow("graphicsDrowdown", content.transform, "settings_graphics", new List<string> { "Low", "Medium", "High" }, 2);
        DropdownRow("m_VSyncDropdown", content.transform, "settings_vsync", new List<string> { "Off", "On" }, 1);
        // Apply and Back are wired by InitUI when it binds the scene's panel, so a copy of them calls nothing of the game.
        var apply = MenuButton("ApplyButton", panel.transform, "settings_apply", null);
        apply.interactable = false;
        MenuButton("BackButton", panel.transform, "settings_back", null);
    }

    private static void Line(Transform content)
    {
        var line = UI("Line", content);
        line.AddComponent<Image>();
        line.AddComponent<LayoutElement>();
    }

    // A row: the setting's name in Text/OptionText, written in the game's language when the row is built (no LocalizedTextUI).
    private static GameObject Row(string name, Transform content, string key, out TMP_Text label)
    {
        var row = UI(name, content);
        row.AddComponent<LayoutElement>();
        row.AddComponent<HorizontalLayoutGroup>();
        label = Text("OptionText", UI("Text", row.transform).transform, new LocalizedString(key).SimpleLocalize());
        return row;
    }

    private static void ToggleRow(string name, Transform content, string key, bool isOn)
    {
        var row = Row(name, content, key, out var label);
        var check = UI("Check", row.transform);
        check.transform.SetSiblingIndex(0);
        var box = check.AddComponent<Image>();
        var mark = UI("Checkmark", check.transform).AddComponent<Image>();
        var toggle = row.AddComponent<Toggle>();
        toggle.targetGraphic = box;
        toggle.graphic = mark;
        toggle.SetIsOnWithoutNotify(isOn);
        var setting = row.AddComponent<ToggleSetting>();
        setting.SettingNameText = label;
        setting.Toggle = toggle;
    }

    private static void SliderRow(string name, Transform content, string key, float value)
    {
        var row = Row(name, content, key, out var label);
        var slider = UI("Slider", row.transform).AddComponent<Slider>();
        slider.minValue = 0f;
        slider.maxValue = 100f;
        slider.wholeNumbers = true;
        slider.SetValueWithoutNotify(value);
        var setting = row.AddComponent<SliderSetting>();
        setting.SettingNameText = label;
        setting.Set(Text("ValueText", row.transform, ""), slider);
        setting.ShowValue();
    }

    private static void DropdownRow(string name, Transform content, string key, List<string> options, int value)
    {
        var row = Row(name, content, key, out var label);
        var dropdownObject = UI("Dropdown", row.transform);
        dropdownObject.AddComponent<Image>();
        var caption = Text("Label", dropdownObject.transform, "");
        var template = UI("Template", dropdownObject.transform);
        template.SetActive(false);
        var item = Text("Item Label", UI("Item", template.transform).transform, "");
        var dropdown = dropdownObject.AddComponent<TMP_Dropdown>();
        dropdown.captionText = caption;
        dropdown.itemText = item;
        dropdown.AddOptions(options);
        dropdown.SetValueWithoutNotify(value);
        var setting = row.AddComponent<DropdownSetting>();
        setting.SettingNameText = label;
        setting.Dropdown = dropdown;
    }

    // A button of the game's menus: Button, Image, ButtonFunctions (calling `function`, when given), CanvasGroup, ButtonAnimation,
    // and its label in the child "Text".
    private static Button MenuButton(string name, Transform parent, string key, string function)
    {
        var go = UI(name, parent);
        var image = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.targetGraphic = image;
        if (function != null) go.AddComponent<ButtonFunctions>().Function = function;
        go.AddComponent<CanvasGroup>();
        go.AddComponent<ButtonAnimation>();
        Localized(Text("Text", go.transform, ""), key);
        return button;
    }

    // The popup prefab of a kind: Title, CloseButton, DescriptionArea/DescriptionText, Loading (the spinner),
    // Buttons (YesButton, NoButton, each with its Text).
    private static Popup PopupPrefab(AllPopups type)
    {
        var (title, message, yes, no) = type switch
        {
            AllPopups.Alert => ("ALERT", "Something happened.", "OK", "NO"),
            AllPopups.AcceptDecline => ("INVITE", "Do you accept?", "ACCEPT", "DECLINE"),
            AllPopups.Loading => ("LOADING", "Loading...", "OK", "CANCEL"),
            _ => ("ARE YOU SURE?", "Do you want to continue?", "YES", "NO"),
        };
        var root = new GameObject(type + "Popup", typeof(RectTransform));
        root.AddComponent<Image>();
        var titleText = Text("Title", root.transform, title);
        var close = UI("CloseButton", root.transform);
        close.AddComponent<Button>().targetGraphic = close.AddComponent<Image>();
        Text("Text", close.transform, "X");
        var messageText = Text("DescriptionText", UI("DescriptionArea", root.transform).transform, message);
        var loading = UI("Loading", root.transform);
        loading.AddComponent<Image>();
        var holder = UI("Buttons", root.transform);
        holder.AddComponent<HorizontalLayoutGroup>();
        var yesButton = UI("YesButton", holder.transform);
        yesButton.AddComponent<Button>().targetGraphic = yesButton.AddComponent<Image>();
        var yesText = Text("Text", yesButton.transform, yes);
        var noButton = UI("NoButton", holder.transform);
        noButton.AddComponent<Button>().targetGraphic = noButton.AddComponent<Image>();
        var noText = Text("Text", noButton.transform, no);

        bool hasNo = type == AllPopups.Menu || type == AllPopups.AcceptDecline;
        noButton.SetActive(hasNo);
        close.SetActive(hasNo);
        loading.SetActive(type == AllPopups.Loading);
        holder.SetActive(type != AllPopups.Loading);

        var popup = root.AddComponent<Popup>();
        popup.SetParts(titleText, messageText, yesText, noText, holder, yesButton, noButton, close, hasNo, (RectTransform)loading.transform);
        EngineHost.MakePrefab(root);
        return popup;
    }

    // The player card prefab: PlayerIcon, PlayerName, KickButton, VoiceSide (VoiceIcon, VoiceChatSlider 0..2).
    private static EscapePlayerUI CardPrefab()
    {
        var root = new GameObject("EscapePlayerUI", typeof(RectTransform));
        root.AddComponent<Image>();
        root.AddComponent<LayoutElement>();
        var icon = UI("PlayerIcon", root.transform).AddComponent<Image>();
        var name = Text("PlayerName", root.transform, "Player");
        var kickObject = UI("KickButton", root.transform);
        var kick = kickObject.AddComponent<Button>();
        kick.targetGraphic = kickObject.AddComponent<Image>();
        var voiceSide = UI("VoiceSide", root.transform);
        UI("VoiceIcon", voiceSide.transform).AddComponent<Image>();
        var slider = UI("VoiceChatSlider", voiceSide.transform).AddComponent<Slider>();
        slider.minValue = 0f;
        slider.maxValue = 2f;
        slider.SetValueWithoutNotify(1f);
        var card = root.AddComponent<EscapePlayerUI>();
        card.SetParts(icon, name, kick, voiceSide, slider);
        EngineHost.MakePrefab(root);
        return card;
    }

    // The subtitle prefab: a box holding a TMP text.
    private static GameObject SubtitlePrefab()
    {
        var root = new GameObject("Subtitle", typeof(RectTransform));
        root.AddComponent<Image>();
        root.AddComponent<CanvasGroup>();
        Text("Text", root.transform, "");
        EngineHost.MakePrefab(root);
        return root;
    }

    // ---- helpers ----

    private static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.SetActive(false);
        return go;
    }

    private static void Activate(params GameObject[] roots)
    {
        foreach (var root in roots) root.SetActive(true);
    }

    // A UI object (RectTransform) under parent; components are added after parenting, so they wake with the scene.
    private static GameObject UI(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    private static TMP_Text Text(string name, Transform parent, string text)
    {
        var tmp = UI(name, parent).AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        FontManager.ApplyGameFontToCurrent(tmp);
        return tmp;
    }

    private static TMP_Text Localized(TMP_Text text, string key)
    {
        text.gameObject.AddComponent<LocalizedTextUI>().Key = key;
        text.text = new LocalizedString(key).SimpleLocalize();
        return text;
    }
}
