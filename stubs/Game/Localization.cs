// Stand-in for the game's localization: LocalizedString (a key and its arguments, looked up in the game's strings) and LocalizedTextUI.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LocalizedString
{
    // The game's strings (English) for the keys its scenes use.
    internal static readonly Dictionary<string, string> Strings = new Dictionary<string, string>
    {
        ["menu_host"] = "HOST GAME",
        ["menu_find"] = "FIND GAME",
        ["menu_settings"] = "SETTINGS",
        ["menu_quit"] = "QUIT GAME",
        ["settings_title"] = "SETTINGS",
        ["settings_apply"] = "APPLY",
        ["settings_back"] = "BACK",
        ["settings_subtitles"] = "Subtitles",
        ["settings_fullscreen"] = "Fullscreen",
        ["settings_master_volume"] = "Master Volume",
        ["settings_voicechat_volume"] = "Voice Chat Volume",
        ["settings_graphics"] = "Graphics",
        ["settings_vsync"] = "VSync",
        ["pause_header"] = "PAUSED",
        ["pause_continue"] = "CONTINUE",
        ["pause_invite"] = "INVITE FRIENDS",
        ["pause_settings"] = "SETTINGS",
        ["pause_lobby"] = "RETURN TO LOBBY",
        ["pause_main_menu"] = "MAIN MENU",
        ["pause_quit"] = "QUIT GAME",
        ["players_connected"] = "CONNECTED PLAYERS",
        ["player_joined"] = "{0} joined the game",
        ["player_left"] = "{0} left the game",
    };

    private readonly string key;
    private readonly string[] args;

    public LocalizedString(string key, params string[] args)
    {
        this.key = key;
        this.args = args;
    }

    // An unknown key comes back as it is, as the game shows a missing translation.
    public string SimpleLocalize()
    {
        if (key == null || !Strings.TryGetValue(key, out string text)) return key;
        return args != null && args.Length > 0 ? string.Format(text, args) : text;
    }
}

// Writes its key's string into the TMP text on its object once, at Start (a component destroyed before then never writes).
public class LocalizedTextUI : MonoBehaviour
{
    [SerializeField] private string key;

    internal string Key { get => key; set => key = value; }

    private void Start()
    {
        var text = GetComponent<TMP_Text>();
        if (text != null && !string.IsNullOrEmpty(key)) text.text = new LocalizedString(key).SimpleLocalize();
    }
}
