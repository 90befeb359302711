// Stand-in for launching the modded game: the start's logic (used by the start program and the tests). It makes the
// game folder, runs BepInEx's chainloader, loads the main menu, then plays the player's and the other players' part
// with typed commands, each followed by one frame.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameHost
{
    private static TextWriter output = TextWriter.Null;
    private static bool quit;

    public static void Start(string gameRoot, TextWriter output)
    {
        GameHost.output = output;
        quit = false;
        EngineHost.Reset();
        Scenes.Register();
        string plugins = Path.Combine(gameRoot, "BepInEx", "plugins");
        Directory.CreateDirectory(plugins);
        Directory.CreateDirectory(Path.Combine(gameRoot, "BepInEx", "config"));
        string dll = Path.Combine(AppContext.BaseDirectory, "WELLEBEX-Lib.dll");
        string target = Path.Combine(plugins, "WELLEBEX-Lib.dll");
        if (File.Exists(dll) && (!File.Exists(target) || File.GetLastWriteTimeUtc(dll) > File.GetLastWriteTimeUtc(target)))
            File.Copy(dll, target, true);
        Chainloader.Start(gameRoot);
        SceneManager.LoadScene("MainMenu");
        EngineHost.Step();
    }

    // Runs one command and one frame (wait: its frames); returns what the command printed (also written to the output).
    public static string Execute(string line)
    {
        var text = new StringBuilder();
        line = line.Trim();
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        bool step = true;
        try
        {
            switch (command)
            {
                case "":
                    step = false;
                    break;
                case "click":
                    if (Find(rest, text) is GameObject clicked && !EngineHost.Click(clicked))
                        text.AppendLine($"nothing to click at {rest} (inactive, blocked or not interactable)");
                    break;
                case "hover":
                    if (Find(rest, text) is GameObject entered) EngineHost.PointerEnter(entered);
                    break;
                case "leave":
                    if (Find(rest, text) is GameObject left) EngineHost.PointerExit(left);
                    break;
                case "key":
                    if (Enum.TryParse(rest, true, out KeyCode key)) EngineHost.PressKey(key);
                    else text.AppendLine($"unknown key: {rest}");
                    break;
                case "slide":
                {
                    SplitLast(rest, out string path, out string value);
                    if (Find(path, text) is GameObject go)
                    {
                        var slider = go.GetComponentInChildren<Slider>();
                        if (slider == null) text.AppendLine($"no active slider at {path}");
                        else slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                    }
                    break;
                }
                case "select":
                {
                    SplitLast(rest, out string path, out string index);
                    if (Find(path, text) is GameObject go)
                    {
                        var dropdown = go.GetComponentInChildren<TMP_Dropdown>();
                        if (dropdown == null) text.AppendLine($"no active dropdown at {path}");
                        else dropdown.value = int.Parse(index, CultureInfo.InvariantCulture);
                    }
                    break;
                }
                case "wait":
                    EngineHost.RunSeconds(float.Parse(rest, CultureInfo.InvariantCulture));
                    step = false;
                    break;
                case "join":
                    if (StaticInstance<InGameUI>.Instance == null) text.AppendLine($"cannot join {rest}: not in a game");
                    else PlayerController.Spawn(rest, false);
                    break;
                case "tree":
                    Tree(rest, text);
                    break;
                case "quit":
                    quit = true;
                    step = false;
                    break;
                default:
                    text.AppendLine($"unknown command: {line}");
                    break;
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }
        output.Write(text.ToString());
        output.Flush();
        if (step) EngineHost.Step();
        return text.ToString();
    }

    public static void Stop()
    {
        EngineHost.Reset();
        output = TextWriter.Null;
    }

    public static void Run(TextReader input, TextWriter output, string gameRoot)
    {
        Start(gameRoot, output);
        string line;
        while (!quit && !EngineHost.QuitRequested && (line = input.ReadLine()) != null) Execute(line);
        Stop();
    }

    // PATH: the first segment names a root object (active roots first), the rest is found below it by Transform.Find.
    private static GameObject Find(string path, StringBuilder text)
    {
        int slash = path.IndexOf('/');
        string rootName = slash < 0 ? path : path.Substring(0, slash);
        GameObject root = null;
        foreach (var go in EngineHost.GetRootObjects())
            if (go.name == rootName && (root == null || (go.activeSelf && !root.activeSelf))) root = go;
        Transform found = root == null ? null : slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
        if (found == null) text.AppendLine($"no object at {path}");
        return found?.gameObject;
    }

    private static void SplitLast(string rest, out string path, out string last)
    {
        int space = rest.LastIndexOf(' ');
        path = space < 0 ? rest : rest.Substring(0, space).Trim();
        last = space < 0 ? "" : rest.Substring(space + 1);
    }

    // The screen: active objects, one a line, two spaces a level, with text, [off] and value.
    private static void Tree(string path, StringBuilder text)
    {
        if (path.Length == 0)
        {
            foreach (var root in EngineHost.GetRootObjects()) if (root.activeSelf) Print(root.transform, 0, text);
            return;
        }
        var go = Find(path, text);
        if (go == null) return;
        if (!go.activeInHierarchy) text.AppendLine($"{path} is not active");
        else Print(go.transform, 0, text);
    }

    private static void Print(Transform t, int depth, StringBuilder text)
    {
        text.Append(' ', depth * 2).Append(t.name);
        var label = t.GetComponent<TMP_Text>();
        if (label != null) text.Append(" \"").Append((label.text ?? "").Replace("\n", "\\n")).Append('"');
        var selectable = t.GetComponent<Selectable>();
        if (selectable != null && !selectable.interactable) text.Append(" [off]");
        if (t.GetComponent<Toggle>() is Toggle toggle && toggle != null) text.Append(toggle.isOn ? " on" : " off");
        if (t.GetComponent<Slider>() is Slider slider && slider != null) text.Append(' ').Append(slider.value.ToString(CultureInfo.InvariantCulture));
        if (t.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown && dropdown != null) text.Append(' ').Append(dropdown.value);
        text.AppendLine();
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) Print(child, depth + 1, text);
    }
}
