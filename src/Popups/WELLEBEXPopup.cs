using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.Core;

namespace WELLEBEX.Popups;

/// <summary>
/// Public façade over the vanilla <see cref="Popup"/> system, rebuilt on a single
/// <see cref="PopupOptions"/> entry point. The native prefab (Alert / AcceptDecline /
/// Loading) supplies the frame art and shell; <see cref="WELLEBEXPopupBehavior"/> is attached
/// to every popup shown through here.
/// </summary>
public static class WELLEBEXPopup
{
    /// <summary>
    /// Each private field is looked up once, when the class is first used. If the game's Popup or
    /// PopupManager no longer has a field by this name, the ?? throw fails type initialisation.
    /// Every later call into WELLEBEXPopup then throws, instead of a later GetValue quietly returning
    /// null.
    /// </summary>
    private static readonly FieldInfo ActivePopupsField =
        typeof(PopupManager).GetField("activePopups", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("PopupManager", "activePopups");

    private static readonly FieldInfo TopTextField =
        typeof(Popup).GetField("topText", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "topText");

    private static readonly FieldInfo MiddleTextField =
        typeof(Popup).GetField("middleText", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "middleText");

    private static readonly FieldInfo YesTextField =
        typeof(Popup).GetField("yesText", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "yesText");

    private static readonly FieldInfo NoTextField =
        typeof(Popup).GetField("noText", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "noText");

    private static readonly FieldInfo ButtonHolderField =
        typeof(Popup).GetField("buttonHolder", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "buttonHolder");

    private static readonly FieldInfo YesButtonField =
        typeof(Popup).GetField("yesButton", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "yesButton");

    private static readonly FieldInfo NoButtonField =
        typeof(Popup).GetField("noButton", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "noButton");

    private static readonly FieldInfo CloseButtonField =
        typeof(Popup).GetField("closeButton", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "closeButton");

    private static readonly FieldInfo HaveNoButtonField =
        typeof(Popup).GetField("haveNoButton", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "haveNoButton");

    private static readonly FieldInfo LoadingTransformField =
        typeof(Popup).GetField("loadingTransform", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingFieldException("Popup", "loadingTransform");

    /// <summary>
    /// Frame number on which WELLEBEX last consumed the Escape key.
    /// </summary>
    public static int LastEscConsumedFrame { get; internal set; } = -1;

    /// <summary>Number of native popups currently registered in the PopupManager.</summary>
    public static int ActivePopupCount =>
        StaticInstance<InitUI>.Instance == null ? 0 : InitUI.PopupManager?.GetPopupCount ?? 0;

    /// <summary>
    /// Show a popup driven entirely by <see cref="PopupOptions"/>. The native prefab is
    /// instantiated with appropriate button/loading settings, then WELLEBEX's companion
    /// <see cref="WELLEBEXPopupBehavior"/> is attached to it.
    /// </summary>
    public static Popup Show(PopupOptions options)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        if (StaticInstance<InitUI>.Instance == null || InitUI.PopupManager == null)
        {
            throw new InvalidOperationException(
                "[WELLEBEX] InitUI.PopupManager is not initialized yet. Popups require the game UI system to be loaded.");
        }

        PopupManager popupManager = InitUI.PopupManager;

        // Pick a native shell; the choice below decides which button/loading state it ends up in.
        AllPopups nativeType;
        // An explicit NativePopupType only picks the prefab. The isConfirmation/isAlert/... flags
        // below still come from Style, so buttons, spinner and defaults follow Style even when the
        // shell differs.
        if (options.NativePopupType.HasValue)
        {
            nativeType = options.NativePopupType.Value;
        }
        else
        {
            switch (options.Style)
            {
                case PopupStyle.Alert:
                    nativeType = AllPopups.Alert;
                    break;
                case PopupStyle.AcceptDecline:
                    nativeType = AllPopups.AcceptDecline;
                    break;
                case PopupStyle.Loading:
                    nativeType = AllPopups.Loading;
                    break;
                case PopupStyle.Confirmation:
                default:
                    // Confirmation and any unrecognised Style value both use the Menu shell.
                    nativeType = AllPopups.Menu;
                    break;
            }
        }

        // OnYes and OnNo are handed to the native manager here, so the native buttons invoke them.
        // This file does not wrap or call them itself.
        Popup popup = popupManager.ShowPopup(nativeType, options.OnYes, options.OnNo, -1f, false);
        if (popup == null)
        {
            throw new InvalidOperationException($"[WELLEBEX] Failed to instantiate native popup '{nativeType}'.");
        }

        if (popup.transform.parent != null)
        {
            // Unity draws later siblings on top. Moving the popup's parent to the end of its
            // sibling list keeps a newly shown popup above earlier ones under the same parent.
            popup.transform.parent.SetAsLastSibling();
        }

        // The "N" format gives 32 hex digits with no dashes, and the first 8 are kept. An Alert
        // popup gets a name like WELLEBEX_Popup_Alert_3f2a9c1b. The name is only for telling instances
        // apart in the hierarchy; nothing here looks popups up by it.
        popup.name = $"WELLEBEX_Popup_{options.Style}_{Guid.NewGuid().ToString("N").Substring(0, 8)}";

        // ------------------------------------------------------------------
        // Configure which native elements are active for the requested style
        // ------------------------------------------------------------------
        bool isConfirmation = options.Style == PopupStyle.Confirmation;
        bool isAcceptDecline = options.Style == PopupStyle.AcceptDecline;
        bool isAlert = options.Style == PopupStyle.Alert;
        bool isLoading = options.Style == PopupStyle.Loading;
        bool isDual = isConfirmation || isAcceptDecline;

        // This only warns when all three hold: Escape dismissal is on, the style has two buttons,
        // and no EscapeChoice was given. Alert and Loading never warn. The message names NoText,
        // or "Cancel" when NoText is null, as the button Escape will pick.
        if (options.DismissOnEscape & isDual && !options.EscapeChoice.HasValue)
        {
            Plugin.Log.LogWarning(
                "[WELLEBEXPopup] Dialog '" + options.Title + "' has DismissOnEscape=true but EscapeChoice was not " +
                "explicitly specified. Defaulting to PopupChoice.Secondary (" + (options.NoText ?? "Cancel") + ").");
        }

        // ------------------------------------------------------------------
        // Attach WELLEBEX behavior (backdrop, escape, auto-dispose).
        // ------------------------------------------------------------------
        var behavior = popup.gameObject.AddComponent<WELLEBEXPopupBehavior>();
        // The component keeps a reference to the caller's PopupOptions instance, not a copy.
        // Changing that object after Show returns is visible to the behaviour.
        behavior.Options = options;

        // Set title
        if (!string.IsNullOrEmpty(options.Title))
        {
            var topText = TopTextField.GetValue(popup) as TMP_Text;
            if (topText != null)
            {
                topText.text = options.Title;
            }
        }

        // Colour is applied even when Title is empty, so a colour can be set on the prefab's own
        // title text.
        if (options.TitleColor.HasValue)
        {
            var topText = TopTextField.GetValue(popup) as TMP_Text;
            if (topText != null)
            {
                topText.color = options.TitleColor.Value;
            }
        }

        // Set message
        if (!string.IsNullOrEmpty(options.Message))
        {
            var middleText = MiddleTextField.GetValue(popup) as TMP_Text;
            if (middleText != null)
            {
                middleText.text = options.Message;
            }
        }

        // As with the title, the colour is applied independently of whether a message was
        // supplied.
        if (options.MessageColor.HasValue)
        {
            var middleText = MiddleTextField.GetValue(popup) as TMP_Text;
            if (middleText != null)
            {
                middleText.color = options.MessageColor.Value;
            }
        }

        // Button handling
        if (isLoading)
        {
            // Disable all buttons.
            var btnHolder = ButtonHolderField.GetValue(popup) as GameObject;
            // Loading popups hide the whole holder and each button separately, so nothing
            // clickable remains except the optional close X.
            if (btnHolder != null) btnHolder.SetActive(false);
            var yesBtn = YesButtonField.GetValue(popup) as GameObject;
            if (yesBtn != null) yesBtn.SetActive(false);
            var noBtn = NoButtonField.GetValue(popup) as GameObject;
            if (noBtn != null) noBtn.SetActive(false);

            // Show spinner / indeterminate-progress element.
            var loadingRect = LoadingTransformField.GetValue(popup) as RectTransform;
            if (loadingRect != null) loadingRect.gameObject.SetActive(true);

            // Close X defaults off for loading popups; opt back in via ShowCloseButton=true.
            bool showCloseOnLoading = options.ShowCloseButton ?? false;
            var closeObj = CloseButtonField.GetValue(popup) as GameObject;
            if (closeObj != null)
            {
                // With ShowCloseButton left null, a loading popup has no close X at all. The only
                // way to dismiss it is then WaitUntil completing or Close/CloseAll.
                closeObj.SetActive(showCloseOnLoading);
            }

            // haveNoButton is kept in step with the close X being visible. With ShowLoading, the
            // close X is the path that reaches OnNo (onCancel).
            HaveNoButtonField.SetValue(popup, showCloseOnLoading);

            // Wire loading completion if a WaitUntil was provided.
            if (options.WaitUntil != null)
            {
                // SetAsLoadingPopup is only called when WaitUntil is set. Without it, the spinner
                // shows until the popup is closed in code, and OnFinished is never wired.
                popup.SetAsLoadingPopup(options.WaitUntil, options.OnFinished);

                // Reapply the message AFTER SetAsLoadingPopup, which may have overwritten middleText with default text.
                if (!string.IsNullOrEmpty(options.Message))
                {
                    var middleText = MiddleTextField.GetValue(popup) as TMP_Text;
                    if (middleText != null)
                    {
                        middleText.text = options.Message;
                    }
                }
            }
        }
        else
        {
            // Hide loading spinner.
            var loadingRect = LoadingTransformField.GetValue(popup) as RectTransform;
            if (loadingRect != null) loadingRect.gameObject.SetActive(false);

            // Re-enable button holder in case it was disabled for a prior style.
            var btnHolder = ButtonHolderField.GetValue(popup) as GameObject;
            // The holder is switched back on explicitly, so a prefab whose holder starts inactive
            // still shows its buttons.
            if (btnHolder != null) btnHolder.SetActive(true);

            // Yes button.
            {
                string yesText = options.YesText;
                if (string.IsNullOrEmpty(yesText))
                {
                    // Defaults apply to null and to empty text alike. Passing "" gives "Accept",
                    // "OK" or "Yes" by style, never a blank label.
                    if (isAcceptDecline) yesText = "Accept";
                    else if (isAlert) yesText = "OK";
                    else yesText = "Yes";
                }
                var yesTextComp = YesTextField.GetValue(popup) as TMP_Text;
                if (yesTextComp != null)
                {
                    yesTextComp.text = yesText;
                    if (options.SquishTextToFit)
                    {
                        yesTextComp.textWrappingMode = TextWrappingModes.NoWrap;
                        yesTextComp.enableAutoSizing = true;
                        // Auto-sizing shrinks long labels between ButtonFontSizeMin and
                        // ButtonFontSizeMax, 10 to 33 by default, on a single line. Overflow mode
                        // lets text that still does not fit at the minimum size run past the box
                        // instead of being cut off.
                        yesTextComp.fontSizeMin = options.ButtonFontSizeMin ?? 10f;
                        yesTextComp.fontSizeMax = options.ButtonFontSizeMax ?? 33f;
                        yesTextComp.overflowMode = TextOverflowModes.Overflow;
                        yesTextComp.alignment = TextAlignmentOptions.Center;
                    }
                }

                // Default to white for AcceptDecline yes text so it remains readable against the dark green chip.
                Color? yesTextColor = options.YesTextColor;
                // Only AcceptDecline gets a default text colour. Other styles keep the prefab's
                // colour unless YesTextColor is set.
                if (!yesTextColor.HasValue && isAcceptDecline) yesTextColor = Color.white;

                if (yesTextColor.HasValue && yesTextComp != null)
                {
                    yesTextComp.color = yesTextColor.Value;
                }

                var yesBtn = YesButtonField.GetValue(popup) as GameObject;
                if (yesBtn != null)
                {
                    // The Yes button is always shown for Alert, Confirmation and AcceptDecline.
                    yesBtn.SetActive(true);

                    // Apply width/height to the Yes button's RectTransform if any dimension was provided.
                    if (options.ButtonWidth.HasValue || options.ButtonHeight.HasValue)
                    {
                        var yesRT = yesBtn.GetComponent<RectTransform>();
                        if (yesRT != null)
                        {
                            var size = yesRT.sizeDelta;
                            // Only the supplied dimension replaces the prefab's. Width 200 with no
                            // height gives sizeDelta (200, prefab height). The same size is
                            // applied to the No button below.
                            if (options.ButtonWidth.HasValue) size.x = options.ButtonWidth.Value;
                            if (options.ButtonHeight.HasValue) size.y = options.ButtonHeight.Value;
                            yesRT.sizeDelta = size;
                        }
                    }

                    Color? yesBtnColor = options.YesButtonColor;
                    if (!yesBtnColor.HasValue && isAcceptDecline)
                    {
                        // This is the default accept green, RGBA 0.18, 0.55, 0.24, 1. It is used
                        // only for AcceptDecline when YesButtonColor is null.
                        yesBtnColor = new Color(0.18f, 0.55f, 0.24f, 1f);
                    }

                    if (yesBtnColor.HasValue)
                    {
                        ApplyButtonColor(yesBtn, yesBtnColor.Value);
                    }
                }
            }

            // Second-button visibility.
            bool showNoButton = isDual;
            var noBtn = NoButtonField.GetValue(popup) as GameObject;
            if (noBtn != null)
            {
                noBtn.SetActive(showNoButton);
            }

            // Label, colour and size work for No is skipped when the button is hidden.
            if (noBtn != null && showNoButton)
            {
                string noButtonLabel = options.NoText;
                if (string.IsNullOrEmpty(noButtonLabel))
                {
                    // Null or empty NoText gives "Decline" for AcceptDecline and "No" otherwise.
                    noButtonLabel = isAcceptDecline ? "Decline" : "No";
                }
                var noTextComp = NoTextField.GetValue(popup) as TMP_Text;
                if (noTextComp != null)
                {
                    noTextComp.text = noButtonLabel;
                    if (options.SquishTextToFit)
                    {
                        noTextComp.textWrappingMode = TextWrappingModes.NoWrap;
                        noTextComp.enableAutoSizing = true;
                        noTextComp.fontSizeMin = options.ButtonFontSizeMin ?? 10f;
                        noTextComp.fontSizeMax = options.ButtonFontSizeMax ?? 33f;
                        noTextComp.overflowMode = TextOverflowModes.Overflow;
                        noTextComp.alignment = TextAlignmentOptions.Center;
                    }
                }

                // Default to white for AcceptDecline no text to keep parity with the green chip.
                Color? noTextColor = options.NoTextColor;
                if (!noTextColor.HasValue && isAcceptDecline) noTextColor = Color.white;

                if (noTextColor.HasValue && noTextComp != null)
                {
                    noTextComp.color = noTextColor.Value;
                }

                // Apply width/height to the No button's RectTransform if any dimension was provided.
                if (options.ButtonWidth.HasValue || options.ButtonHeight.HasValue)
                {
                    var noRT = noBtn.GetComponent<RectTransform>();
                    if (noRT != null)
                    {
                        var size = noRT.sizeDelta;
                        if (options.ButtonWidth.HasValue) size.x = options.ButtonWidth.Value;
                        if (options.ButtonHeight.HasValue) size.y = options.ButtonHeight.Value;
                        noRT.sizeDelta = size;
                    }
                }

                Color? noBtnColor = options.NoButtonColor;
                if (!noBtnColor.HasValue && isAcceptDecline)
                {
                    // This is the default decline red, RGBA 0.75, 0.22, 0.17, 1, used only for
                    // AcceptDecline when NoButtonColor is null.
                    noBtnColor = new Color(0.75f, 0.22f, 0.17f, 1f);
                }

                if (noBtnColor.HasValue)
                {
                    ApplyButtonColor(noBtn, noBtnColor.Value);
                }
            }

            // haveNoButton mirrors whether the second button is shown, so it is false for Alert.
            HaveNoButtonField.SetValue(popup, showNoButton);

            // Close X defaults on only for dual-button popups.
            bool showCloseOnDual = options.ShowCloseButton ?? showNoButton;
            var closeObj = CloseButtonField.GetValue(popup) as GameObject;
            if (closeObj != null)
            {
                closeObj.SetActive(showCloseOnDual);
            }
        }

        // This is applied for every style, loading included, after all button state is set.
        popup.DisposeOnButtonClick = options.DisposeOnButtonClick;

        // Force the native prefab's layout groups to recompute now that we've
        // finished overriding its text and buttons.
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)popup.transform);

        return popup;
    }

    /// <summary>Update the title text on an already-shown popup. Rebuilds the box layout so width/height re-fit.</summary>
    public static void UpdateTitle(Popup popup, string title)
    {
        // A null popup is ignored. A null title is passed straight to the text component.
        if (popup == null) return;
        var titleObj = TopTextField.GetValue(popup) as TMP_Text;
        if (titleObj != null)
        {
            titleObj.text = title;
            // The layout is rebuilt only when the title component was found. If the text is
            // missing, nothing changes.
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)popup.transform);
        }
    }

    /// <summary>Update the message text on an already-shown popup. Rebuilds the box layout so width/height re-fit.</summary>
    public static void UpdateMessage(Popup popup, string message)
    {
        // A null popup is ignored. The rebuild only happens when the message component exists.
        if (popup == null) return;
        var msgObj = MiddleTextField.GetValue(popup) as TMP_Text;
        if (msgObj != null)
        {
            msgObj.text = message;
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)popup.transform);
        }
    }

    /// <summary>
    /// Convenience wrapper for a Yes/No confirmation dialog. Forwards to <see cref="Show"/>
    /// with <see cref="PopupStyle.Confirmation"/>.
    /// </summary>
    public static Popup ShowConfirmation(
        string title,
        string message,
        string yesText = "Yes",
        string noText = "No",
        Action onYes = null,
        Action onNo = null,
        Color? titleColor = null,
        Color? messageColor = null,
        Color? yesTextColor = null,
        Color? noTextColor = null,
        Color? yesButtonColor = null,
        Color? noButtonColor = null,
        bool showCloseButton = true,
        float? buttonWidth = null,
        float? buttonHeight = null,
        bool squishTextToFit = true,
        bool dismissOnEscape = false,
        PopupChoice? escapeChoice = null)
    {
        // Colour arguments left null keep the prefab's colours, except that the AcceptDecline
        // defaults in Show do not apply to Confirmation. showCloseButton defaults to true here.
        return Show(new PopupOptions
        {
            Title = title,
            Message = message,
            Style = PopupStyle.Confirmation,
            YesText = yesText,
            NoText = noText,
            OnYes = onYes,
            OnNo = onNo,
            TitleColor = titleColor,
            MessageColor = messageColor,
            YesTextColor = yesTextColor,
            NoTextColor = noTextColor,
            YesButtonColor = yesButtonColor,
            NoButtonColor = noButtonColor,
            ShowCloseButton = showCloseButton,
            ButtonWidth = buttonWidth,
            ButtonHeight = buttonHeight,
            SquishTextToFit = squishTextToFit,
            DismissOnEscape = dismissOnEscape,
            EscapeChoice = escapeChoice
        });
    }

    /// <summary>
    /// Convenience wrapper for a Yes/No confirmation dialog using hex colour strings
    /// (e.g. "#FF0000" or "FF0000") instead of Unity <see cref="Color"/> instances.
    /// Forwards to <see cref="Show"/> with <see cref="PopupStyle.Confirmation"/>.
    /// </summary>
    public static Popup ShowConfirmation(
        string title,
        string message,
        string yesText = "Yes",
        string noText = "No",
        Action onYes = null,
        Action onNo = null,
        string titleHex = null,
        string messageHex = null,
        string yesTextHex = null,
        string noTextHex = null,
        string yesButtonHex = null,
        string noButtonHex = null,
        bool showCloseButton = true,
        float? buttonWidth = null,
        float? buttonHeight = null,
        bool squishTextToFit = true,
        bool dismissOnEscape = false,
        PopupChoice? escapeChoice = null)
    {
        // A null or empty hex string means "not set". Any other string goes to UIUtils.ParseColor,
        // and whatever it returns or throws for bad input reaches the caller before any popup is
        // created.
        return Show(new PopupOptions
        {
            Title = title,
            Message = message,
            Style = PopupStyle.Confirmation,
            YesText = yesText,
            NoText = noText,
            OnYes = onYes,
            OnNo = onNo,
            TitleColor = string.IsNullOrEmpty(titleHex) ? (Color?)null : UIUtils.ParseColor(titleHex),
            MessageColor = string.IsNullOrEmpty(messageHex) ? (Color?)null : UIUtils.ParseColor(messageHex),
            YesTextColor = string.IsNullOrEmpty(yesTextHex) ? (Color?)null : UIUtils.ParseColor(yesTextHex),
            NoTextColor = string.IsNullOrEmpty(noTextHex) ? (Color?)null : UIUtils.ParseColor(noTextHex),
            YesButtonColor = string.IsNullOrEmpty(yesButtonHex) ? (Color?)null : UIUtils.ParseColor(yesButtonHex),
            NoButtonColor = string.IsNullOrEmpty(noButtonHex) ? (Color?)null : UIUtils.ParseColor(noButtonHex),
            ShowCloseButton = showCloseButton,
            ButtonWidth = buttonWidth,
            ButtonHeight = buttonHeight,
            SquishTextToFit = squishTextToFit,
            DismissOnEscape = dismissOnEscape,
            EscapeChoice = escapeChoice
        });
    }

    /// <summary>
    /// Convenience wrapper for a one-button informational dialog. Forwards to
    /// <see cref="Show"/> with <see cref="PopupStyle.Alert"/>.
    /// </summary>
    public static Popup ShowAlert(
        string title,
        string message,
        string buttonText = "OK",
        Action onDismiss = null,
        Color? titleColor = null,
        Color? messageColor = null,
        Color? buttonTextColor = null,
        Color? buttonColor = null,
        float? buttonWidth = null,
        float? buttonHeight = null,
        bool squishTextToFit = true,
        bool dismissOnEscape = false)
    {
        // Alerts never show the close X, whatever the prefab default. onDismiss runs as the Yes
        // callback.
        return Show(new PopupOptions
        {
            Title = title,
            Message = message,
            Style = PopupStyle.Alert,
            YesText = buttonText,
            OnYes = onDismiss,
            TitleColor = titleColor,
            MessageColor = messageColor,
            YesTextColor = buttonTextColor,
            YesButtonColor = buttonColor,
            ShowCloseButton = false,
            ButtonWidth = buttonWidth,
            ButtonHeight = buttonHeight,
            SquishTextToFit = squishTextToFit,
            DismissOnEscape = dismissOnEscape
        });
    }

    /// <summary>
    /// Convenience wrapper for a one-button informational dialog using hex colour strings.
    /// Forwards to <see cref="Show"/> with <see cref="PopupStyle.Alert"/>.
    /// </summary>
    public static Popup ShowAlert(
        string title,
        string message,
        string buttonText = "OK",
        Action onDismiss = null,
        string titleHex = null,
        string messageHex = null,
        string buttonTextHex = null,
        string buttonHex = null,
        float? buttonWidth = null,
        float? buttonHeight = null,
        bool squishTextToFit = true,
        bool dismissOnEscape = false)
    {
        return Show(new PopupOptions
        {
            Title = title,
            Message = message,
            Style = PopupStyle.Alert,
            YesText = buttonText,
            OnYes = onDismiss,
            TitleColor = string.IsNullOrEmpty(titleHex) ? (Color?)null : UIUtils.ParseColor(titleHex),
            MessageColor = string.IsNullOrEmpty(messageHex) ? (Color?)null : UIUtils.ParseColor(messageHex),
            YesTextColor = string.IsNullOrEmpty(buttonTextHex) ? (Color?)null : UIUtils.ParseColor(buttonTextHex),
            YesButtonColor = string.IsNullOrEmpty(buttonHex) ? (Color?)null : UIUtils.ParseColor(buttonHex),
            ShowCloseButton = false,
            ButtonWidth = buttonWidth,
            ButtonHeight = buttonHeight,
            SquishTextToFit = squishTextToFit,
            DismissOnEscape = dismissOnEscape
        });
    }

    /// <summary>Alias for the hex-string <c>ShowAlert</c> overload.</summary>
    public static Popup ShowInfo(
        string title,
        string message,
        string buttonText = "OK",
        Action onDismiss = null,
        string titleHex = null,
        string messageHex = null,
        string buttonTextHex = null,
        string buttonHex = null,
        float? buttonWidth = null,
        float? buttonHeight = null,
        bool squishTextToFit = true,
        bool dismissOnEscape = false)
    {
        // This forwards argument for argument; it exists only as a second name.
        return ShowAlert(title, message, buttonText, onDismiss, titleHex, messageHex, buttonTextHex, buttonHex,
            buttonWidth, buttonHeight, squishTextToFit, dismissOnEscape);
    }

    /// <summary>Convenience wrapper for an accept/decline dialog. Forwards to <see cref="Show"/> with <see cref="PopupStyle.AcceptDecline"/>.</summary>
    public static Popup ShowAcceptDecline(
        string title,
        string message,
        string acceptText = "Accept",
        string declineText = "Decline",
        Action onAccept = null,
        Action onDecline = null,
        Color? titleColor = null,
        Color? messageColor = null,
        Color? acceptTextColor = null,
        Color? declineTextColor = null,
        Color? acceptButtonColor = null,
        Color? declineButtonColor = null,
        bool showCloseButton = true,
        float? buttonWidth = null,
        float? buttonHeight = null,
        bool squishTextToFit = true,
        bool dismissOnEscape = false,
        PopupChoice? escapeChoice = null)
    {
        // Unset button colours here fall back to the green and red defaults in Show, and unset
        // text colours fall back to white.
        return Show(new PopupOptions
        {
            Title = title,
            Message = message,
            Style = PopupStyle.AcceptDecline,
            YesText = acceptText,
            NoText = declineText,
            OnYes = onAccept,
            OnNo = onDecline,
            TitleColor = titleColor,
            MessageColor = messageColor,
            YesTextColor = acceptTextColor,
            NoTextColor = declineTextColor,
            YesButtonColor = acceptButtonColor,
            NoButtonColor = declineButtonColor,
            ShowCloseButton = showCloseButton,
            ButtonWidth = buttonWidth,
            ButtonHeight = buttonHeight,
            SquishTextToFit = squishTextToFit,
            DismissOnEscape = dismissOnEscape,
            EscapeChoice = escapeChoice
        });
    }

    /// <summary>Convenience wrapper for an accept/decline dialog using hex-string colours. Forwards to <see cref="Show"/> with <see cref="PopupStyle.AcceptDecline"/>.</summary>
    public static Popup ShowAcceptDecline(
        string title,
        string message,
        string acceptText = "Accept",
        string declineText = "Decline",
        Action onAccept = null,
        Action onDecline = null,
        string titleHex = null,
        string messageHex = null,
        string acceptTextHex = null,
        string declineTextHex = null,
        string acceptButtonHex = null,
        string declineButtonHex = null,
        bool showCloseButton = true,
        float? buttonWidth = null,
        float? buttonHeight = null,
        bool squishTextToFit = true,
        bool dismissOnEscape = false,
        PopupChoice? escapeChoice = null)
    {
        // Empty hex strings give null, so the AcceptDecline default colours in Show still apply.
        return Show(new PopupOptions
        {
            Title = title,
            Message = message,
            Style = PopupStyle.AcceptDecline,
            YesText = acceptText,
            NoText = declineText,
            OnYes = onAccept,
            OnNo = onDecline,
            TitleColor = string.IsNullOrEmpty(titleHex) ? (Color?)null : UIUtils.ParseColor(titleHex),
            MessageColor = string.IsNullOrEmpty(messageHex) ? (Color?)null : UIUtils.ParseColor(messageHex),
            YesTextColor = string.IsNullOrEmpty(acceptTextHex) ? (Color?)null : UIUtils.ParseColor(acceptTextHex),
            NoTextColor = string.IsNullOrEmpty(declineTextHex) ? (Color?)null : UIUtils.ParseColor(declineTextHex),
            YesButtonColor = string.IsNullOrEmpty(acceptButtonHex) ? (Color?)null : UIUtils.ParseColor(acceptButtonHex),
            NoButtonColor = string.IsNullOrEmpty(declineButtonHex) ? (Color?)null : UIUtils.ParseColor(declineButtonHex),
            ShowCloseButton = showCloseButton,
            ButtonWidth = buttonWidth,
            ButtonHeight = buttonHeight,
            SquishTextToFit = squishTextToFit,
            DismissOnEscape = dismissOnEscape,
            EscapeChoice = escapeChoice
        });
    }

    /// <summary>Convenience wrapper for a loading popup. Forwards to <see cref="Show"/> with <see cref="PopupStyle.Loading"/>.</summary>
    public static Popup ShowLoading(
        string title,
        string message = null,
        UnityEngine.WaitUntil waitUntil = null,
        Action onFinished = null,
        Color? titleColor = null,
        Color? messageColor = null,
        bool showCloseButton = false,
        Action onCancel = null)
    {
        // Passing no waitUntil leaves the spinner up until Close is called. The close X is off by
        // default, so onCancel is only reachable when showCloseButton is true.
        return Show(new PopupOptions
        {
            Title = title,
            Message = message,
            Style = PopupStyle.Loading,
            WaitUntil = waitUntil,
            OnFinished = onFinished,
            // Wire onCancel into OnNo so the close-X click invokes the user callback.
            OnNo = onCancel,
            TitleColor = titleColor,
            MessageColor = messageColor,
            ShowCloseButton = showCloseButton
        });
    }

    /// <summary>
    /// Convenience wrapper for a loading popup using hex colour strings
    /// (e.g. "#FF0000" or "FF0000") instead of Unity <see cref="Color"/> instances.
    /// </summary>
    public static Popup ShowLoading(
        string title,
        string message = null,
        UnityEngine.WaitUntil waitUntil = null,
        Action onFinished = null,
        string titleHex = null,
        string messageHex = null,
        bool showCloseButton = false,
        Action onCancel = null)
    {
        // Same mapping as the Color overload, including onCancel becoming OnNo.
        return Show(new PopupOptions
        {
            Title = title,
            Message = message,
            Style = PopupStyle.Loading,
            WaitUntil = waitUntil,
            OnFinished = onFinished,
            OnNo = onCancel,
            TitleColor = string.IsNullOrEmpty(titleHex) ? (Color?)null : UIUtils.ParseColor(titleHex),
            MessageColor = string.IsNullOrEmpty(messageHex) ? (Color?)null : UIUtils.ParseColor(messageHex),
            ShowCloseButton = showCloseButton
        });
    }

    /// <summary>Close a popup programmatically by disposing it.</summary>
    public static void Close(Popup popup)
    {
        // A null popup is ignored. Disposing is left to the popup itself, including whatever it
        // does with the manager's list.
        if (popup != null)
        {
            popup.Dispose();
        }
    }

    /// <summary>Close every popup currently registered with the manager, disposing each one.</summary>
    public static void CloseAll()
    {
        // Calling this before the UI is up does nothing rather than throwing, unlike Show.
        if (StaticInstance<InitUI>.Instance == null) return;
        var popupManager = InitUI.PopupManager;
        if (popupManager == null) return;

        // The manager's own list is read in place, not copied, so disposals during the loop change
        // it directly.
        var active = ActivePopupsField.GetValue(popupManager) as List<Popup>;
        if (active == null) return;

        // Iterate backwards — Dispose() may remove entries from `activePopups`.
        for (int i = active.Count - 1; i >= 0; i--)
        {
            var p = active[i];
            // Null slots are skipped, not removed.
            if (p != null)
            {
                p.Dispose();
            }
        }
    }

    /// <summary>
    /// Recolor a native popup button's visible background + tint and refresh
    /// the embedded <see cref="ColorBlock"/> so the button keeps the new colour
    /// across hover/press transitions. Walks the button's children for
    /// <see cref="Graphic"/> components, but skips <see cref="TMP_Text"/> so the
    /// label remains readable. Sets <see cref="Selectable.colors"/> with a derived
    /// ColorBlock (highlighted is a brightened tint, pressed is a darkened tint).
    /// No-op when called with a null GameObject.
    /// </summary>
    private static void ApplyButtonColor(GameObject buttonObj, Color color)
    {
        if (buttonObj == null) return;
        // Passing true includes inactive children, so parts of the button that switch on for hover
        // or press states are recoloured too.
        var graphics = buttonObj.GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics)
        {
            // Text is left alone so the label keeps its own colour, for example the white
            // AcceptDecline default.
            if (graphic is TMP_Text) continue;
            graphic.color = color;
        }
        // Also refresh the embedded colour block so the button keeps the
        // new colour across hover/press transitions.
        var button = buttonObj.GetComponent<Button>() ?? buttonObj.GetComponentInChildren<Button>();
        if (button != null)
        {
            var cb = button.colors;
            cb.normalColor = color;
            // Highlighted moves a quarter of the way to white and pressed a quarter of the way to
            // black. For the default green (0.18, 0.55, 0.24), highlighted is about (0.385, 0.663,
            // 0.43) and pressed about (0.135, 0.413, 0.18).
            cb.highlightedColor = Color.Lerp(color, Color.white, 0.25f);
            cb.pressedColor = Color.Lerp(color, Color.black, 0.25f);
            // Selected is set to the base colour, so a button that keeps focus after a click does
            // not stay brightened or darkened.
            cb.selectedColor = color;
            // ColorBlock is a struct. The modified copy has to be assigned back for the change to
            // take effect.
            button.colors = cb;
        }
    }
}
