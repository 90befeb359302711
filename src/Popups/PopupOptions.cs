/*
 * Holds the settings for one popup, covering text, style, button callbacks, and optional colors
 * and sizes; each write-only Hex property parses its string with UIUtils.ParseColor into the
 * matching nullable Color property.
 */
using BepInEx;
using BepInEx.Bootstrap;
using System;
using UnityEngine;
using WELLEBEX.Core;
namespace WELLEBEX.Popups;
public class PopupOptions
{
   
    public string Title { get; set; }
    public string Message { get; set; }
    public AllPopups? NativePopupType { get; set; }
    public string YesText { get; set; }
    public string NoText { get; set; }
    public PopupStyle Style { get; set; } = PopupStyle.Confirmation;
    public bool DisposeOnButtonClick { get; set; } = true;
    public bool DismissOnEscape { get; set; } = false;
    /// <summary>
    /// Backing field for EscapeChoice; it stays null until a value is assigned.
    /// </summary>
    PopupChoice? _escapeChoice;
    public PopupChoice? EscapeChoice
    {
        get => _escapeChoice;
        set => _escapeChoice = value;
    }
    public bool SquishTextToFit { get; set; } = true;
    public Action OnYes { get; set; }
    public Action OnNo { get; set; }
    public WaitUntil WaitUntil { get; set; }
    public Action OnFinished { get; set; }
    public Color? TitleColor { get; set; }
    /// <summary>
    /// Setting this overwrites TitleColor, and since there is no getter, the parsed result can only
    /// be read back through TitleColor.
    /// </summary>
    public String TitleColorHex { set {
            TitleColor = UIUtils.ParseColor(value);
        }
    }
    public Color? MessageColor { get; set; }
    public String? MessageColorHex { set { MessageColor = UIUtils.ParseColor(value); } }
    public Color? YesTextColor { get; set; }
    public String? YesTextColorHex { set { YesTextColor = UIUtils.ParseColor(value); } }
    public Color? NoTextColor { get; set; }
    public String? NoTextColorHex { set { NoTextColor = UIUtils.ParseColor(value); } }
    public Color? YesButtonColor { get; set; }
    public String? YesButtonColorHex { set { YesButtonColor = UIUtils.ParseColor(value); } }
    public Color? NoButtonColor { get; set; }
    public String? NoButtonColorHex { set { NoButtonColor = UIUtils.ParseColor(value); } }
    /// <summary>
    /// These are nullable, so leaving them unset keeps them null, which stays distinct from an
    /// explicit false or zero.
    /// </summary>
    public bool? ShowCloseButton { get; set; }
    public float? ButtonFontSizeMin { get; set; }
    public float? ButtonFontSizeMax { get; set; }
    public float? ButtonWidth { get; set; }
    public float? ButtonHeight { get; set; }
}
