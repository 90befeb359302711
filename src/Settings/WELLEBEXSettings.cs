using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using WELLEBEX.Panels;

namespace WELLEBEX.Settings;

/// <summary>
/// Static class for managing WELLEBEX-specific setting items in the game's settings panel.
/// </summary>
public static class WELLEBEXSettings
{
    private static readonly SettingContainer _container = new();
    private static bool _initialized = false;
    private static MonoBehaviour _coroutineHost = null;
    private const string ContentPath = "settingsPanel/Panel/Scroll View/Viewport/Content";

    /// <summary>
    /// Gets the container managing all registered setting items.
    /// </summary>
    public static SettingContainer Container => _container;

    /// <summary>
    /// Gets the read-only collection of setting items.
    /// </summary>
    public static IReadOnlyList<ISettingItem> Items => _container.Items;

    /// <summary>
    /// Initializes the settings system.
    /// </summary>
    /// <param name="host">The MonoBehaviour host for running coroutines.</param>
    public static void Initialize(MonoBehaviour host)
    {
        if (_initialized) return;
        _initialized = true;
        _coroutineHost = host;

        // These subscriptions are made only once, because the _initialized guard above stops later
        // calls.
        _container.OnChangesMade += MarkChangesMade;
        SceneManager.sceneLoaded += OnSceneLoaded;

        // Without a host nothing is installed here; installing then waits for OnSettingsOpened.
        if (_coroutineHost != null)
        {
            _coroutineHost.StartCoroutine(InstallWhenReadyRoutine());
        }
    }

    // --- Facade Methods ---

    /// <summary>
    /// Creates and adds a toggle setting item to the container.
    /// </summary>
    public static ToggleSettingItem AddToggle(string id, string label, bool defaultValue,
        Action<bool> onApply = null, Action<bool> onChanged = null)
    {
        var item = _container.AddToggle(id, label, defaultValue, onApply, onChanged);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a slider setting item to the container.
    /// </summary>
    public static SliderSettingItem AddSlider(string id, string label, float minValue, float maxValue, float defaultValue,
        bool wholeNumbers = false, Func<float, string> valueFormatter = null, Action<float> onApply = null, Action<float> onChanged = null)
    {
        var item = _container.AddSlider(id, label, minValue, maxValue, defaultValue, wholeNumbers, valueFormatter, onApply, onChanged);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a dropdown setting item to the container.
    /// </summary>
    public static DropdownSettingItem AddDropdown(string id, string label, IList<string> options, int defaultIndex = 0,
        Action<int> onApply = null, Action<int> onChanged = null)
    {
        var item = _container.AddDropdown(id, label, options, defaultIndex, onApply, onChanged);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a dropdown based on an enum type.
    /// </summary>
    public static DropdownSettingItem AddDropdown<TEnum>(string id, string label, TEnum defaultValue = default,
        Action<TEnum> onApply = null, Action<TEnum> onChanged = null) where TEnum : struct, Enum
    {
        var item = _container.AddDropdown(id, label, defaultValue, onApply, onChanged);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a header setting item to the container.
    /// </summary>
    public static HeaderSettingItem AddHeader(string title)
    {
        var item = _container.AddHeader(title);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a header setting item with custom color.
    /// </summary>
    public static HeaderSettingItem AddHeader(string title, Color color)
    {
        var item = _container.AddHeader(title, color);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a header setting item with custom color specified as hex string.
    /// </summary>
    public static HeaderSettingItem AddHeader(string title, string hexColor)
    {
        var item = _container.AddHeader(title, hexColor);
        InstallItemIfOpen(item);
        return item;
    }

    public static HeaderSettingItem AddHeader(string id, string title, Color? color = null, TMP_FontAsset font = null, float? fontSize = null, FontStyles? fontStyle = null, float? height = null)
    {
        var item = _container.AddHeader(id, title, color, font, fontSize, fontStyle, height);
        InstallItemIfOpen(item);
        return item;
    }

    public static HeaderSettingItem AddHeader(string id, string title, string hexColor)
    {
        var item = _container.AddHeader(id, title, hexColor);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a category header setting item to the container.
    /// </summary>
    public static TextSettingItem AddCategory(string title)
    {
        var item = _container.AddCategory(title);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a category header setting item with custom color.
    /// </summary>
    public static TextSettingItem AddCategory(string title, Color color)
    {
        var item = _container.AddCategory(title, color);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a category header setting item with custom color specified as hex string.
    /// </summary>
    public static TextSettingItem AddCategory(string title, string hexColor)
    {
        var item = _container.AddCategory(title, hexColor);
        InstallItemIfOpen(item);
        return item;
    }

    public static TextSettingItem AddCategory(string id, string title, Color? color = null, TMP_FontAsset font = null, float? fontSize = null, FontStyles? fontStyle = null, float? height = null)
    {
        var item = _container.AddCategory(id, title, color, font, fontSize, fontStyle, height);
        InstallItemIfOpen(item);
        return item;
    }

    public static TextSettingItem AddCategory(string id, string title, string hexColor)
    {
        var item = _container.AddCategory(id, title, hexColor);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a text setting item to the container. Automatically generates an ID.
    /// </summary>
    public static TextSettingItem AddText(string text)
    {
        var item = _container.AddText(text);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a text setting item with custom color. Automatically generates an ID.
    /// </summary>
    public static TextSettingItem AddText(string text, Color color)
    {
        var item = _container.AddText(text, color);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a text setting item with custom color specified as hex string. Automatically generates an ID.
    /// </summary>
    public static TextSettingItem AddText(string text, string hexColor)
    {
        var item = _container.AddText(text, hexColor);
        InstallItemIfOpen(item);
        return item;
    }

    public static TextSettingItem AddText(string id, string text, Color? color = null, TMP_FontAsset font = null, float? fontSize = null, FontStyles? fontStyle = null, TextAlignmentOptions? alignment = null, float? height = null)
    {
        var item = _container.AddText(id, text, color, font, fontSize, fontStyle, alignment, height);
        InstallItemIfOpen(item);
        return item;
    }

    public static TextSettingItem AddText(string id, string text, string hexColor)
    {
        var item = _container.AddText(id, text, hexColor);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a space item to the container. Automatically generates an ID.
    /// </summary>
    public static SpaceSettingItem AddSpace(float height = 15f)
    {
        var item = _container.AddSpace(height);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a spacer item to the container. An alias for AddSpace.
    /// </summary>
    public static SpaceSettingItem AddSpacer(float height = 15f) => AddSpace(height);

    /// <summary>
    /// Creates and adds a divider item with a fixed height of 1.
    /// </summary>
    public static DividerSettingItem AddDivider(string id = null)
    {
        var item = _container.AddDivider(id);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a button setting item to the container.
    /// </summary>
    public static ButtonSettingItem AddButton(string id, string label, string buttonText, Action onClick)
    {
        var item = _container.AddButton(id, label, buttonText, onClick);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a button setting item with specific styling to the container.
    /// </summary>
    public static ButtonSettingItem AddButton(string id, string label, string buttonText, Action onClick,
        float? width = null, float? height = null, ButtonAlignment alignment = ButtonAlignment.Right,
        string buttonHex = null, string textHex = null, float? fontSize = null, bool squishTextToFit = true)
    {
        var item = _container.AddButton(id, label, buttonText, onClick, width, height, alignment, buttonHex, textHex, fontSize, squishTextToFit);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Registers an existing ButtonSettingItem into the container and instantiates it if the panel is currently open.
    /// Useful when reusing a ButtonSettingItem across a back-handler and reopening the panel.
    /// </summary>
    public static ButtonSettingItem AddButton(ButtonSettingItem item)
    {
        if (item == null) throw new ArgumentNullException(nameof(item));
        _container.AddItem(item);
        InstallItemIfOpen(item);
        return item;
    }

    /// <summary>
    /// Registers a new setting item programmatically and installs it in the UI if open.
    /// </summary>
    public static void AddItem(ISettingItem item)
    {
        if (item == null) return;
        // Unlike the facade Add methods, this skips items already registered, so it can be called
        // again to reinstall an item.
        if (!_container.Contains(item))
        {
            _container.AddItem(item);
        }
        InstallItemIfOpen(item);
    }

    /// <summary>
    /// Instantiates the given item if the settings panel is currently open in the game.
    /// </summary>
    private static void InstallItemIfOpen(ISettingItem item)
    {
        // Templates are found again on every call, so they always come from the panel as it is
        // now.
        var content = FindContentTransform();
        if (content != null)
        {
            var canvas = FindCanvas();
            var templates = SettingsTemplates.Discover(content, canvas?.transform);
            
            // Check if already instantiated
            if (content.Find(item.Id) == null)
            {
                item.Instantiate(content, templates);
            }
        }
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (_coroutineHost != null)
        {
            _coroutineHost.StartCoroutine(InstallWhenReadyRoutine());
        }
    }

    public static void OnSettingsOpened()
    {
        TryInstallElements();
        RefreshUI();
        SetApplyButtonInteractable(false);
    }

    /// <summary>
    /// The panel may not exist for some frames after a scene loads, so this tries once per frame
    /// and stops on the first success or after 120 frames.
    /// </summary>
    public static IEnumerator InstallWhenReadyRoutine()
    {
        // Retry for up to 120 frames
        for (int i = 0; i < 120; i++)
        {
            if (TryInstallElements()) yield break;
            yield return null;
        }
    }

    public static bool TryInstallElements()
    {
        var activeScene = SceneManager.GetActiveScene();
        // Returning false on the splash scene or an unnamed scene keeps the retry loop running
        // until a real scene is active.
        if (activeScene.name == "SplashScreen" || string.IsNullOrEmpty(activeScene.name)) return false;

        var canvasObj = FindCanvas();
        if (canvasObj == null) return false;

        var content = canvasObj.transform.Find(ContentPath);
        if (content == null) return false;

        var templates = SettingsTemplates.Discover(content, canvasObj.transform);

        foreach (var item in _container.Items)
        {
            if (content.Find(item.Id) == null)
            {
                item.Instantiate(content, templates);
            }
        }

        // True only means the panel was found; it says nothing about whether items were built.
        return true;
    }

    public static void MarkChangesMade()
    {
        // Activate native/game "Apply" button
        if (WELLEBEXPanel.CurrentOpenPanel != null)
        {
            WELLEBEXPanel.CurrentOpenPanel.NotifyChangesMade();
        }
        else
        {
            SetApplyButtonInteractable(true);

            if (StaticInstance<InitUI>.Instance != null)
            {
                try
                {
                    // The private changesMade field is set by reflection; if it is missing or
                    // setting it fails, the error is ignored and only the button state is changed.
                    var changesMadeField = typeof(InitUI).GetField("changesMade", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    changesMadeField?.SetValue(StaticInstance<InitUI>.Instance, true);
                }
                catch { }
            }
        }
    }

    public static void SetApplyButtonInteractable(bool interactable)
    {
        if (StaticInstance<InitUI>.Instance != null)
        {
            try
            {
                var applyBtnField = typeof(InitUI).GetField("applyButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // When the private field gives no button, the code falls back to searching the
                // canvas by name.
                if (applyBtnField?.GetValue(StaticInstance<InitUI>.Instance) is Button applyBtn && applyBtn != null)
                {
                    applyBtn.interactable = interactable;
                    return;
                }
            }
            catch { }
        }

        var canvasObj = FindCanvas();
        if (canvasObj != null)
        {
            var btns = canvasObj.GetComponentsInChildren<Button>(true);
            foreach (var btn in btns)
            {
                if (btn.gameObject.name == "ApplyButton")
                {
                    btn.interactable = interactable;
                    break;
                }
            }
        }
    }

    public static void ApplyPending()
    {
        _container.ApplyPending();
        // The Apply button is disabled after applying, because no edits are left pending.
        SetApplyButtonInteractable(false);
    }

    public static void RevertPending()
    {
        _container.RevertPending();
        SetApplyButtonInteractable(false);
    }

    public static void RefreshUI()
    {
        _container.RefreshUI();
    }

    public static Transform FindContentTransform()
    {
        var canvas = FindCanvas();
        return canvas == null ? null : canvas.transform.Find(ContentPath);
    }

    public static GameObject FindCanvas()
    {
        // GameObject.Find only returns active objects; the slower search below also finds an
        // inactive canvas, but only one that belongs to a loaded scene, which excludes assets and
        // prefabs.
        var go = GameObject.Find("InGameUICanvas");
        if (go != null) return go;

        var allObjects = Resources.FindObjectsOfTypeAll<GameObject>();
        foreach (var obj in allObjects)
        {
            if (obj.name == "InGameUICanvas" && obj.scene.IsValid()) return obj;
        }
        return null;
    }

    public static void Shutdown()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        // The OnChangesMade handler is taken off too, since Initialize attaches it again.
        _container.OnChangesMade -= MarkChangesMade;
        _container.DestroyItems();
        _coroutineHost = null;
        _initialized = false;
    }
}
