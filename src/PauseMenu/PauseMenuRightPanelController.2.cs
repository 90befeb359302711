using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using WELLEBEX.Core;
using WELLEBEX.Screens;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// Replaces the vanilla in-game players list (top-right) with a fully
    /// configurable custom panel per active drawer.
    /// </summary>
    internal static class PauseMenuRightPanelController
    {
        internal static PauseMenuRightPanel CurrentActivePanel { get; private set; }

        private static GameObject _vanillaPlayersListObj;
        private static GameObject _customRightPanelObj;
        private static Transform  _customTopTransform;

        /// <summary>
        /// Applies the right panel logic. Decides between hiding the vanilla list or
        /// showing the WELLEBEX custom right panel.
        /// </summary>
        public static void SyncWithCurrentDrawer()
        {
            var controller = PauseMenuTabController.Instance;
            bool showCustom = controller != null
                           && controller.CurrentMode == PauseMenuMode.Tabbed
                           && controller.CurrentDrawer != null
                           && controller.CurrentDrawer.HasRightPanel;

            if (!showCustom)
            {
                RestoreVanillaPlayersList();
                return;
            }

            if (!EnsureCustomRightPanelContainer())
                return;

            // Hide vanilla players container if visible
            if (_vanillaPlayersListObj != null && _vanillaPlayersListObj.activeSelf)
            {
                _vanillaPlayersListObj.SetActive(false);
            }

            PauseMenuRightPanel panel = controller.CurrentDrawer.RightPanel;
            // Read before activating. If the container was hidden, what it last showed was
            // detached on restore, so it needs a full rebuild even when the same panel comes back.
            bool wasJustActivated = !_customRightPanelObj.activeSelf;
            if (wasJustActivated)
            {
                _customRightPanelObj.SetActive(true);
            }

            // Same panel with no rebuild flag: only the header text is refreshed. Cards, buttons
            // and custom content are kept as they are.
            if (CurrentActivePanel != panel || panel.NeedsFullRebuild || wasJustActivated)
            {
                CurrentActivePanel = panel;
                // Clear the flag before rebuilding, so a rebuild request raised during the rebuild
                // is not lost.
                panel.NeedsFullRebuild = false;
                RebuildCustomPanel(panel);
            }
            else
            {
                ApplyHeader(panel);
            }
        }

        /// <summary>
        /// Restores the vanilla right panel and disables custom containers.
        /// </summary>
        public static void RestoreVanillaPlayersList()
        {
            CurrentActivePanel = null;

            // Hide and detach our custom right panel
            if (_customRightPanelObj != null && _customRightPanelObj.activeSelf)
            {
                // Detach before SetActive(false). See the note in DetachCustomContentObjects about
                // the mask late-update loop.
                DetachCustomContentObjects();
                _customRightPanelObj.SetActive(false);
            }

            // Restore vanilla container
            if (_vanillaPlayersListObj == null)
            {
                _vanillaPlayersListObj = FindVanillaPlayersContainer();
            }

            // The header and cards are refreshed only on an actual hidden-to-visible change. If
            // the list is already visible, calling this again does no extra work.
            if (_vanillaPlayersListObj != null && !_vanillaPlayersListObj.activeSelf)
            {
                _vanillaPlayersListObj.SetActive(true);
                WELLEBEXPauseMenu.ApplyPlayersHeader();
                WELLEBEXPauseMenu.RefreshPlayerCards();
            }
        }

        internal static void RebuildLayout()
        {
            if (_customRightPanelObj != null && _customRightPanelObj.activeInHierarchy)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_customRightPanelObj.transform as RectTransform);
            }
            WELLEBEXScreenController.RebuildActiveRightLayout();
        }

        // ── Container Management ──────────────────────────────────────

        private static bool EnsureCustomRightPanelContainer()
        {
            // Discover vanilla players container if not cached
            if (_vanillaPlayersListObj == null)
            {
                _vanillaPlayersListObj = FindVanillaPlayersContainer();
            }
            if (_vanillaPlayersListObj == null) return false;

            // The clone is made once and then reused. After that, the vanilla lookup above only
            // serves to hide or restore the original list.
            if (_customRightPanelObj != null) return true;

            // Clone vanilla container to preserve size, position, and styling
            Transform originalParent = _vanillaPlayersListObj.transform.parent;
            if (originalParent == null) return false;

            // The clone keeps the vanilla list's RectTransform, layout group and sibling parent,
            // so the custom panel takes the same place on screen.
            _customRightPanelObj = UnityEngine.Object.Instantiate(_vanillaPlayersListObj, originalParent);
            _customRightPanelObj.name = "WELLEBEX_CustomRightPanel";

            // Strip cloned vanilla cards, but preserve the native Top header row.
            List<GameObject> toDestroy = new List<GameObject>();
            for (int i = 0; i < _customRightPanelObj.transform.childCount; i++)
            {
                Transform child = _customRightPanelObj.transform.GetChild(i);
                if (child.name == "Top")
                {
                    _customTopTransform = child;
                }
                else
                {
                    toDestroy.Add(child.gameObject);
                }
            }

            for (int i = 0; i < toDestroy.Count; i++)
            {
                // Removal is done in a second pass because DestroyImmediate changes childCount and
                // child indices during the scan. The "Top" child is kept for the header.
                UnityEngine.Object.DestroyImmediate(toDestroy[i]);
            }

            return true;
        }

        private static void DetachCustomContentObjects()
        {
            if (_customRightPanelObj == null) return;

            // Detach it from parent BEFORE disabling it. This allows DestroyImmediate calls
            // in the vanilla MaskManager.LateUpdate loop to operate securely without crashing,
            // by targeting components on objects that are no longer children of our active container.
            DetachCustomContentFromList(_spawnedItems);
        }

        internal static void DetachCustomContentFromList(List<GameObject> spawnedItems)
        {
            if (spawnedItems == null) return;
            // Walk backwards because matching entries are removed from the list while it is being
            // walked.
            for (int i = spawnedItems.Count - 1; i >= 0; i--)
            {
                GameObject obj = spawnedItems[i];
                if (obj != null && obj.name.StartsWith("WELLEBEX_RightCustomContent_", StringComparison.Ordinal))
                {
                    obj.SetActive(false);
                    // Deactivate and unparent the content first, so the container no longer holds
                    // it when the vanilla mask code runs its own destroy calls during the late
                    // update.
                    obj.transform.SetParent(null, false);
                    // Only the custom content roots are removed here. Cards and buttons stay in
                    // the list so that PopulateContainer can destroy them; a custom root is never
                    // destroyed, only detached, so the drawer can reuse it.
                    spawnedItems.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Tracks what is spawned into this controller's own container. Other callers of
        /// PopulateContainer pass their own lists.
        /// </summary>
        private static readonly List<GameObject> _spawnedItems = new List<GameObject>(); // Local tracking list for standard drawers

        private static void RebuildCustomPanel(PauseMenuRightPanel panel)
        {
            if (_customRightPanelObj == null || panel == null) return;

            // Ensure we have the top reference
            if (_customTopTransform == null)
            {
                _customTopTransform = _customRightPanelObj.transform.Find("Top");
            }

            PopulateContainer(panel, _customRightPanelObj, _customTopTransform, _spawnedItems);
        }

        internal static void PopulateContainer(
            PauseMenuRightPanel panel,
            GameObject containerObj,
            Transform topTransform,
            List<GameObject> spawnedItems,
            GameObject buttonTemplateOverride = null)
        {
            if (containerObj == null || panel == null || spawnedItems == null) return;

            // The custom content root must come out of the list before the destroy loop below
            // runs, or that loop would destroy the drawer's reusable content along with the
            // spawned cards.
            DetachCustomContentFromList(spawnedItems);

            // Destroy previously spawned native UI items
            for (int i = 0; i < spawnedItems.Count; i++)
            {
                if (spawnedItems[i] != null)
                {
                    // Destroy is deferred to the end of the frame, so old cards still exist during
                    // this frame's layout rebuild. They were parented to the container, so they
                    // may be counted once more.
                    UnityEngine.Object.Destroy(spawnedItems[i]);
                }
            }
            spawnedItems.Clear();

            // Apply header values using the preserved real top header when available.
            ApplyHeaderToTransform(panel, topTransform ?? containerObj.transform.Find("Top"));

            // Spawn native elements (cards and buttons)
            IReadOnlyList<PauseMenuRightElement> elements = panel.Elements;
            for (int i = 0; i < elements.Count; i++)
            {
                PauseMenuRightElement element = elements[i];
                GameObject spawnedNative = null;

                if (element is PauseMenuRightCard card)
                {
                    spawnedNative = SpawnCardElement(card, containerObj.transform);
                }
                else if (element is PauseMenuRightButton btn)
                {
                    spawnedNative = SpawnButtonElement(btn, containerObj.transform, buttonTemplateOverride);
                }

                // Set even when the spawn failed or the element type is unknown, so a stale object
                // from a previous build is never left on the element.
                element.SpawnedObject = spawnedNative;
                if (spawnedNative != null)
                {
                    spawnedItems.Add(spawnedNative);
                }
            }

            // Add and wrap custom content root
            if (panel.CustomContentRoot != null)
            {
                GameObject customRoot = panel.CustomContentRoot;
                if (!customRoot.name.StartsWith("WELLEBEX_RightCustomContent_", StringComparison.Ordinal))
                {
                    // The prefix is what DetachCustomContentFromList matches on. Without it the
                    // root would be destroyed on the next rebuild instead of being detached.
                    customRoot.name = "WELLEBEX_RightCustomContent_" + customRoot.name;
                }
                customRoot.transform.SetParent(containerObj.transform, false);
                customRoot.SetActive(true);
                spawnedItems.Add(customRoot);
            }

            // Force rebuild layout
            LayoutRebuilder.ForceRebuildLayoutImmediate(containerObj.transform as RectTransform);
        }

        internal static void ApplyHeader(PauseMenuRightPanel panel)
        {
            // Ensure we have the cached top transform
            if (_customTopTransform == null && _customRightPanelObj != null)
            {
                _customTopTransform = _customRightPanelObj.transform.Find("Top");
            }
            ApplyHeaderToTransform(panel, _customTopTransform);
        }

        internal static void ApplyHeaderToTransform(PauseMenuRightPanel panel, Transform topTransform)
        {
            if (topTransform == null || panel == null) return;

            Transform titleTransform = topTransform.Find("ConnectedPlayers");
            Transform counterTransform = topTransform.Find("ConnectedPlayersCountIndicatorText");

            if (titleTransform != null)
            {
                // Disable localization dynamic override
                LocalizedTextUI localizedText = titleTransform.GetComponent<LocalizedTextUI>();
                if (localizedText != null) localizedText.enabled = false;

                TMP_Text tmpTitle = titleTransform.GetComponent<TMP_Text>();
                if (tmpTitle != null)
                {
                    string titleText = panel.HeaderTitle ?? string.Empty;
                    if (!string.IsNullOrEmpty(panel.HeaderTitleHex))
                    {
                        // Leading '#' is trimmed so both "FF0000" and "#FF0000" give a valid TMP
                        // color tag.
                        tmpTitle.text = "<color=#" + panel.HeaderTitleHex.TrimStart('#') + ">" + titleText + "</color>";
                    }
                    else
                    {
                        tmpTitle.text = titleText;
                    }
                }
            }

            if (counterTransform != null)
            {
                TMP_Text tmpCounter = counterTransform.GetComponent<TMP_Text>();
                if (tmpCounter != null)
                {
                    string counterText = panel.HeaderCounter ?? string.Empty;
                    if (!string.IsNullOrEmpty(panel.HeaderCounterHex))
                    {
                        tmpCounter.text = "<color=#" + panel.HeaderCounterHex.TrimStart('#') + ">" + counterText + "</color>";
                    }
                    else
                    {
                        tmpCounter.text = counterText;
                    }
                }
            }
        }

        private static GameObject SpawnCardElement(PauseMenuRightCard card, Transform parent)
        {
            GameObject template = FindEscapePlayerPrefab();
            if (template == null)
            {
                Plugin.Log.LogError("[PauseMenuRightPanel] Cannot spawn card '" + card.Id + "': native EscapePlayerUI template not found.");
                return null;
            }

            GameObject cardObj = UnityEngine.Object.Instantiate(template, parent);
            cardObj.name = "WELLEBEX_RightCard_" + card.Id;
            // Stay inactive while components are stripped and children are rebuilt, so no vanilla
            // script runs Awake/OnEnable on a half-built card.
            cardObj.SetActive(false); // Start deactivated

            // 1. Strip vanilla game components
            EscapePlayerUI escapeUI = cardObj.GetComponent<EscapePlayerUI>();
            // DestroyImmediate, not Destroy, so GetComponents below no longer returns these.
            if (escapeUI != null) UnityEngine.Object.DestroyImmediate(escapeUI);

            WELLEBEXPlayerCardExtension wellebexCardExt = cardObj.GetComponent<WELLEBEXPlayerCardExtension>();
            if (wellebexCardExt != null) UnityEngine.Object.DestroyImmediate(wellebexCardExt);

            // Destroy other game logic scripts on the cloned card root, keeping only UnityEngine.UI.Image (background)
            MonoBehaviour[] allComponents = cardObj.GetComponents<MonoBehaviour>();
            for (int i = 0; i < allComponents.Length; i++)
            {
                MonoBehaviour component = allComponents[i];
                // Only Image is kept, as the card background. Every other script on the card root
                // is removed.
                if (component != null && !(component is Image))
                {
                    UnityEngine.Object.DestroyImmediate(component);
                }
            }

            // 2. Destroy native VoiceSide and WELLEBEX element sub-objects
            List<GameObject> childrenToDestroy = new List<GameObject>();
            for (int i = 0; i < cardObj.transform.childCount; i++)
            {
                Transform child = cardObj.transform.GetChild(i);
                // WELLEBEX_ children are removed because the template may already carry WELLEBEX additions,
                // which would otherwise be doubled on each card.
                if (child.name == "VoiceSide" || child.name.StartsWith("WELLEBEX_", StringComparison.Ordinal))
                {
                    childrenToDestroy.Add(child.gameObject);
                }
            }
            for (int i = 0; i < childrenToDestroy.Count; i++)
            {
                UnityEngine.Object.DestroyImmediate(childrenToDestroy[i]);
            }

            // 2b. Determine the card height and locate the native KickButton template.
            float cardH = Mathf.Max(24f, card.Height);
            Transform kickTemplateTransform = cardObj.transform.Find("KickButton");
            GameObject kickTemplate = kickTemplateTransform != null ? kickTemplateTransform.gameObject : null;

            // 2c. Spawn right action buttons inside the card on the right side
            List<GameObject> actionButtons = new List<GameObject>();
            // Buttons are laid out right to left from 12px inside the right edge, with 6px gaps.
            // Example: size 30 gives centres at -27 and -63.
            float currentRightXCenter = -12f;
            // Button size follows the card height minus 16px of padding, kept within 26–44.
            // Example: height 40 gives 26, height 70 gives 44.
            float cardActionBtnSize = Mathf.Clamp(cardH - 16f, 26f, 44f);

            for (int j = 0; j < card.RightButtons.Count; j++)
            {
                PauseMenuRightCardAction action = card.RightButtons[j];
                if (j > 0) currentRightXCenter -= 6f; // Gap between action buttons

                float thisBtnXCenter = currentRightXCenter - cardActionBtnSize * 0.5f;
                GameObject spawnedBtn = CreateCardRightButton(cardObj.transform, kickTemplate, action, cardActionBtnSize, thisBtnXCenter);

                // Hover-only buttons start hidden and are handed to the hover tracker.
                // Always-visible ones are not tracked.
                if (spawnedBtn != null && !action.AlwaysVisible)
                {
                    spawnedBtn.SetActive(false);
                    actionButtons.Add(spawnedBtn);
                }
                currentRightXCenter -= cardActionBtnSize;
            }

            // The template is removed only after all buttons have been cloned from it, so the
            // clones still have their source.
            if (kickTemplate != null)
            {
                UnityEngine.Object.DestroyImmediate(kickTemplate);
            }

            // Add hover tracker if there are auto-hiding buttons
            if (actionButtons.Count > 0)
            {
                RightPanelCardHoverTracker tracker = cardObj.AddComponent<RightPanelCardHoverTracker>();
                tracker.Initialize(actionButtons);
            }

            // 3. Apply custom text / background / icon
            ApplyCardVisuals(card, cardObj);

            // 4. Add card-level click handler
            Image cardImage = cardObj.GetComponent<Image>();
            if (card.OnClick != null)
            {
                if (cardImage != null)
                {
                    // Enable raycast so padding area around name/icon catches clicks
                    cardImage.raycastTarget = true;
                }

                Button cardButton = cardObj.AddComponent<Button>();
                cardButton.navigation = new Navigation { mode = Navigation.Mode.None };
                cardButton.transition = Selectable.Transition.ColorTint;
                cardButton.targetGraphic = cardImage;

                // The Image is set to white and its original color moves into normalColor.
                // ColorTint multiplies the two, so this keeps the original look at rest.
                Color oldBg = cardImage != null ? cardImage.color : new Color(0, 0, 0, 0.78f);
                if (cardImage != null)
                {
                    cardImage.color = Color.white; // Neutral base for tint
                }

                ColorBlock colors = cardButton.colors;
                colors.normalColor = oldBg;
                colors.highlightedColor = new Color(0.16f, 0.16f, 0.16f, 0.92f);
                colors.pressedColor = new Color(0.24f, 0.24f, 0.24f, 0.96f);
                colors.selectedColor = oldBg;
                cardButton.colors = colors;

                cardButton.onClick.AddListener(() => {
                    try
                    {
                        card.OnClick?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        WELLEBEXCrashHandler.HandleException(ex, "PauseMenuRightCard '" + card.Id + "'", card.OnClick?.Method?.DeclaringType?.Assembly);
                        Plugin.Log.LogError(string.Format("[PauseMenuRightPanel] Error in card '{0}' OnClick: {1}", card.Id, ex));
                    }
                });
            }

            cardObj.SetActive(true);
            return cardObj;
        }

        internal static void ApplyCardVisuals(PauseMenuRightCard card, GameObject cardObj)
        {
            if (card == null || cardObj == null) return;

            float cardH = Mathf.Max(24f, card.Height);

            // Resize cloned card root
            RectTransform cardRect = cardObj.GetComponent<RectTransform>();
            if (cardRect != null)
            {
                // 989 matches the custom panel's fixed content width used for buttons too.
                cardRect.sizeDelta = new Vector2(989f, cardH);
            }

            // Configure LayoutElement so the parent VerticalLayoutGroup sizes it correctly.
            LayoutElement cardLayoutEl = cardObj.GetComponent<LayoutElement>();
            if (cardLayoutEl == null) cardLayoutEl = cardObj.AddComponent<LayoutElement>();
            cardLayoutEl.minWidth = 989f;
            cardLayoutEl.preferredWidth = 989f;
            cardLayoutEl.minHeight = cardH;
            cardLayoutEl.preferredHeight = cardH;
            cardLayoutEl.flexibleHeight = 0f;

            // Determine button widths to calculate right safe padding for the name text
            float btnSize = Mathf.Clamp(cardH - 16f, 26f, 44f);
            // Space reserved for the action buttons, mirroring the layout in SpawnCardElement.
            // Example: 2 buttons of size 30 give 12 + 2*36 + 16 = 100.
            float rightSafePadding = 12f + card.RightButtons.Count * (btnSize + 6f) + 16f;

            Transform iconTransform = cardObj.transform.Find("PlayerIcon");
            // With no icon, the name starts 24px from the left edge.
            float iconRightEdge = 24f;
            if (iconTransform != null)
            {
                if (card.Icon != null)
                {
                    iconTransform.gameObject.SetActive(true);
                    Image iconImage = iconTransform.GetComponent<Image>();
                    if (iconImage != null)
                    {
                        iconImage.sprite = card.Icon;
                        iconImage.color = Color.white;
                    }

                    float iconLayoutSize = Mathf.Clamp(cardH - 16f, 22f, 56f);
                    RectTransform iconRect = iconTransform as RectTransform;
                    if (iconRect != null)
                    {
                        iconRect.anchorMin = new Vector2(0f, 0.5f);
                        iconRect.anchorMax = new Vector2(0f, 0.5f);
                        iconRect.pivot = new Vector2(0.5f, 0.5f);
                        iconRect.sizeDelta = new Vector2(iconLayoutSize, iconLayoutSize);
                        iconRect.anchoredPosition = new Vector2(12f + iconLayoutSize * 0.5f, 0f);
                    }
                    // Example: card height 60 gives an icon of 44 and a name starting at 12 + 44 +
                    // 14 = 70.
                    iconRightEdge = 12f + iconLayoutSize + 14f; // Clear space including gap
                }
                else
                {
                    iconTransform.gameObject.SetActive(false);
                }
            }

            Transform nameTransform = cardObj.transform.Find("PlayerName");
            if (nameTransform != null)
            {
                RectTransform nameRect = nameTransform as RectTransform;
                TMP_Text nameText = nameTransform.GetComponent<TMP_Text>();

                // The name width is never below 100px, even if the icon and buttons would leave
                // less; text then overflows under the buttons and ends in an ellipsis.
                float nameWidth = Mathf.Max(
                    100f,
                    989f - iconRightEdge - rightSafePadding
                );

                if (nameRect != null)
                {
                    nameRect.anchorMin = new Vector2(0f, 0.5f);
                    nameRect.anchorMax = new Vector2(0f, 0.5f);
                    nameRect.pivot = new Vector2(0f, 0.5f);
                    nameRect.anchoredPosition = new Vector2(iconRightEdge, 0f);
                    nameRect.sizeDelta = new Vector2(nameWidth, Mathf.Max(20f, cardH - 8f));
                }

                if (nameText != null)
                {
                    nameText.richText = true;
                    nameText.alignment = TextAlignmentOptions.MidlineLeft;
                    nameText.overflowMode = TextOverflowModes.Ellipsis;
                    // Enable wrapping for tall (multi-line) cards, prevent wrapping in tiny cards
                    nameText.textWrappingMode = cardH >= 84f ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
                    
                    // Scale base font size down if card is extremely small
                    float baseFontSize = cardH < 54f ? Mathf.Clamp(cardH * 0.48f, 15f, 24f) : 26f;
                    nameText.fontSize = baseFontSize;

                    string titleStr = card.Title ?? string.Empty;
                    if (!string.IsNullOrEmpty(card.TitleHex))
                    {
                        titleStr = "<color=#" + card.TitleHex.TrimStart('#') + ">" + titleStr + "</color>";
                    }

                    if (!string.IsNullOrEmpty(card.Subtitle))
                    {
                        string subHex = !string.IsNullOrEmpty(card.SubtitleHex) ? "#" + card.SubtitleHex.TrimStart('#') : "#AAAAAA";
                        // Multi-line stacking if height is generous (>= 58px)
                        if (cardH >= 58f)
                        {
                            nameText.text = titleStr + "\n<size=72%><color=" + subHex + ">" + card.Subtitle + "</color></size>";
                        }
                        else
                        {
                            nameText.text = titleStr + "   <size=80%><color=" + subHex + ">" + card.Subtitle + "</color></size>";
                        }
                    }
                    else
                    {
                        nameText.text = titleStr;
                    }
                }
            }
        }

        private static GameObject CreateCardRightButton(Transform cardTransform, GameObject kickTemplate, PauseMenuRightCardAction action, float btnSize, float xCenter)
        {
            if (kickTemplate == null)
            {
                Plugin.Log.LogError("[PauseMenuRightPanel] Cannot spawn card action button '" + action.Id + "': native KickButton template not found.");
                return null;
            }

            GameObject actionObj = UnityEngine.Object.Instantiate(kickTemplate, cardTransform);
            actionObj.name = "WELLEBEX_CardBtn_" + action.Id;
            actionObj.SetActive(false);

            RectTransform btnRect = actionObj.GetComponent<RectTransform>();
            if (btnRect != null)
            {
                btnRect.anchorMin = new Vector2(1f, 0.5f);
                btnRect.anchorMax = new Vector2(1f, 0.5f);
                btnRect.pivot = new Vector2(0.5f, 0.5f);
                btnRect.sizeDelta = new Vector2(btnSize, btnSize);
                btnRect.anchoredPosition = new Vector2(xCenter, 0f);
            }

            // Save native button interactivity/colors
            Button nativeBtn = actionObj.GetComponent<Button>();
            ColorBlock nativeColors = ColorBlock.defaultColorBlock;
            Selectable.Transition nativeTransition = Selectable.Transition.ColorTint;
            Graphic nativeTarget = actionObj.GetComponent<Graphic>();
            if (nativeBtn != null)
            {
                nativeColors = nativeBtn.colors;
                nativeTransition = nativeBtn.transition;
                nativeTarget = nativeBtn.targetGraphic ?? nativeTarget;
                // DestroyImmediate so AddComponent<Button> below does not see an existing Button.
                // The original colors, transition and target were saved above, and the new button
                // has no old listeners.
                UnityEngine.Object.DestroyImmediate(nativeBtn);
            }

            // Re-create clean button
            Button btn = actionObj.AddComponent<Button>();
            btn.navigation = new Navigation { mode = Navigation.Mode.None };
            btn.colors = nativeColors;
            btn.transition = nativeTransition;
            btn.targetGraphic = nativeTarget;

            ApplyRightButtonVisuals(action, actionObj);

            btn.onClick.AddListener(() => {
                try
                {
                    action.OnClick?.Invoke();
                }
                catch (Exception ex)
                {
                    WELLEBEXCrashHandler.HandleException(ex, "PauseMenuRightCardAction '" + action.Id + "'", action.OnClick?.Method?.DeclaringType?.Assembly);
                    Plugin.Log.LogError(string.Format("[PauseMenuRightPanel] Error in card right button '{0}': {1}", action.Id, ex));
                }
            });

            actionObj.SetActive(action.AlwaysVisible);
            action.SpawnedButtonObject = actionObj;

            return actionObj;
        }

        internal static void ApplyRightButtonVisuals(PauseMenuRightCardAction action, GameObject btnObj)
        {
            if (action == null || btnObj == null) return;

            Color normalCol = action.NormalColor ?? Color.white;
            Color hoverCol = action.HoverColor ?? normalCol;

            Image btnImage = btnObj.GetComponent<Image>();
            if (btnImage != null)
            {
                if (action.Icon != null)
                {
                    btnImage.sprite = action.Icon;
                }
                // The sprite color is left white and the tint goes through the CanvasRenderer.
                // This way the button transition's own tint is not multiplied by a second color.
                btnImage.color = Color.white;
                if (btnImage.canvasRenderer != null)
                {
                    btnImage.canvasRenderer.SetColor(normalCol);
                }
            }

            Button btn = btnObj.GetComponent<Button>();
            if (btn != null)
            {
                ColorBlock colors = btn.colors;
                colors.normalColor = normalCol;
                colors.selectedColor = normalCol;
                colors.highlightedColor = hoverCol;
                // Pressed is 85% of hover. Because this multiplies the alpha too, the pressed
                // state is slightly translucent.
                colors.pressedColor = hoverCol * 0.85f;
                btn.colors = colors;
            }
        }

        private static GameObject SpawnButtonElement(PauseMenuRightButton buttonDef, Transform parent, GameObject templateOverride = null)
        {
            // Template override first, then the tab controller's shared button template.
            GameObject template = templateOverride ?? (PauseMenuTabController.Instance != null ? PauseMenuTabController.Instance.ButtonTemplate : null);
            if (template == null)
            {
                Plugin.Log.LogError("[PauseMenuRightPanel] Cannot spawn button '" + buttonDef.Id + "': native ButtonTemplate not found.");
                return null;
            }

            GameObject btnObj = UnityEngine.Object.Instantiate(template, parent);

            // Destroy native ButtonFunctions and LocalizedTextUI sub-scripts to prevent override
            ButtonFunctions nativeBtnScript = btnObj.GetComponent<ButtonFunctions>();
            if (nativeBtnScript != null) UnityEngine.Object.DestroyImmediate(nativeBtnScript);

            LocalizedTextUI nativeLocalized = btnObj.GetComponentInChildren<LocalizedTextUI>();
            if (nativeLocalized != null) UnityEngine.Object.DestroyImmediate(nativeLocalized);

            // Configure rect and sizing
            btnObj.name = "WELLEBEX_RightBtn_" + buttonDef.Id;
            btnObj.SetActive(true);

            ApplyButtonVisuals(buttonDef, btnObj);

            // Attach listener
            Button btnComp = btnObj.GetComponent<Button>();
            if (btnComp != null)
            {
                // A new event discards listeners that came over with the template clone, so only
                // the callback from the definition runs.
                btnComp.onClick = new Button.ButtonClickedEvent();
                btnComp.interactable = buttonDef.Interactable;
                btnComp.onClick.AddListener(() => {
                    try
                    {
                        buttonDef.OnClick?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        WELLEBEXCrashHandler.HandleException(ex, "PauseMenuRightButton '" + buttonDef.Id + "'", buttonDef.OnClick?.Method?.DeclaringType?.Assembly);
                        Plugin.Log.LogError(string.Format("[PauseMenuRightPanel] Error in button '{0}' OnClick: {1}", buttonDef.Id, ex));
                    }
                });
            }

            return btnObj;
        }

        internal static void ApplyButtonVisuals(PauseMenuRightButton buttonDef, GameObject btnObj)
        {
            if (buttonDef == null || btnObj == null) return;

            // Apply height dynamically
            float btnH = Mathf.Max(24f, buttonDef.Height);
            RectTransform btnRect = btnObj.GetComponent<RectTransform>();
            if (btnRect != null)
            {
                // Set custom container width to 989px to fit the 1024px screen minus 17.5px margins.
                btnRect.sizeDelta = new Vector2(989f, btnH);
            }

            // Add or refresh LayoutElement so the parent VerticalLayoutGroup respects this height.
            LayoutElement layoutEl = btnObj.GetComponent<LayoutElement>();
            if (layoutEl == null) layoutEl = btnObj.AddComponent<LayoutElement>();
            layoutEl.minWidth = 989f;
            layoutEl.preferredWidth = 989f;
            layoutEl.minHeight = btnH;
            layoutEl.preferredHeight = btnH;
            layoutEl.flexibleHeight = 0f;

            // Apply background color (only when explicitly set)
            if (!string.IsNullOrEmpty(buttonDef.BackgroundHex))
            {
                Color? bgColor = UIUtils.ParseColor(buttonDef.BackgroundHex);
                if (bgColor.HasValue)
                {
                    Image bgImage = btnObj.GetComponent<Image>();
                    if (bgImage != null)
                    {
                        bgImage.color = bgColor.Value;
                    }
                }
            }
            // Note: no else-reset — the clone already carries the theme color from the base template.

            // Apply text label
            TextMeshProUGUI tmpText = btnObj.GetComponentInChildren<TextMeshProUGUI>(true);
            if (tmpText != null)
            {
                tmpText.richText = true;
                // Label is assumed non-null; a null Label throws here.
                string upperLabel = buttonDef.Label.ToUpperInvariant();
                if (!string.IsNullOrEmpty(buttonDef.TextHex))
                {
                    tmpText.text = "<color=#" + buttonDef.TextHex.TrimStart('#') + ">" + upperLabel + "</color>";
                }
                else
                {
                    tmpText.text = upperLabel;
                }

                // Scale down font size dynamically if button height is extremely small
                if (btnH < 56f)
                {
                    tmpText.enableAutoSizing = false;
                    tmpText.fontSize = Mathf.Clamp(btnH * 0.52f, 14f, 28f);
                }
            }

            // Set initial interactive state
            Button btnComp = btnObj.GetComponent<Button>();
            if (btnComp != null)
            {
                btnComp.interactable = buttonDef.Interactable;
            }
        }

        private static GameObject FindEscapePlayerPrefab()
        {
            if (StaticInstance<InGameUI>.Instance != null)
            {
                try
                {
                    // Private game fields are read through reflection. Any failure falls through
                    // to the child search below.
                    System.Reflection.FieldInfo prefabFi = typeof(InGameUI).GetField("escapePlayerPrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    object prefabObj = prefabFi?.GetValue(StaticInstance<InGameUI>.Instance);
                    if (prefabObj is EscapePlayerUI prefabComp && prefabComp != null)
                    {
                        return prefabComp.gameObject;
                    }
                }
                catch { }
            }

            // Fallback: look inside the vanilla players container
            if (_vanillaPlayersListObj != null)
            {
                // The fallback search includes inactive children (true), since the player cards
                // may be hidden.
                EscapePlayerUI foundInside = _vanillaPlayersListObj.GetComponentInChildren<EscapePlayerUI>(true);
                if (foundInside != null)
                {
                    return foundInside.gameObject;
                }
            }

            return null;
        }

        private static GameObject FindVanillaPlayersContainer()
        {
            // Via InGameUI internal reflection
            if (StaticInstance<InGameUI>.Instance != null)
            {
                try
                {
                    System.Reflection.FieldInfo parentFi = typeof(InGameUI).GetField("escapePlayerParent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    object parentObj = parentFi?.GetValue(StaticInstance<InGameUI>.Instance);
                    if (parentObj is Transform parentTransform && parentTransform != null)
                    {
                        return parentTransform.gameObject;
                    }
                }
                catch { }
            }

            // Fallback: known path to the native players container in InGameUICanvas
            GameObject canvasGo = GameObject.Find("InGameUICanvas");
            if (canvasGo != null)
            {
                // This path is used only when the reflection lookup fails. It depends on the scene
                // hierarchy's names.
                Transform foundTransform = canvasGo.transform.Find("pausePanel/Players/Players");
                if (foundTransform != null) return foundTransform.gameObject;
            }

            return null;
        }
    }
}
