/*
 * Adds custom action buttons, with paging, to a player card in the pause menu's player list, and
 * rearranges the card's voice controls around them. Attach adds the component to a card or reuses
 * the one already there, and Initialize caches child objects by name and then calls
 * RebuildButtons. A rebuild destroys what was spawned before, filters the shared action list
 * through each action's predicate, places arrows and buttons leftward from the card's right edge,
 * and then calls LayoutVoiceSide and UpdateButtonsVisibility. The page index and the hover flag
 * persist between rebuilds, and arrow clicks change the page and rebuild. OpenVolumePopupDialog is
 * static and builds a volume label and slider inside a popup.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WELLEBEX.PauseMenu
{
    /// <summary>
    /// Handles the dynamic injection and rendering of custom action buttons on the player cards list.
    /// </summary>
    public class WELLEBEXPlayerCardExtension : MonoBehaviour
    {
        /// <summary>
        /// Buttons per page. Having more applicable actions than this turns paging on, and
        /// LayoutVoiceSide also uses it as the count at which the voice controls shrink to an icon.
        /// </summary>
        public const int MAX_VISIBLE_SLOTS = 3;

        /// <summary>
        /// Passed to visibility predicates, click handlers and the icon resolver. A null player is
        /// laid out like another player's card, not the local one.
        /// </summary>
        public PlayerController TargetPlayer { get; private set; }

        /// <summary>
        /// These fields are set only when Initialize finds the matching child by name. Otherwise
        /// they keep their earlier value, and every later use checks for null.
        /// </summary>
        private RectTransform _nameRect;
        private TMP_Text _nameText;
        private Image _playerIconImage;

        // Cached UI elements from the template (to clone styling)
        private GameObject _kickButtonObj;

        /// <summary>
        /// Voice controls found under the card's VoiceSide child. _voiceIconButton is a Button that
        /// LayoutVoiceSide may find or add on the icon, and may later destroy.
        /// </summary>
        private GameObject _voiceSideObj;
        private RectTransform _voiceSideRect;
        private GameObject _voiceIconObj;
        private GameObject _voiceChatSliderObj;
        private Button _voiceIconButton;

        // Spawned custom elements
        private readonly List<GameObject> _spawnedButtons = new List<GameObject>();
        /// <summary>
        /// Zero-based page index that persists across rebuilds. RebuildButtons clamps it because
        /// the number of applicable actions can shrink between rebuilds.
        /// </summary>
        private int _currentPage = 0;
        private GameObject _prevArrowObj;
        private GameObject _nextArrowObj;

        /// <summary>
        /// Starts false, so non-AlwaysVisible buttons and the arrows stay hidden until
        /// OnHoverChanged reports a hover.
        /// </summary>
        private bool _isHovered = false;

        /// <summary>
        /// Attaches the extension to an EscapePlayerUI instance, binding it to a player.
        /// </summary>
        public static WELLEBEXPlayerCardExtension Attach(EscapePlayerUI playerUI, PlayerController player)
        {
            // A null card returns null and adds nothing.
            if (playerUI == null) return null;

            // Reusing an existing component means a card that is initialized again keeps a single
            // extension and its current page, instead of stacking components.
            var extension = playerUI.gameObject.GetComponent<WELLEBEXPlayerCardExtension>();
            if (extension == null)
            {
                extension = playerUI.gameObject.AddComponent<WELLEBEXPlayerCardExtension>();
            }

            // Runs on every Attach, both for a new component and for a reused one, so the player
            // is rebound and the buttons are rebuilt each time.
            extension.Initialize(player);
            return extension;
        }

        /// <summary>
        /// Each lookup needs an exact child name directly under the card, except the voice icon and
        /// slider, which are searched under VoiceSide.
        /// </summary>
        public void Initialize(PlayerController player)
        {
            TargetPlayer = player;

            // Cache layout bounds and text
            var nameTransform = transform.Find("PlayerName");
            if (nameTransform != null)
            {
                _nameRect = nameTransform as RectTransform;
                _nameText = nameTransform.GetComponent<TMP_Text>();
            }

            // Cache player icon to enable user selection/picture override
            var iconTransform = transform.Find("PlayerIcon");
            if (iconTransform != null)
            {
                _playerIconImage = iconTransform.GetComponent<Image>();
            }

            // Find actual game UI objects to clone/cache
            var kickTransform = transform.Find("KickButton");
            if (kickTransform != null)
            {
                _kickButtonObj = kickTransform.gameObject;
            }

            var voiceSideTransform = transform.Find("VoiceSide");
            if (voiceSideTransform != null)
            {
                _voiceSideObj = voiceSideTransform.gameObject;
                _voiceSideRect = voiceSideTransform as RectTransform;

                var iconChild = voiceSideTransform.Find("VoiceIcon");
                if (iconChild != null) _voiceIconObj = iconChild.gameObject;

                var sliderChild = voiceSideTransform.Find("VoiceChatSlider");
                if (sliderChild != null) _voiceChatSliderObj = sliderChild.gameObject;
            }

            RebuildButtons();
        }

        /// <summary>
        /// Rebuilds and renders the currently active paginated button set on the card.
        /// </summary>
        public void RebuildButtons()
        {
            // Re-apply the styled full custom username
            if (_nameText != null && TargetPlayer != null)
            {
                // The name text is rewritten from the player data on each rebuild.
                _nameText.text = TargetPlayer.PlayerData.username;
            }
            ApplyPlayerIconOverride();

            // 1. Destroy existing buttons
            for (int i = 0; i < _spawnedButtons.Count; i++)
            {
                if (_spawnedButtons[i] != null)
                {
                    // Destroy takes effect at the end of the frame. The list is cleared
                    // immediately, so the buttons spawned below never mix with the old ones.
                    UnityEngine.Object.Destroy(_spawnedButtons[i]);
                }
            }
            _spawnedButtons.Clear();

            // Clean up arrows as well
            if (_prevArrowObj != null) UnityEngine.Object.Destroy(_prevArrowObj);
            if (_nextArrowObj != null) UnityEngine.Object.Destroy(_nextArrowObj);

            // Predicates are evaluated again on each rebuild, so the set of actions can change
            // between calls.
            var applicable = GetApplicableActions();
            int customActionsCount = applicable.Count;
            bool isPaginated = customActionsCount > MAX_VISIBLE_SLOTS;

            // For example, 7 actions give 7/3 = 2.33, which rounds up to 3 pages. 3 or fewer
            // actions are not paged and count as a single page.
            int totalPages = isPaginated ? Mathf.CeilToInt(customActionsCount / (float)MAX_VISIBLE_SLOTS) : 1;
            
            // Adjust current page if out of bounds
            if (_currentPage >= totalPages) _currentPage = Mathf.Max(0, totalPages - 1);
            if (_currentPage < 0) _currentPage = 0;

            int startIndex = _currentPage * MAX_VISIBLE_SLOTS;
            // For example, 7 actions on page index 2 give startIndex 6 and countOnPage min(3, 1) =
            // 1. Without paging, every action is shown starting from index 0.
            int countOnPage = isPaginated ? Mathf.Min(MAX_VISIBLE_SLOTS, customActionsCount - startIndex) : customActionsCount;

            // 2. Calculate base right-edge leftwards expansion
            bool isExternalPlayer = TargetPlayer == null || !TargetPlayer.IsMine;
            // X offsets are measured leftward from the card's right edge. Another player's card
            // starts 56 px in and the local player's card starts 12 px in, so other players' cards
            // keep a wider strip free at the right.
            float baseRightMargin = isExternalPlayer ? -56f : -12f;
            float currentRightAnchor = baseRightMargin;

            // 3. Spawn the next arrow on the right, then custom action buttons positioned leftwards (up to 3 per page)
            if (isPaginated)
            {
                // Other players' cards get a further 4 px gap before the next-arrow.
                if (isExternalPlayer) currentRightAnchor -= 4f;
                // The arrow is 26 px wide with a centred pivot, so a centre at anchor − 13 puts
                // its right edge on the anchor. The anchor then moves left by the full width.
                float nextArrowCenterX = currentRightAnchor - 13f;
                _nextArrowObj = CreateArrowButton("WELLEBEX_NextArrow", ">", new Vector2(nextArrowCenterX, 0f), () =>
                {
                    // Wraps forward from the last page back to page 0. totalPages is the value
                    // captured in this rebuild, and each click rebuilds, so it stays current.
                    _currentPage = (_currentPage + 1) % totalPages;
                    RebuildButtons();
                });
                currentRightAnchor -= 26f;
            }

            for (int i = 0; i < countOnPage; i++)
            {
                int actualActionIndex = startIndex + i;
                // This guard repeats the countOnPage bound and stops reading past the list.
                if (actualActionIndex >= customActionsCount) break;

                var action = applicable[actualActionIndex];

                // Gap: 6px before each button
                if (i > 0 || isPaginated || isExternalPlayer)
                {
                    // With no arrow and a local player, the first button sits flush at the anchor.
                    // For example, 2 actions on a local card: the anchor starts at −12, button 1
                    // is centred at −34, and the anchor moves to −56; then the gap moves it to
                    // −62, button 2 is centred at −84, and the anchor ends at −106.
                    currentRightAnchor -= 6f;
                }

                // Buttons are 44 px wide with a centred pivot, so a centre at anchor − 22 puts the
                // right edge on the anchor.
                float xCenter = currentRightAnchor - 22f;
                var button = CreateActionButton(action, actualActionIndex, xCenter);
                if (button != null)
                {
                    _spawnedButtons.Add(button);
                }

                currentRightAnchor -= 44f; // Shift left for next icon (expandable leftward)
            }

            // Add the previous arrow on the left of the buttons
            if (isPaginated)
            {
                currentRightAnchor -= 4f;
                float prevArrowCenterX = currentRightAnchor - 13f;
                _prevArrowObj = CreateArrowButton("WELLEBEX_PrevArrow", "<", new Vector2(prevArrowCenterX, 0f), () =>
                {
                    // Adding totalPages before the modulo keeps the result from going negative.
                    // For example, page 0 of 3 gives (0 − 1 + 3) % 3 = 2, the last page.
                    _currentPage = (_currentPage - 1 + totalPages) % totalPages;
                    RebuildButtons();
                });
                currentRightAnchor -= 26f;
            }

            // The leftmost x the buttons and arrows reach. It starts at −12 or −56 and only
            // decreases, so it is always negative here.
            float actionAreaLeftEdge = currentRightAnchor;

            // 4. Voice Side Layout Logic constraints
            LayoutVoiceSide(customActionsCount, isPaginated, actionAreaLeftEdge);

            UpdateButtonsVisibility();
        }

        /// <summary>
        /// Chooses between a compact icon-only voice control, which opens a volume popup, and the
        /// standard layout restored by PlayerCardLayoutFix.Apply.
        /// </summary>
        private void LayoutVoiceSide(int totalActions, bool isPaginated, float actionAreaLeftEdge)
        {
            // VoiceSide is hidden for the local player's card, and there is nothing to lay out
            // when VoiceSide is missing.
            bool isExternalPlayer = _voiceSideObj != null && (TargetPlayer == null || !TargetPlayer.IsMine);

            // If it's the local player (or there's no VoiceSide), force-hide VoiceSide.
            if (!isExternalPlayer)
            {
                if (_voiceSideObj != null) _voiceSideObj.SetActive(false);
                return;
            }

            float voiceStartX = WELLEBEX.Fixes.PlayerCardLayoutFix.CalculateVoiceStartX(_nameText, _nameRect);
            // Only a value of zero or above falls back to −56. Values coming from RebuildButtons
            // are always negative and pass through unchanged.
            float safeActionLeftEdge = actionAreaLeftEdge < 0f ? actionAreaLeftEdge : -56f;
            float rightEdge = 989f + safeActionLeftEdge;
            float nameRight = voiceStartX + WELLEBEX.Fixes.PlayerCardLayoutFix.FULL_VOICE_SIDE_WIDTH + 10f;
            // The voice block is taken to need the full voice-side width plus 10 px after
            // voiceStartX. For example, a left edge of −106 gives rightEdge 883, so the block
            // overlaps once voiceStartX + width + 10 exceeds 883.
            bool nameOverlaps = nameRight > rightEdge;

            // Demote VoiceSide to overlay action palette if paginated, full actions, or name overlaps beyond safe limit
            bool forceButtonVoicePalette = totalActions >= MAX_VISIBLE_SLOTS || isPaginated || nameOverlaps;

            if (forceButtonVoicePalette)
            {
                // The inline slider is hidden in the compact form. Volume is then changed through
                // the popup that opens when the icon is clicked.
                if (_voiceChatSliderObj != null) _voiceChatSliderObj.SetActive(false);

                _voiceSideObj.SetActive(true);
                if (_voiceSideRect != null)
                {
                    // Anchors and pivot are set to the left middle, so voiceStartX is an offset
                    // from the card's left edge, and the control shrinks to a 36 × 36 square.
                    _voiceSideRect.anchorMin = new Vector2(0f, 0.5f);
                    _voiceSideRect.anchorMax = new Vector2(0f, 0.5f);
                    _voiceSideRect.pivot = new Vector2(0f, 0.5f);
                    _voiceSideRect.sizeDelta = new Vector2(36f, 36f);
                    _voiceSideRect.anchoredPosition = new Vector2(voiceStartX, 0f);
                }

                if (_voiceIconObj != null)
                {
                    var img = _voiceIconObj.GetComponent<Image>();
                    // The icon must receive raycasts, or its Button would never get clicks.
                    if (img != null) img.raycastTarget = true;

                    if (_voiceIconButton == null)
                    {
                        // The button is looked up once and then kept across rebuilds. Colours and
                        // navigation are set only when this class adds the Button itself; a Button
                        // already on the icon keeps its own settings.
                        _voiceIconButton = _voiceIconObj.GetComponent<Button>();
                        if (_voiceIconButton == null)
                        {
                            _voiceIconButton = _voiceIconObj.AddComponent<Button>();
                            _voiceIconButton.navigation = new Navigation { mode = Navigation.Mode.None };
                            _voiceIconButton.transition = Selectable.Transition.ColorTint;
                            var colors = _voiceIconButton.colors;
                            colors.normalColor = Color.white;
                            colors.highlightedColor = new Color(0.31f, 0.76f, 0.97f, 1f);
                            colors.pressedColor = new Color(0.2f, 0.6f, 0.8f, 1f);
                            _voiceIconButton.colors = colors;
                        }
                    }

                    // Clearing runtime listeners before adding one keeps repeated rebuilds from
                    // stacking several popup openers on a single click.
                    _voiceIconButton.onClick.RemoveAllListeners();
                    _voiceIconButton.onClick.AddListener(OpenVolumePopup);
                }
            }
            else
            {
                // Unregister custom listener and restore standard layout to prevent stretching above actions
                if (_voiceIconButton != null)
                {
                    // Removes the cached Button, whether it was found on the icon or added here,
                    // and clears the field, so a later compact layout looks it up or adds it
                    // again.
                    UnityEngine.Object.Destroy(_voiceIconButton);
                    _voiceIconButton = null;
                }
                WELLEBEX.Fixes.PlayerCardLayoutFix.Apply(_nameRect, _nameText, _voiceSideRect, _voiceSideObj, _voiceChatSliderObj, true);
            }
        }

        private void OpenVolumePopup()
        {
            if (TargetPlayer == null) return;

            // A null username is shown as "Player" in the popup title.
            string username = TargetPlayer.PlayerData.username ?? "Player";
            float currentVal = TargetPlayer.VoicechatVolume;

            OpenVolumePopupDialog(username, currentVal, _voiceChatSliderObj, (val) =>
            {
                // The callback checks TargetPlayer again because Initialize can rebind it while
                // the popup is still open.
                if (TargetPlayer != null)
                {
                    TargetPlayer.VoicechatVolume = val;
                }
            });
        }

        /// <summary>
        /// Static, so it can be called without a card instance. It hides the popup's description
        /// text and puts a percentage label and a cloned slider in that area. onVolumeChanged
        /// receives raw slider values from 0 to 2.
        /// </summary>
        internal static void OpenVolumePopupDialog(string username, float currentVolume, GameObject sliderTemplate, Action<float> onVolumeChanged)
        {
            var popup = WELLEBEX.Popups.WELLEBEXPopup.ShowAlert(
                title: username.ToUpper() + " - VOICE VOLUME",
                message: " ",
                buttonText: "DONE",
                onDismiss: null,
                buttonHex: "#4FC3F7"
            );

            // If no popup is shown, there is nothing to add the controls to.
            if (popup == null) return;

            // Locate the popup's description area to host the volume controls
            var descArea = popup.transform.Find("DescriptionArea") ?? popup.transform.Find("MainArea/DescriptionArea");
            if (descArea == null) return;

            var descText = descArea.Find("DescriptionText");
            if (descText != null)
            {
                descText.gameObject.SetActive(false);
            }

            var descLayout = descArea.GetComponent<LayoutElement>();
            if (descLayout == null) descLayout = descArea.gameObject.AddComponent<LayoutElement>();
            // Fixing the minimum and preferred height at 150 gives the label and the slider room
            // inside the popup's layout.
            descLayout.minHeight = 150f;
            descLayout.preferredHeight = 150f;

            var layout = descArea.GetComponent<VerticalLayoutGroup>();
            if (layout == null)
            {
                layout = descArea.gameObject.AddComponent<VerticalLayoutGroup>();
            }
            
            layout.childAlignment = TextAnchor.MiddleCenter;
            // The group centres its children without resizing them, so the label and the slider
            // keep their own 400 px widths, spaced 16 px apart.
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;
            layout.spacing = 16f;
            layout.padding = new RectOffset(0, 0, 0, 0);

            // Create label
            var labelObj = new GameObject("WELLEBEX_VolumeLabel", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(LayoutElement));
            labelObj.transform.SetParent(descArea, false);
            var labelRect = labelObj.GetComponent<RectTransform>();
            labelRect.sizeDelta = new Vector2(400f, 35f);

            var labelTmp = labelObj.GetComponent<TextMeshProUGUI>();
            labelTmp.alignment = TextAlignmentOptions.Center;
            labelTmp.fontSize = 24f;
            labelTmp.color = new Color(0.31f, 0.76f, 0.97f, 1f);
            // A volume of 0.75 shows "Volume: 75%". With the slider range of 0 to 2, the label can
            // reach 200%.
            labelTmp.text = string.Format("Volume: {0}%", Mathf.RoundToInt(currentVolume * 100f));

            var labelLayout = labelObj.GetComponent<LayoutElement>();
            labelLayout.preferredWidth = 400f;
            labelLayout.preferredHeight = 35f;
            labelLayout.minWidth = 400f;
            labelLayout.minHeight = 35f;

            // Clone slider
            if (sliderTemplate != null)
            {
                // The clone comes from the card's own slider, so it keeps that look. With no
                // template, the popup shows only the label and has no control.
                var clonedSlider = UnityEngine.Object.Instantiate(sliderTemplate, descArea);
                clonedSlider.name = "WELLEBEX_ClonedVoiceSlider";
                clonedSlider.SetActive(true);

                var cloneRect = clonedSlider.GetComponent<RectTransform>();
                if (cloneRect != null)
                {
                    cloneRect.sizeDelta = new Vector2(400f, 20f);
                }

                var cloneLayout = clonedSlider.GetComponent<LayoutElement>();
                if (cloneLayout == null) cloneLayout = clonedSlider.AddComponent<LayoutElement>();
                cloneLayout.preferredWidth = 400f;
                cloneLayout.preferredHeight = 20f;
                cloneLayout.minWidth = 400f;
                cloneLayout.minHeight = 20f;

                // Passing true also finds a Slider on an inactive child.
                var slider = clonedSlider.GetComponentInChildren<Slider>(true);
                if (slider != null)
                {
                    slider.minValue = 0f;
                    slider.maxValue = 2f;
                    slider.value = currentVolume;
                    // Runtime listeners are cleared on the clone, so moving the slider only
                    // updates the label and forwards the value.
                    slider.onValueChanged.RemoveAllListeners();
                    slider.onValueChanged.AddListener((val) =>
                    {
                        labelTmp.text = string.Format("Volume: {0}%", Mathf.RoundToInt(val * 100f));
                        onVolumeChanged?.Invoke(val);
                    });
                }
            }

            // Forcing the rebuild lets the popup size itself to the new children in this frame
            // rather than the next one.
            LayoutRebuilder.ForceRebuildLayoutImmediate(popup.transform as RectTransform);
        }

        /// <summary>
        /// Arrows are 26 × 36 and anchored to the right middle, so position.x is an offset from the
        /// card's right edge, matching the button positions.
        /// </summary>
        private GameObject CreateArrowButton(string name, string symbol, Vector2 position, Action onClick)
        {
            var btnObj = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            btnObj.transform.SetParent(this.transform, false);

            var rect = btnObj.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(1f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(26f, 36f);
            rect.anchoredPosition = position;

            var img = btnObj.GetComponent<Image>();
            img.color = new Color(0.12f, 0.12f, 0.12f, 0.9f);
            img.raycastTarget = true;

            var btn = btnObj.GetComponent<Button>();
            btn.navigation = new Navigation { mode = Navigation.Mode.None };
            btn.transition = Selectable.Transition.ColorTint;
            var colors = btn.colors;
            colors.normalColor = new Color(0.12f, 0.12f, 0.12f, 0.9f);
            colors.highlightedColor = new Color(0.25f, 0.25f, 0.25f, 1f);
            colors.pressedColor = new Color(0.18f, 0.18f, 0.18f, 1f);
            btn.colors = colors;
            // Wrapping the Action lets a null onClick be passed without a null reference when the
            // arrow is clicked.
            btn.onClick.AddListener(() => onClick?.Invoke());

            var textObj = new GameObject("ArrowText", typeof(RectTransform), typeof(TextMeshProUGUI));
            textObj.transform.SetParent(btnObj.transform, false);
            var textRect = textObj.GetComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.sizeDelta = Vector2.zero;
            textRect.anchoredPosition = Vector2.zero;

            var tmp = textObj.GetComponent<TextMeshProUGUI>();
            // The arrow text uses the name text's font only when that text was cached.
            if (_nameText != null) tmp.font = _nameText.font;
            tmp.text = symbol;
            tmp.fontSize = 22f;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = new Color(0.85f, 0.85f, 0.85f, 1f);
            // The label does not take raycasts, so clicks land on the button's Image.
            tmp.raycastTarget = false;

            return btnObj;
        }

        /// <summary>
        /// Clones the kick button so the action button inherits its look. If the kick button was
        /// not found, it builds a bare button.
        /// </summary>
        private GameObject CreateActionButton(WELLEBEXPlayerAction action, int actionIndex, float xCenter)
        {
            GameObject button;
            if (_kickButtonObj != null)
            {
                button = UnityEngine.Object.Instantiate(_kickButtonObj, this.transform);
            }
            else
            {
                button = new GameObject("WELLEBEX_ActionBtn_" + action.Id, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
                button.transform.SetParent(this.transform, false);
            }

            button.name = "WELLEBEX_ActionBtn_" + action.Id;

            // Setup size and pivot
            var rect = button.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.anchorMin = new Vector2(1f, 0.5f);
                rect.anchorMax = new Vector2(1f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(44f, 44f);
                rect.anchoredPosition = new Vector2(xCenter, 0f);
            }

            // Set icon
            var img = button.GetComponent<Image>();
            if (img != null)
            {
                if (action.Icon != null)
                {
                    img.sprite = action.Icon;
                }
                // A null NormalColor resets the image to white, replacing the tint copied from the
                // kick button.
                img.color = action.NormalColor ?? Color.white;
            }

            // Setup button click bindings
            var btn = button.GetComponent<Button>();
            
            // Backup original colors/transitions
            ColorBlock originalColors = ColorBlock.defaultColorBlock;
            Selectable.Transition transition = Selectable.Transition.ColorTint;
            // Used as the target graphic when the clone has no Button or the Button has no target
            // graphic.
            Graphic targetGraphic = button.GetComponent<Graphic>();

            if (btn != null)
            {
                originalColors = btn.colors;
                transition = btn.transition;
                targetGraphic = btn.targetGraphic ?? targetGraphic;
                // Replacing the Button instead of clearing its onClick drops every click handler
                // the clone carried from the kick button, including persistent ones that
                // RemoveAllListeners would not remove. The immediate destroy removes it before the
                // new Button is added on the next line.
                UnityEngine.Object.DestroyImmediate(btn);
            }

            btn = button.AddComponent<Button>();
            btn.navigation = new Navigation { mode = Navigation.Mode.None };
            btn.colors = originalColors;
            btn.transition = transition;
            btn.targetGraphic = targetGraphic;

            // The player is read when the click happens, not when the button is built. An
            // exception thrown by the handler is passed to the crash handler with the assembly
            // that declares the handler, and is logged; it does not escape the click.
            btn.onClick.AddListener(() =>
            {
                try
                {
                    action.OnClick?.Invoke(TargetPlayer);
                }
                catch (Exception ex)
                {
                    WELLEBEX.Core.WELLEBEXCrashHandler.HandleException(ex, "WELLEBEXPlayerAction '" + action.Id + "'", action.OnClick?.Method?.DeclaringType?.Assembly);
                    Plugin.Log.LogError($"[WELLEBEXPlayerCardExtension] Error executing '{action.Id}': {ex}");
                }
            });

            // Apply hover/custom highlight colors if defined
            if (action.HoverColor.HasValue)
            {
                var colors = btn.colors;
                colors.highlightedColor = action.HoverColor.Value;
                // Multiplying scales all four channels, alpha included. For example, (1, 0.5, 0,
                // 1) becomes (0.8, 0.4, 0, 0.8) for the pressed state.
                colors.pressedColor = action.HoverColor.Value * 0.8f;
                btn.colors = colors;
            }

            return button;
        }

        /// <summary>
        /// Keeps the order of the shared list. Null entries are skipped, an action without a
        /// predicate counts as visible, and an action whose predicate throws is left out and a
        /// warning is logged.
        /// </summary>
        private List<WELLEBEXPlayerAction> GetApplicableActions()
        {
            var source = WELLEBEXPauseMenu.PlayerActions;
            var results = new List<WELLEBEXPlayerAction>(source.Count);

            for (int i = 0; i < source.Count; i++)
            {
                var action = source[i];
                if (action == null) continue;

                try
                {
                    bool isVisible = true;
                    if (action.VisibilityPredicate != null)
                    {
                        isVisible = action.VisibilityPredicate(TargetPlayer);
                    }

                    if (isVisible)
                    {
                        results.Add(action);
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning($"[WELLEBEXPlayerCardExtension] Error evaluating VisibilityPredicate for '{action.Id}': {ex.Message}");
                }
            }

            return results;
        }

        /// <summary>
        /// Toggles show/hide animation state on mouse hover.
        /// </summary>
        public void OnHoverChanged(bool isHovered)
        {
            _isHovered = isHovered;
            UpdateButtonsVisibility();
        }

        private void UpdateButtonsVisibility()
        {
            // Buttons are matched to actions by position: button i on the current page is
            // applicable index page × 3 + i, the same mapping RebuildButtons used.
            var applicable = GetApplicableActions();
            int startIndex = _currentPage * MAX_VISIBLE_SLOTS;

            for (int i = 0; i < _spawnedButtons.Count; i++)
            {
                var buttonObj = _spawnedButtons[i];
                if (buttonObj == null) continue;

                int actualActionIndex = startIndex + i;
                if (actualActionIndex >= applicable.Count)
                {
                    // A button whose index is now past the end of the filtered list is hidden
                    // rather than destroyed.
                    buttonObj.SetActive(false);
                    continue;
                }

                var action = applicable[actualActionIndex];
                // AlwaysVisible actions stay shown without hover. The rest appear only while the
                // card is hovered.
                buttonObj.SetActive(action.AlwaysVisible || _isHovered);
            }

            // Pagination arrows are only visible while hovered
            if (_prevArrowObj != null) _prevArrowObj.SetActive(_isHovered);
            if (_nextArrowObj != null) _nextArrowObj.SetActive(_isHovered);
        }

        private void ApplyPlayerIconOverride()
        {
            // The override needs a cached icon image, a player and a resolver. A resolver that
            // returns null leaves the current sprite as it is, and one that throws only logs a
            // warning.
            if (_playerIconImage != null && TargetPlayer != null && WELLEBEXPauseMenu.PlayerIconResolver != null)
            {
                try
                {
                    var sprite = WELLEBEXPauseMenu.PlayerIconResolver(TargetPlayer);
                    if (sprite != null)
                    {
                        _playerIconImage.sprite = sprite;
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning($"[WELLEBEXPlayerCardExtension] Error resolving custom player icon: {ex.Message}");
                }
            }
        }
    }
}
