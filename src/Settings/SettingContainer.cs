using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using WELLEBEX.Core;
using UnityEngine;

namespace WELLEBEX.Settings;

/// <summary>
/// Container class for managing setting items and their state.
/// </summary>
public class SettingContainer
{
    /// <summary>
    /// Items are kept in insertion order, which is the order they are instantiated, applied,
    /// reverted and refreshed in; duplicates are not rejected.
    /// </summary>
    private readonly List<ISettingItem> _items = new();

    /// <summary>
    /// Gets the read-only collection of setting items.
    /// </summary>
    public IReadOnlyList<ISettingItem> Items => _items.AsReadOnly();

    /// <summary>
    /// Gets whether any item in the container has pending changes.
    /// </summary>
    public bool HasPendingChanges => _items.Any(i => i.HasPendingChanges);

    /// <summary>
    /// Checks if the container contains a specific item instance.
    /// </summary>
    public bool Contains(ISettingItem item) => item != null && _items.Contains(item);

    /// <summary>
    /// Checks if the container contains an item with the specified ID.
    /// </summary>
    public bool Contains(string id) => !string.IsNullOrEmpty(id) && _items.Any(i => i.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Event raised when a setting item is added to the container.
    /// </summary>
    public event Action<ISettingItem> OnItemAdded;

    /// <summary>
    /// Event raised when any setting in the container has changes made.
    /// </summary>
    public event Action OnChangesMade;

    /// <summary>
    /// Adds a setting item to the container.
    /// </summary>
    public void AddItem(ISettingItem item)
    {
        // A null item is rejected here so that Apply, Revert, RefreshUI and Destroy never meet a
        // null entry later.
        if (item == null) throw new ArgumentNullException(nameof(item));
        _items.Add(item);
        // Subscribers run after the item is already in the list, so they can see it through Items
        // or Contains.
        OnItemAdded?.Invoke(item);
    }

    /// <summary>
    /// Notifies that changes have been made to the settings.
    /// </summary>
    public void NotifyChangesMade()
    {
        OnChangesMade?.Invoke();
    }

    /// <summary>
    /// Applies pending changes to all setting items.
    /// </summary>
    public void ApplyPending()
    {
        // Every item is applied, not only those with pending changes, so each item's Apply must do
        // nothing harmful when nothing changed.
        foreach (var item in _items)
        {
            item.Apply();
        }
    }

    /// <summary>
    /// Reverts pending changes to all setting items.
    /// </summary>
    public void RevertPending()
    {
        // As with ApplyPending, Revert is called on every item whether or not it has pending
        // changes.
        foreach (var item in _items)
        {
            item.Revert();
        }
    }

    /// <summary>
    /// Refreshes UI for all setting items.
    /// </summary>
    public void RefreshUI()
    {
        foreach (var item in _items)
        {
            item.RefreshUI();
        }
    }

    /// <summary>
    /// Destroys UI elements for all setting items and clears the container.
    /// </summary>
    public void DestroyItems()
    {
        // If an item's Destroy throws, the loop stops and the list is not cleared, so the
        // remaining items stay registered.
        foreach (var item in _items)
        {
            item.Destroy();
        }
        // Clearing after the loop means a later AddItem starts from an empty list.
        _items.Clear();
    }

    /// <summary>
    /// Creates and adds a toggle setting item to the container.
    /// </summary>
    /// <param name="id">Unique identifier for the setting.</param>
    /// <param name="label">Display label for the setting.</param>
    /// <param name="defaultValue">Default boolean value for the toggle.</param>
    /// <param name="onApply">Optional action to perform when applying the setting.</param>
    /// <param name="onChanged">Optional action to perform when the value changes.</param>
    public ToggleSettingItem AddToggle(string id, string label, bool defaultValue,
        Action<bool> onApply = null, Action<bool> onChanged = null)
    {
        // The caller's onChanged runs before the container is told, so listeners on OnChangesMade
        // see the caller's side effects already done.
        var item = new ToggleSettingItem(id, label, defaultValue, onApply, val =>
        {
            onChanged?.Invoke(val);
            NotifyChangesMade();
        });
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a slider setting item to the container.
    /// </summary>
    /// <param name="id">Unique identifier for the setting.</param>
    /// <param name="label">Display label for the setting.</param>
    /// <param name="minValue">Minimum value for the slider.</param>
    /// <param name="maxValue">Maximum value for the slider.</param>
    /// <param name="defaultValue">Default value for the slider.</param>
    /// <param name="wholeNumbers">Whether the slider should use whole numbers only.</param>
    /// <param name="valueFormatter">Optional function to format the displayed value.</param>
    /// <param name="onApply">Optional action to perform when applying the setting.</param>
    /// <param name="onChanged">Optional action to perform when the value changes.</param>
    public SliderSettingItem AddSlider(string id, string label, float minValue, float maxValue, float defaultValue,
        bool wholeNumbers = false, Func<float, string> valueFormatter = null, Action<float> onApply = null, Action<float> onChanged = null)
    {
        // The wrapper is what links a user edit to OnChangesMade; passing onChanged straight
        // through would leave the Apply button unaware of the edit.
        var item = new SliderSettingItem(id, label, minValue, maxValue, defaultValue, wholeNumbers, valueFormatter, onApply, val =>
        {
            onChanged?.Invoke(val);
            NotifyChangesMade();
        });
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a dropdown setting item to the container.
    /// </summary>
    /// <param name="id">Unique identifier for the setting.</param>
    /// <param name="label">Display label for the setting.</param>
    /// <param name="options">List of dropdown options.</param>
    /// <param name="defaultIndex">Default selected option index.</param>
    /// <param name="onApply">Optional action to perform when applying the setting.</param>
    /// <param name="onChanged">Optional action to perform when the selection changes.</param>
    public DropdownSettingItem AddDropdown(string id, string label, IList<string> options, int defaultIndex = 0,
        Action<int> onApply = null, Action<int> onChanged = null)
    {
        // As with toggles and sliders, the wrapper raises NotifyChangesMade after the caller's
        // callback.
        var item = new DropdownSettingItem(id, label, options, defaultIndex, onApply, idx =>
        {
            onChanged?.Invoke(idx);
            NotifyChangesMade();
        });
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a dropdown setting based on an enum type.
    /// </summary>
    /// <typeparam name="TEnum">The enum type to use for options.</typeparam>
    /// <param name="id">Unique identifier for the setting.</param>
    /// <param name="label">Display label for the setting.</param>
    /// <param name="defaultValue">Default enum value.</param>
    /// <param name="onApply">Optional action to perform when applying the setting.</param>
    /// <param name="onChanged">Optional action to perform when the selection changes.</param>
    public DropdownSettingItem AddDropdown<TEnum>(string id, string label, TEnum defaultValue = default,
        Action<TEnum> onApply = null, Action<TEnum> onChanged = null) where TEnum : struct, Enum
    {
        // Option order follows Enum.GetNames, so the dropdown index maps back to a name, not to
        // the enum's numeric value.
        var names = Enum.GetNames(typeof(TEnum));
        // A default value that is not a single declared name, such as combined flags or an
        // undeclared number, gives -1 here.
        var defIndex = Array.IndexOf(names, defaultValue.ToString());
        // In that case the first declared name is selected instead.
        if (defIndex < 0) defIndex = 0;

        var item = new DropdownSettingItem(id, label, names, defIndex, idx =>
        {
            // The index is turned back into a value by parsing its name, so enum members that
            // share a numeric value come back as whichever member parsing finds for that name.
            if (Enum.TryParse<TEnum>(names[idx], out var v))
            {
                onApply?.Invoke(v);
            }
        }, idx =>
        {
            // A change is only reported when the name parses, so NotifyChangesMade follows the
            // same check as onApply.
            if (Enum.TryParse<TEnum>(names[idx], out var v))
            {
                onChanged?.Invoke(v);
                NotifyChangesMade();
            }
        });
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a header setting item to the container.
    /// </summary>
    /// <param name="title">The title text for the header.</param>
    public HeaderSettingItem AddHeader(string title)
    {
        // The ID is the prefix plus the first 8 hex digits of a new GUID, for example
        // "WELLEBEX_Header_1a2b3c4d", so repeated titles still get distinct IDs.
        var id = "WELLEBEX_Header_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddHeader(id, title, color: null);
    }

    /// <summary>
    /// Creates and adds a header setting item with custom color.
    /// </summary>
    /// <param name="title">The title text for the header.</param>
    /// <param name="color">Custom text color for the header.</param>
    public HeaderSettingItem AddHeader(string title, Color color)
    {
        var id = "WELLEBEX_Header_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddHeader(id, title, color);
    }

    /// <summary>
    /// Creates and adds a header setting item with custom color specified as hex string.
    /// </summary>
    /// <param name="title">The title text for the header.</param>
    /// <param name="hexColor">Custom text color as hex string (e.g. "#FF0000").</param>
    public HeaderSettingItem AddHeader(string title, string hexColor)
    {
        var id = "WELLEBEX_Header_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddHeader(id, title, UIUtils.ParseColor(hexColor));
    }

    /// <summary>
    /// Creates a header setting with custom parameters.
    /// </summary>
    /// <param name="id">Unique identifier for the header.</param>
    /// <param name="title">Title text for the header.</param>
    public HeaderSettingItem AddHeader(string id, string title, Color? color = null, TMP_FontAsset font = null, float? fontSize = null, FontStyles? fontStyle = null, float? height = null)
    {
        // This overload does the work for all header overloads; the others only build an ID or
        // convert a color.
        var item = new HeaderSettingItem(id, title, color, font, fontSize, fontStyle, height);
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates a header setting with custom parameters specifying color as hex string.
    /// </summary>
    /// <param name="id">Unique identifier for the header.</param>
    /// <param name="title">Title text for the header.</param>
    /// <param name="hexColor">Text color as hex string.</param>
    public HeaderSettingItem AddHeader(string id, string title, string hexColor)
    {
        return AddHeader(id, title, UIUtils.ParseColor(hexColor));
    }

    /// <summary>
    /// Creates and adds a category setting item to the container. An alias for AddHeader.
    /// </summary>
    public TextSettingItem AddCategory(string title)
    {
        var id = "WELLEBEX_Category_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddCategory(id, title, color: null);
    }

    /// <summary>
    /// Creates and adds a category setting item with custom color. An alias for AddHeader.
    /// </summary>
    public TextSettingItem AddCategory(string title, Color color)
    {
        var id = "WELLEBEX_Category_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddCategory(id, title, color);
    }

    /// <summary>
    /// Creates and adds a category setting item with custom color specified as hex string. An alias for AddHeader.
    /// </summary>
    public TextSettingItem AddCategory(string title, string hexColor)
    {
        var id = "WELLEBEX_Category_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddCategory(id, title, UIUtils.ParseColor(hexColor));
    }

    /// <summary>
    /// Creates a category setting with custom parameters. An alias for AddHeader.
    /// </summary>
    public TextSettingItem AddCategory(string id, string title, Color? color = null, TMP_FontAsset font = null, float? fontSize = null, FontStyles? fontStyle = null, float? height = null)
    {
        // Categories are built as HeaderSettingItem and returned through the TextSettingItem type.
        var item = new HeaderSettingItem(id, title, color, font, fontSize, fontStyle, height);
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates a category setting with custom parameters specifying color as hex string. An alias for AddHeader.
    /// </summary>
    public TextSettingItem AddCategory(string id, string title, string hexColor)
    {
        return AddCategory(id, title, UIUtils.ParseColor(hexColor));
    }

    /// <summary>
    /// Creates and adds a text setting item to the container. Automatically generates an ID.
    /// </summary>
    public TextSettingItem AddText(string text)
    {
        // Same ID scheme as headers, with its own prefix, so text IDs never share a prefix with
        // header or category IDs.
        var id = "WELLEBEX_Text_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddText(id, text, color: null);
    }

    /// <summary>
    /// Creates and adds a text setting item with custom color. Automatically generates an ID.
    /// </summary>
    public TextSettingItem AddText(string text, Color color)
    {
        var id = "WELLEBEX_Text_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddText(id, text, color);
    }

    /// <summary>
    /// Creates and adds a text setting item with custom color specified as hex string. Automatically generates an ID.
    /// </summary>
    public TextSettingItem AddText(string text, string hexColor)
    {
        var id = "WELLEBEX_Text_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        return AddText(id, text, UIUtils.ParseColor(hexColor));
    }

    /// <summary>
    /// Creates a text setting with custom parameters.
    /// </summary>
    public TextSettingItem AddText(string id, string text, Color? color = null, TMP_FontAsset font = null, float? fontSize = null, FontStyles? fontStyle = null, TextAlignmentOptions? alignment = null, float? height = null)
    {
        var item = new TextSettingItem(id, text, color, font, fontSize, fontStyle, alignment, height);
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates a text setting with custom parameters specifying color as hex string.
    /// </summary>
    public TextSettingItem AddText(string id, string text, string hexColor)
    {
        return AddText(id, text, UIUtils.ParseColor(hexColor));
    }

    /// <summary>
    /// Creates and adds a space item to the container.
    /// </summary>
    public SpaceSettingItem AddSpace(float height = 15f)
    {
        // Spaces are created with a null ID.
        var item = new SpaceSettingItem(null, height);
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a spacer item to the container.
    /// </summary>
    public SpaceSettingItem AddSpacer(float height = 15f) => AddSpace(height);

    /// <summary>
    /// Creates and adds a divider item with a fixed height of 1.
    /// </summary>
    public DividerSettingItem AddDivider(string id = null)
    {
        var item = new DividerSettingItem(id);
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a button setting item to the container.
    /// </summary>
    public ButtonSettingItem AddButton(string id, string label, string buttonText, Action onClick)
    {
        var item = new ButtonSettingItem(id, label, buttonText, onClick);
        AddItem(item);
        return item;
    }

    /// <summary>
    /// Creates and adds a button setting item with custom styling to the container.
    /// </summary>
    public ButtonSettingItem AddButton(string id, string label, string buttonText, Action onClick,
        float? width = null, float? height = null, ButtonAlignment alignment = ButtonAlignment.Right,
        string buttonHex = null, string textHex = null, float? fontSize = null, bool squishTextToFit = true)
    {
        // Width, height and font size are left null when not given, so the item's own defaults
        // apply.
        var item = new ButtonSettingItem(id, label, buttonText, onClick)
        {
            Width = width,
            Height = height,
            Alignment = alignment,
            FontSize = fontSize,
            SquishTextToFit = squishTextToFit
        };
        // Colors are only set when a non-empty hex string is given, so the item keeps its own
        // default color otherwise.
        if (!string.IsNullOrEmpty(buttonHex)) item.ButtonColorHex = buttonHex;
        if (!string.IsNullOrEmpty(textHex)) item.TextColorHex = textHex;

        AddItem(item);
        return item;
    }

    /// <summary>
    /// Registers an existing ButtonSettingItem into the container without re-instantiating it.
    /// Useful when reusing a ButtonSettingItem across a back-handler and reopening the panel.
    /// </summary>
    public ButtonSettingItem AddButton(ButtonSettingItem item)
    {
        // Registering the same instance again adds it a second time, because AddItem does not
        // check for duplicates.
        if (item == null) throw new ArgumentNullException(nameof(item));
        AddItem(item);
        return item;
    }
}
