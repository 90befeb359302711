using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WELLEBEX.Settings;

/// <summary>
/// Holds references to native Unity UI templates found in the game's settings panel 
/// so that WELLEBEX elements can clone their styling and native prefabs.
/// </summary>
public class SettingsTemplates
{
    /// <summary>
    /// Template for "Line" elements (horizontal spacers/dividers).
    /// </summary>
    public Transform LineTemplate { get; set; }

    /// <summary>
    /// Template for "Toggle" elements (e.g., subtitlesToggle).
    /// </summary>
    public Transform ToggleTemplate { get; set; }

    /// <summary>
    /// Template for "Slider" elements (e.g., masterVolumeSlider).
    /// </summary>
    public Transform SliderTemplate { get; set; }

    /// <summary>
    /// Template for "Dropdown" elements (e.g., targetFpsDropdown).
    /// </summary>
    public Transform DropdownTemplate { get; set; }

    /// <summary>
    /// Template for "Button" elements (e.g., ApplyButton).
    /// </summary>
    public Transform ButtonTemplate { get; set; }

    /// <summary>
    /// Discovers and populates templates from the provided content transform and canvas root.
    /// </summary>
    public static SettingsTemplates Discover(Transform content, Transform canvasRoot)
    {
        var templates = new SettingsTemplates();
        // With no content transform every template stays null, and item types must cope with that.
        if (content == null) return templates;

        // 1. Discover Line Template
        templates.LineTemplate = content.Find("Line");
        if (templates.LineTemplate == null)
        {
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                if (child.name.IndexOf("line", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    templates.LineTemplate = child;
                    break;
                }
            }
        }

        // 2. Discover Toggle Template
        templates.ToggleTemplate = content.Find("subtitlesToggle");
        if (templates.ToggleTemplate == null)
        {
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                // Inactive children are searched too, so a hidden toggle row still counts as a
                // template.
                if (child.GetComponentInChildren<Toggle>(true) != null)
                {
                    templates.ToggleTemplate = child;
                    break;
                }
            }
        }

        // 3. Discover Slider Template
        templates.SliderTemplate = content.Find("sensitivityMouseSlider") ??
                                   content.Find("masterVolumeSlider") ??
                                   content.Find("voicechatVolumeSlider");
        if (templates.SliderTemplate == null)
        {
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                if (child.GetComponentInChildren<Slider>(true) != null)
                {
                    templates.SliderTemplate = child;
                    break;
                }
            }
        }

        // 4. Discover Dropdown Template
        templates.DropdownTemplate = content.Find("targetFpsDropdown") ??
                                     content.Find("graphicsDrowdown") ??
                                     content.Find("m_VSyncDropdown") ??
                                     content.Find("voicechatDropdown");
        if (templates.DropdownTemplate == null)
        {
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                if (child.GetComponentInChildren<TMP_Dropdown>(true) != null)
                {
                    templates.DropdownTemplate = child;
                    break;
                }
            }
        }

        // 5. Discover Button Template
        if (canvasRoot != null)
        {
            // Inactive buttons are included, and the first one named "ApplyButton" is used.
            var buttons = canvasRoot.GetComponentsInChildren<Button>(true);
            foreach (var btn in buttons)
            {
                if (btn.gameObject.name == "ApplyButton")
                {
                    templates.ButtonTemplate = btn.transform;
                    break;
                }
            }
        }

        return templates;
    }
}
