/*
 * Builds a custom screen by cloning the game's pause panel, stripping its buttons and right-hand
 * content, and adding six reusable slot buttons, a back button, a pagination row and a breadcrumb
 * bar. A stack of drawers tracks where the user is. PushDrawer and PopDrawer change that stack and
 * call RefreshView, which redraws the header, slots, back label, page controls and breadcrumb,
 * then calls SyncRightPanel. SyncRightPanel repopulates the right container through
 * PauseMenuRightPanelController only when the target panel changes or is flagged for rebuild.
 * Create must succeed first, and Show must activate the root before RefreshView does any work.
 * Hide, CleanupBeforeSceneUnload and DestroyView each detach the spawned right-panel items before
 * letting go of the view.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.Core;
using WELLEBEX.PauseMenu;

namespace WELLEBEX.Screens
{
    /// <summary>
    /// Holds the cloned UI for one WELLEBEXScreen, plus its navigation state (drawer stack and page
    /// index). It is built only through Create.
    /// </summary>
    internal class WELLEBEXScreenView
    {
        public WELLEBEXScreen Screen { get; }
        public GameObject? RootObject { get; private set; }

        /// <summary>
        /// An empty stack means the screen's root drawer is the one shown. PopDrawer uses the same
        /// test to decide between going back a level and closing the screen.
        /// </summary>
        public bool HasNestedDrawers => _navigationStack.Count > 0;
        public PauseMenuDrawer CurrentDrawer => _navigationStack.Count > 0 ? _navigationStack.Peek() : Screen.RootDrawer;
        public PauseMenuRightPanel? CurrentRightPanel { get; private set; }

        /// <summary>
        /// Six slot objects are always built. Drawers without pagination show all six. Paginated
        /// drawers show five, and the back button and pagination row take the positions after them.
        /// </summary>
        public const int MaxSlots = 6;
        public const int PaginatedSlotsPerPage = 5;

        private GameObject? _leftHeaderObj;
        private TMP_Text? _leftHeaderText;
        private GameObject? _buttonTemplate;
        private GameObject? _backButtonObj;
        private TextMeshProUGUI? _backButtonText;

        /// <summary>
        /// Parallel arrays indexed by slot number. BuildHierarchy fills all four together for each
        /// slot, and RefreshView reads them with the same index.
        /// </summary>
        private GameObject?[] _modSlots = new GameObject?[MaxSlots];
        private TextMeshProUGUI?[] _modSlotTexts = new TextMeshProUGUI?[MaxSlots];
        private Button?[] _modSlotButtons = new Button?[MaxSlots];
        private CanvasGroup?[] _modSlotCanvasGroups = new CanvasGroup?[MaxSlots];

        private GameObject? _paginationRow;
        private Button? _prevButton, _nextButton;
        private TextMeshProUGUI? _prevButtonText, _nextButtonText, _pageIndicatorText;
        private ArrowButtonHoverEffect? _prevHoverEffect, _nextHoverEffect;

        /// <summary>
        /// Zero-based page index. Show, Hide, PushDrawer and PopDrawer reset it to 0, and
        /// RefreshView clamps it into the current page range.
        /// </summary>
        public int CurrentPage { get; private set; } = 0;

        private GameObject? _breadcrumbBar;
        private TextMeshProUGUI? _breadcrumbText;

        private GameObject? _rightContainerObj;
        private Transform? _rightTopTransform;
        /// <summary>
        /// Right-panel objects created by PopulateContainer for this view. The same list is handed
        /// back to DetachCustomContentFromList on hide, unload and destroy.
        /// </summary>
        private readonly List<GameObject> _spawnedRightItems = new List<GameObject>();

        private readonly Stack<PauseMenuDrawer> _navigationStack = new Stack<PauseMenuDrawer>();

        private WELLEBEXScreenView(WELLEBEXScreen screen)
        {
            Screen = screen;
        }

        /// <summary>
        /// Returns null when the cloned panel lacks a required child. In that case the clone has
        /// already been destroyed, so the caller has nothing to clean up.
        /// </summary>
        public static WELLEBEXScreenView? Create(WELLEBEXScreen screen, Transform canvasTransform, GameObject vanillaPausePanel)
        {
            var view = new WELLEBEXScreenView(screen);
            if (!view.BuildHierarchy(canvasTransform, vanillaPausePanel))
                return null;
            return view;
        }

        /// <summary>
        /// Clones the panel and reshapes it in place. It returns false, after destroying the clone,
        /// if Buttons/Buttons, Players/Players or QuitButton is missing. The clone is deactivated
        /// at once so it stays hidden until Show.
        /// </summary>
        private bool BuildHierarchy(Transform canvasTransform, GameObject vanillaPausePanel)
        {
            RootObject = UnityEngine.Object.Instantiate(vanillaPausePanel, canvasTransform);
            RootObject.name = "WELLEBEX_CustomScreen_" + Screen.Id;
            RootObject.SetActive(false);

            // Players is optional and only used to prune the siblings of Players/Players. The
            // other two paths are required.
            var buttonsContainer = RootObject.transform.Find("Buttons/Buttons");
            var playersContainer = RootObject.transform.Find("Players");
            var rightContainer = RootObject.transform.Find("Players/Players");

            if (buttonsContainer == null || rightContainer == null)
            {
                Plugin.Log.LogError($"[WELLEBEXScreen] Cloned pausePanel for '{Screen.Id}' is missing Buttons/Buttons or Players/Players.");
                UnityEngine.Object.Destroy(RootObject);
                RootObject = null;
                return false;
            }

            // DestroyImmediate removes the tab controller from the clone before the button
            // children it would manage are removed and replaced.
            var controller = buttonsContainer.GetComponent<PauseMenuTabController>();
            if (controller != null)
            {
                UnityEngine.Object.DestroyImmediate(controller);
            }

            Transform? leftHeaderTrans = buttonsContainer.Find("Header");
            if (leftHeaderTrans != null)
            {
                _leftHeaderObj = leftHeaderTrans.gameObject;
                // The localization component is removed before the TMP_Text is cached, so the
                // header text is set only by RefreshView from Screen.Title.
                var locTxt = _leftHeaderObj.GetComponentInChildren<LocalizedTextUI>(true);
                if (locTxt != null) UnityEngine.Object.DestroyImmediate(locTxt);
                _leftHeaderText = _leftHeaderObj.GetComponentInChildren<TMP_Text>(true);
            }

            var quitButtonTrans = buttonsContainer.Find("QuitButton");
            if (quitButtonTrans == null)
            {
                Plugin.Log.LogError($"[WELLEBEXScreen] Cloned pausePanel for '{Screen.Id}' is missing QuitButton template.");
                UnityEngine.Object.Destroy(RootObject);
                RootObject = null;
                return false;
            }

            // The template is parented to RootObject, not to buttonsContainer, so the purge below
            // does not destroy it. The original QuitButton is destroyed in that purge.
            _buttonTemplate = UnityEngine.Object.Instantiate(quitButtonTrans.gameObject, RootObject.transform);
            _buttonTemplate.name = "WELLEBEX_ScreenButtonTemplate";
            CleanupClonedButton(_buttonTemplate);
            _buttonTemplate.SetActive(false);

            // Children are collected first and destroyed afterwards, because DestroyImmediate
            // removes them from the transform at once and would shift the indices being looped
            // over.
            var toDestroy = new List<GameObject>();
            for (int i = 0; i < buttonsContainer.childCount; i++)
            {
                var child = buttonsContainer.GetChild(i);
                if (child != leftHeaderTrans)
                {
                    toDestroy.Add(child.gameObject);
                }
            }
            for (int i = 0; i < toDestroy.Count; i++) UnityEngine.Object.DestroyImmediate(toDestroy[i]);

            // Each slot is cloned from the cleaned template and disabled until RefreshView.
            // Keyboard and controller navigation is turned off. A CanvasGroup is ensured so that
            // RefreshView can make an empty slot invisible and unclickable while it stays active.
            for (int i = 0; i < MaxSlots; i++)
            {
                var slotObj = UnityEngine.Object.Instantiate(_buttonTemplate, buttonsContainer);
                slotObj.name = $"WELLEBEX_ScreenSlot_{i}";
                CleanupClonedButton(slotObj);
                _modSlots[i] = slotObj;
                _modSlotTexts[i] = slotObj.GetComponentInChildren<TextMeshProUGUI>(true);
                _modSlotButtons[i] = slotObj.GetComponent<Button>();
                if (_modSlotButtons[i] != null)
                {
                    _modSlotButtons[i]!.navigation = new Navigation { mode = Navigation.Mode.None };
                }
                var cg = slotObj.GetComponent<CanvasGroup>() ?? slotObj.AddComponent<CanvasGroup>();
                _modSlotCanvasGroups[i] = cg;
                slotObj.SetActive(false);
            }

            // The back button gets its listener only here. RefreshView changes its label and
            // position but never its click handler.
            _backButtonObj = UnityEngine.Object.Instantiate(_buttonTemplate, buttonsContainer);
            _backButtonObj.name = "WELLEBEX_ScreenBackButton";
            CleanupClonedButton(_backButtonObj);
            _backButtonText = _backButtonObj.GetComponentInChildren<TextMeshProUGUI>(true);
            var backBtn = _backButtonObj.GetComponent<Button>();
            if (backBtn != null)
            {
                backBtn.navigation = new Navigation { mode = Navigation.Mode.None };
                backBtn.onClick.AddListener(OnBackButtonClicked);
            }
            _backButtonObj.SetActive(true);

            // Both rows are parented to buttonsContainer and start inactive. RefreshView activates
            // them and sets their sibling order.
            CreatePaginationRow(_buttonTemplate, buttonsContainer);
            CreateBreadcrumbBar(_buttonTemplate, buttonsContainer);

            if (playersContainer != null)
            {
                // This loop runs backwards so that destroying a child does not shift the indices
                // still to be visited.
                for (int i = playersContainer.childCount - 1; i >= 0; i--)
                {
                    var child = playersContainer.GetChild(i);
                    if (child != rightContainer)
                    {
                        UnityEngine.Object.DestroyImmediate(child.gameObject);
                    }
                }
            }

            _rightContainerObj = rightContainer.gameObject;
            _rightContainerObj.SetActive(true);

            // Only the child named "Top" is kept. If none exists, _rightTopTransform stays null
            // and ApplyRightPanelHeader does nothing.
            var rightChildrenToDestroy = new List<GameObject>();
            for (int i = 0; i < rightContainer.childCount; i++)
            {
                var child = rightContainer.GetChild(i);
                if (child.name == "Top")
                {
                    _rightTopTransform = child;
                }
                else
                {
                    rightChildrenToDestroy.Add(child.gameObject);
                }
            }
            for (int i = 0; i < rightChildrenToDestroy.Count; i++) UnityEngine.Object.DestroyImmediate(rightChildrenToDestroy[i]);

            return true;
        }

        /// <summary>
        /// Removes the game's button behaviour and localization from a cloned button. Assigning a
        /// new ButtonClickedEvent also drops listeners serialized on the prefab, which
        /// RemoveAllListeners would leave in place.
        /// </summary>
        private static void CleanupClonedButton(GameObject btnObj)
        {
            var bf = btnObj.GetComponent<ButtonFunctions>();
            if (bf != null) UnityEngine.Object.DestroyImmediate(bf);

            var loc = btnObj.GetComponentInChildren<LocalizedTextUI>(true);
            if (loc != null) UnityEngine.Object.DestroyImmediate(loc);

            var btnComp = btnObj.GetComponent<Button>();
            if (btnComp != null)
            {
                btnComp.onClick = new Button.ButtonClickedEvent();
            }
        }

        /// <summary>
        /// Resets navigation to the root drawer and page 0 before activating. The root must be
        /// active before RefreshView, which returns early while it is inactive. siblingIndex places
        /// the screen among the canvas's children.
        /// </summary>
        public void Show(int siblingIndex)
        {
            if (RootObject == null) return;
            _navigationStack.Clear();
            CurrentPage = 0;
            CurrentRightPanel = null;
            RootObject.transform.SetSiblingIndex(siblingIndex);
            RootObject.SetActive(true);
            RefreshView();
        }

        /// <summary>
        /// Clearing CurrentRightPanel makes the next SyncRightPanel see a changed panel and
        /// repopulate fully, instead of only refreshing the header.
        /// </summary>
        public void Hide()
        {
            WELLEBEX.PauseMenu.PauseMenuRightPanelController.DetachCustomContentFromList(_spawnedRightItems);
            CurrentRightPanel = null;
            _navigationStack.Clear();
            CurrentPage = 0;
            if (RootObject != null)
            {
                RootObject.SetActive(false);
            }
        }

        /// <summary>
        /// Drops the root reference without destroying it. After this, Show, RefreshView and
        /// DestroyView find RootObject null and return early.
        /// </summary>
        public void CleanupBeforeSceneUnload()
        {
            WELLEBEX.PauseMenu.PauseMenuRightPanelController.DetachCustomContentFromList(_spawnedRightItems);
            _spawnedRightItems.Clear();
            CurrentRightPanel = null;
            RootObject = null;
        }

        /// <summary>
        /// Object.Destroy is deferred to the end of the frame. RootObject is nulled at once, so
        /// later calls on this view do nothing.
        /// </summary>
        public void DestroyView()
        {
            WELLEBEX.PauseMenu.PauseMenuRightPanelController.DetachCustomContentFromList(_spawnedRightItems);
            _spawnedRightItems.Clear();
            CurrentRightPanel = null;
            if (RootObject != null)
            {
                UnityEngine.Object.Destroy(RootObject);
                RootObject = null;
            }
        }

        /// <summary>
        /// A null drawer is ignored. A pushed drawer always starts on its first page.
        /// </summary>
        public void PushDrawer(PauseMenuDrawer drawer)
        {
            if (drawer == null) return;
            _navigationStack.Push(drawer);
            CurrentPage = 0;
            RefreshView();
        }

        /// <summary>
        /// With nothing pushed, the root drawer is showing, so going back closes the whole screen
        /// instead of popping.
        /// </summary>
        public void PopDrawer()
        {
            if (_navigationStack.Count > 0)
            {
                _navigationStack.Pop();
                CurrentPage = 0;
                RefreshView();
            }
            else
            {
                Screen.Close();
            }
        }

        private void OnBackButtonClicked()
        {
            PopDrawer();
        }

        /// <summary>
        /// Does nothing until Show has activated the root. It redraws in this order: header, slots,
        /// back button, pagination, breadcrumb, right panel. The sibling indices set along the way
        /// fix the vertical order inside the layout group.
        /// </summary>
        public void RefreshView()
        {
            if (RootObject == null || !RootObject.activeSelf) return;

            // When the header is visible it takes sibling index 0, and every other row is shifted
            // down by one.
            int headerOffset = 0;
            if (_leftHeaderObj != null)
            {
                bool showHeader = Screen.ShowLeftHeader && !string.IsNullOrEmpty(Screen.Title);
                _leftHeaderObj.SetActive(showHeader);
                if (showHeader)
                {
                    _leftHeaderObj.transform.SetSiblingIndex(0);
                    headerOffset = 1;
                    if (_leftHeaderText != null)
                    {
                        _leftHeaderText.richText = true;
                        var title = Screen.Title.ToUpperInvariant();
                        // For example, Title "Mods" with TitleHex "FF0" becomes
                        // "<color=#FF0>MODS</color>". With no TitleHex, only "MODS" is shown.
                        _leftHeaderText.text = !string.IsNullOrEmpty(Screen.TitleHex) ? $"<color=#{Screen.TitleHex.TrimStart('#')}>{title}</color>" : title;
                    }
                }
            }

            var active = CurrentDrawer;
            // A null drawer is treated as paginated with no buttons. The view then shows five
            // empty slots and "PAGE 1 / 1".
            bool isPaginated = active == null || active.Paginated;
            int visibleCapacity = isPaginated ? PaginatedSlotsPerPage : MaxSlots;

            var buttons = active != null ? active.GetSortedButtons() : new List<PauseMenuButtonRegistration>();
            int totalButtons = buttons.Count;
            // For example, 12 buttons give ceil(12 / 5) = 3 pages, and 0 buttons still give 1
            // page. A drawer without pagination always counts as one page.
            int totalPages = isPaginated ? Mathf.Max(1, Mathf.CeilToInt((float)totalButtons / PaginatedSlotsPerPage)) : 1;

            // Pulls the page back when buttons have been removed. Page index 2 with 7 buttons left
            // becomes index 1, the last of 2 pages.
            if (CurrentPage >= totalPages) CurrentPage = totalPages - 1;
            if (CurrentPage < 0) CurrentPage = 0;

            // On page index 1, slot i shows button 5 + i, so the slots show buttons 5 to 9.
            int startOffset = isPaginated ? (CurrentPage * PaginatedSlotsPerPage) : 0;

            for (int i = 0; i < MaxSlots; i++)
            {
                if (i < visibleCapacity)
                {
                    if (_modSlots[i] != null)
                    {
                        _modSlots[i]!.SetActive(true);
                        _modSlots[i]!.transform.SetSiblingIndex(i + headerOffset);

                        // Slots past the end of the list stay active but are hidden through their
                        // CanvasGroup. This keeps their layout space, so the back button does not
                        // move up on a short last page.
                        int dataIndex = startOffset + i;
                        if (dataIndex < totalButtons)
                        {
                            var item = buttons[dataIndex];
                            _modSlotTexts[i]!.text = item.Label.ToUpperInvariant();
                            _modSlotButtons[i]!.interactable = item.Interactable;
                            // Old listeners are cleared first, so repeated refreshes never stack
                            // callbacks. The lambda captures this iteration's own item variable.
                            _modSlotButtons[i]!.onClick.RemoveAllListeners();
                            _modSlotButtons[i]!.onClick.AddListener(() =>
                            {
                                // An exception from a button callback is handed to the crash
                                // handler, along with the assembly that declares the callback, and
                                // logged. It does not propagate out of the UI click.
                                try
                                {
                                    item.OnClick?.Invoke();
                                }
                                catch (Exception ex)
                                {
                                    WELLEBEX.Core.WELLEBEXCrashHandler.HandleException(ex, $"WELLEBEXScreen button '{item.Id}'", item.OnClick?.Method?.DeclaringType?.Assembly);
                                    Plugin.Log.LogError($"[WELLEBEXScreen] Error executing button '{item.Id}' callback: {ex}");
                                }
                            });
                            _modSlotCanvasGroups[i]!.alpha = 1f;
                            _modSlotCanvasGroups[i]!.interactable = item.Interactable;
                            _modSlotCanvasGroups[i]!.blocksRaycasts = true;
                        }
                        else
                        {
                            _modSlotTexts[i]!.text = string.Empty;
                            _modSlotButtons[i]!.onClick.RemoveAllListeners();
                            _modSlotCanvasGroups[i]!.alpha = 0f;
                            _modSlotCanvasGroups[i]!.interactable = false;
                            _modSlotCanvasGroups[i]!.blocksRaycasts = false;
                        }
                    }
                }
                else
                {
                    if (_modSlots[i] != null) _modSlots[i]!.SetActive(false);
                }
            }

            if (_backButtonObj != null)
            {
                _backButtonObj.SetActive(true);
                if (_backButtonText != null)
                {
                    _backButtonText.text = GetBackButtonLabel();
                }
            }

            if (isPaginated)
            {
                // With a header, paginated order is: header 0, slots 1 to 5, back 6, pagination 7,
                // breadcrumb 8. The sixth slot is inactive.
                if (_backButtonObj != null) _backButtonObj.transform.SetSiblingIndex(headerOffset + PaginatedSlotsPerPage);
                if (_paginationRow != null)
                {
                    _paginationRow.SetActive(true);
                    _paginationRow.transform.SetSiblingIndex(headerOffset + MaxSlots);
                }
                if (_pageIndicatorText != null)
                {
                    // For example, CurrentPage 1 of 3 pages reads "PAGE 2 / 3".
                    _pageIndicatorText.text = $"PAGE {CurrentPage + 1} / {totalPages}";
                }
                if (_prevButton != null)
                {
                    // The hover effect's visual state is switched together with interactable, so a
                    // disabled arrow also looks disabled.
                    bool canGoPrev = CurrentPage > 0;
                    _prevButton.interactable = canGoPrev;
                    if (canGoPrev) _prevHoverEffect?.SetEnabledState(); else _prevHoverEffect?.SetDisabledState();
                }
                if (_nextButton != null)
                {
                    bool canGoNext = CurrentPage < totalPages - 1;
                    _nextButton.interactable = canGoNext;
                    if (canGoNext) _nextHoverEffect?.SetEnabledState(); else _nextHoverEffect?.SetDisabledState();
                }
            }
            else
            {
                // Without pagination the back button follows all six slots at headerOffset + 6,
                // and the pagination row is hidden.
                if (_backButtonObj != null) _backButtonObj.transform.SetSiblingIndex(headerOffset + MaxSlots);
                if (_paginationRow != null) _paginationRow.SetActive(false);
            }

            if (_breadcrumbBar != null)
            {
                _breadcrumbBar.SetActive(true);
                // Index headerOffset + 7 puts the breadcrumb last in both layouts: after the
                // pagination row when paginated, after the back button otherwise.
                _breadcrumbBar.transform.SetSiblingIndex(headerOffset + 7);
                if (_breadcrumbText != null)
                {
                    _breadcrumbText.text = GetBreadcrumbText();
                }
            }

            SyncRightPanel();
        }

        /// <summary>
        /// A pushed drawer with its own right panel takes precedence. The root drawer and drawers
        /// without one fall back to the screen's panel. The NeedsFullRebuild flag is cleared before
        /// repopulating. When nothing has changed, only the header is reapplied.
        /// </summary>
        public void SyncRightPanel()
        {
            if (_rightContainerObj == null) return;

            var active = CurrentDrawer;
            var targetPanel = (active != null && active != Screen.RootDrawer && active.HasRightPanel)
                ? active.RightPanel!
                : Screen.RightPanel;

            if (CurrentRightPanel != targetPanel || targetPanel.NeedsFullRebuild)
            {
                CurrentRightPanel = targetPanel;
                targetPanel.NeedsFullRebuild = false;
                WELLEBEX.PauseMenu.PauseMenuRightPanelController.PopulateContainer(
                    targetPanel,
                    _rightContainerObj,
                    _rightTopTransform,
                    _spawnedRightItems,
                    _buttonTemplate);
            }
            else
            {
                ApplyRightPanelHeader();
            }
        }

        /// <summary>
        /// Does nothing until SyncRightPanel has chosen a panel, or when the clone had no "Top"
        /// child.
        /// </summary>
        public void ApplyRightPanelHeader()
        {
            if (CurrentRightPanel == null || _rightTopTransform == null) return;
            WELLEBEX.PauseMenu.PauseMenuRightPanelController.ApplyHeaderToTransform(CurrentRightPanel, _rightTopTransform);
        }

        /// <summary>
        /// Forces the right container's layout to be recalculated immediately rather than at the
        /// next layout pass. It is skipped while the container is inactive in the hierarchy.
        /// </summary>
        public void RebuildRightLayout()
        {
            if (_rightContainerObj != null && _rightContainerObj.activeInHierarchy)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rightContainerObj.transform as RectTransform);
            }
        }

        /// <summary>
        /// At the root the label is the screen's close label, or "CLOSE" when none is set. Deeper,
        /// it names the current drawer's Parent, for example "&lt; AUDIO". When that parent is the
        /// root drawer or has no title, it falls back to "&lt; " plus the screen title, or "&lt;
        /// BACK".
        /// </summary>
        private string GetBackButtonLabel()
        {
            if (_navigationStack.Count == 0)
            {
                return string.IsNullOrEmpty(Screen.CloseButtonLabel)
                    ? "CLOSE"
                    : Screen.CloseButtonLabel.ToUpperInvariant();
            }

            var current = _navigationStack.Peek();
            if (current.Parent != null && current.Parent != Screen.RootDrawer && !string.IsNullOrEmpty(current.Parent.Title))
            {
                return "< " + current.Parent.Title.ToUpperInvariant();
            }

            var screenTitle = !string.IsNullOrEmpty(Screen.Title) ? Screen.Title.ToUpperInvariant() : "BACK";
            return "< " + screenTitle;
        }

        /// <summary>
        /// Builds the rich-text path shown in the breadcrumb bar. At the root it is only the screen
        /// title in its own colour. Otherwise the screen title is grey and is followed by each
        /// pushed drawer from oldest to newest, with any root drawer entry skipped.
        /// </summary>
        private string GetBreadcrumbText()
        {
            var screenTitle = !string.IsNullOrEmpty(Screen.Title) ? Screen.Title.ToUpperInvariant() : "SCREEN";
            // As in the left header, TitleHex works with or without a leading '#'.
            var screenHex = !string.IsNullOrEmpty(Screen.TitleHex) ? "#" + Screen.TitleHex.TrimStart('#') : "#FFFFFF";

            if (_navigationStack.Count == 0)
            {
                return "<color=" + screenHex + ">" + screenTitle + "</color>";
            }

            var path = new List<string> { "<color=#888888>" + screenTitle + "</color>" };
            var stackArr = _navigationStack.ToArray();
            Array.Reverse(stackArr); // Reverse to get root-to-leaf order

            for (int i = 0; i < stackArr.Length; i++)
            {
                var d = stackArr[i];
                if (d == Screen.RootDrawer) continue;

                bool isCurrent = (i == stackArr.Length - 1);
                // The current drawer is white and ancestors are grey, unless a drawer sets
                // BreadcrumbHex. That value is inserted as-is, without the '#' handling applied to
                // TitleHex.
                string hex = !string.IsNullOrEmpty(d.BreadcrumbHex) ? d.BreadcrumbHex : (isCurrent ? "#FFFFFF" : "#888888");
                path.Add("<color=" + hex + ">" + d.Title.ToUpperInvariant() + "</color>");
            }

            // For example, pushing Settings and then Audio under a screen titled "Mods" gives MODS
            // / SETTINGS / AUDIO, with only AUDIO in white.
            return string.Join(" <color=#555555>/</color> ", path);
        }

        /// <summary>
        /// Recomputes the page count from the drawer's current buttons rather than from the last
        /// refresh, so it cannot step past the last page after buttons are removed.
        /// </summary>
        private void NextPage()
        {
            var active = CurrentDrawer;
            if (active != null && !active.Paginated) return;

            var buttons = active != null ? active.GetSortedButtons() : new List<PauseMenuButtonRegistration>();
            int totalPages = Mathf.Max(1, Mathf.CeilToInt((float)buttons.Count / PaginatedSlotsPerPage));

            if (CurrentPage < totalPages - 1)
            {
                CurrentPage++;
                RefreshView();
            }
        }

        /// <summary>
        /// Only the lower bound needs checking here. RefreshView clamps any page that is too high.
        /// </summary>
        private void PreviousPage()
        {
            var active = CurrentDrawer;
            if (active != null && !active.Paginated) return;

            if (CurrentPage > 0)
            {
                CurrentPage--;
                RefreshView();
            }
        }

        /// <summary>
        /// Builds a horizontal row: previous arrow, page indicator, next arrow. The widths add up
        /// to 110 + 349 + 110 + 2 × 10 spacing = 589, which matches the row width and the
        /// breadcrumb bar's width.
        /// </summary>
        private void CreatePaginationRow(GameObject buttonTemplate, Transform parent)
        {
            _paginationRow = new GameObject("WELLEBEX_ScreenPaginationRow", typeof(RectTransform));
            _paginationRow.transform.SetParent(parent, false);

            var rt = _paginationRow.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(589, 77f);

            var hlg = _paginationRow.AddComponent<HorizontalLayoutGroup>();
            hlg.spacing = 10f;
            hlg.padding = new RectOffset(0, 0, 0, 0);
            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = true;

            var templateText = buttonTemplate.GetComponentInChildren<TextMeshProUGUI>(true);
            var templateFont = templateText != null ? templateText.font : null;
            // This dark translucent colour is also used for the breadcrumb bar's background.
            var arrowBgColor = new Color(0.04f, 0.04f, 0.04f, 0.75f);

            var prevBtn = CreateArrowButton("PrevPageButton", "<", () => PreviousPage(), out _prevButtonText, out _prevHoverEffect, templateFont, arrowBgColor);
            _prevButton = prevBtn.GetComponent<Button>();

            var indicatorObj = new GameObject("PageIndicator", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            indicatorObj.transform.SetParent(_paginationRow.transform, false);
            var indicatorImg = indicatorObj.GetComponent<Image>();
            indicatorImg.color = arrowBgColor;
            // The indicator ignores raycasts, so clicks pass through it and only the arrows react.
            indicatorImg.raycastTarget = false;

            var indicatorLayoutEl = indicatorObj.AddComponent<LayoutElement>();
            indicatorLayoutEl.preferredWidth = 349f;
            indicatorLayoutEl.minWidth = 349f;
            indicatorLayoutEl.flexibleWidth = 1f;

            var textObj = new GameObject("IndicatorText", typeof(RectTransform));
            textObj.transform.SetParent(indicatorObj.transform, false);
            var textRt = textObj.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.sizeDelta = Vector2.zero;
            textRt.anchoredPosition = Vector2.zero;

            _pageIndicatorText = textObj.AddComponent<TextMeshProUGUI>();
            if (templateFont != null) _pageIndicatorText.font = templateFont;
            _pageIndicatorText.margin = Vector4.zero;
            _pageIndicatorText.alignment = TextAlignmentOptions.Center;
            _pageIndicatorText.fontSize = 20f;
            _pageIndicatorText.color = new Color(0.8f, 0.8f, 0.8f, 1f);
            _pageIndicatorText.text = "PAGE 1 / 1";

            var nextBtn = CreateArrowButton("NextPageButton", ">", () => NextPage(), out _nextButtonText, out _nextHoverEffect, templateFont, arrowBgColor);
            _nextButton = nextBtn.GetComponent<Button>();

            // The row starts hidden. RefreshView shows it only for paginated drawers.
            _paginationRow.SetActive(false);
        }

        /// <summary>
        /// Must run after _paginationRow exists, since the button is parented to it. The built-in
        /// colour transition is off because ArrowButtonHoverEffect drives the visuals through the
        /// flash overlay and the text colour.
        /// </summary>
        private GameObject CreateArrowButton(string name, string symbol, Action onClick, out TextMeshProUGUI textComp, out ArrowButtonHoverEffect hoverEffect, TMP_FontAsset font, Color bgColor)
        {
            var btnObj = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            btnObj.transform.SetParent(_paginationRow.transform, false);

            var btnLayoutEl = btnObj.AddComponent<LayoutElement>();
            btnLayoutEl.preferredWidth = 110f;
            btnLayoutEl.minWidth = 110f;
            btnLayoutEl.flexibleWidth = 0f;

            var bgImg = btnObj.GetComponent<Image>();
            bgImg.color = bgColor;
            bgImg.raycastTarget = true;

            var btn = btnObj.GetComponent<Button>();
            btn.navigation = new Navigation { mode = Navigation.Mode.None };
            btn.transition = Selectable.Transition.None;
            btn.targetGraphic = bgImg;
            btn.onClick.AddListener(() => onClick?.Invoke());

            var flashObj = new GameObject("HoverFlash", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            flashObj.transform.SetParent(btnObj.transform, false);
            var flashRt = flashObj.GetComponent<RectTransform>();
            flashRt.anchorMin = Vector2.zero;
            flashRt.anchorMax = Vector2.one;
            flashRt.sizeDelta = Vector2.zero;
            flashRt.anchoredPosition = Vector2.zero;
            var flashImg = flashObj.GetComponent<Image>();
            // The flash overlay starts fully transparent with the effect's flash colour, so only
            // its alpha needs animating. It is added before the text so the arrow is drawn on top
            // of it.
            flashImg.color = new Color(ArrowButtonHoverEffect.FlashColor.r, ArrowButtonHoverEffect.FlashColor.g, ArrowButtonHoverEffect.FlashColor.b, 0f);
            flashImg.raycastTarget = false;

            var textObj = new GameObject("ArrowText", typeof(RectTransform));
            textObj.transform.SetParent(btnObj.transform, false);
            var textRt = textObj.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.sizeDelta = Vector2.zero;
            textRt.anchoredPosition = Vector2.zero;

            textComp = textObj.AddComponent<TextMeshProUGUI>();
            if (font != null) textComp.font = font;
            textComp.text = symbol;
            textComp.margin = Vector4.zero;
            textComp.alignment = TextAlignmentOptions.Center;
            textComp.fontSize = 38f;
            textComp.color = ArrowButtonHoverEffect.TextActiveColor;
            textComp.raycastTarget = false;

            hoverEffect = btnObj.AddComponent<ArrowButtonHoverEffect>();
            hoverEffect.Initialize(flashImg, textComp);

            return btnObj;
        }

        /// <summary>
        /// Builds a fixed 589 × 34 bar whose text is inset 16 units on each side. Long paths stay
        /// on one line and end in an ellipsis. The bar stays hidden until RefreshView positions and
        /// shows it.
        /// </summary>
        private void CreateBreadcrumbBar(GameObject buttonTemplate, Transform parent)
        {
            _breadcrumbBar = new GameObject("WELLEBEX_ScreenBreadcrumbBar", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            _breadcrumbBar.transform.SetParent(parent, false);

            var rt = _breadcrumbBar.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(589, 34f);

            var layoutEl = _breadcrumbBar.AddComponent<LayoutElement>();
            layoutEl.preferredWidth = 589;
            layoutEl.minWidth = 589;
            layoutEl.preferredHeight = 34;
            layoutEl.minHeight = 34;
            layoutEl.flexibleWidth = 0;
            layoutEl.flexibleHeight = 0;

            var img = _breadcrumbBar.GetComponent<Image>();
            img.color = new Color(0.04f, 0.04f, 0.04f, 0.75f);
            img.raycastTarget = false;

            var templateText = buttonTemplate.GetComponentInChildren<TextMeshProUGUI>(true);
            var templateFont = templateText != null ? templateText.font : null;

            var textObj = new GameObject("BreadcrumbText", typeof(RectTransform));
            textObj.transform.SetParent(_breadcrumbBar.transform, false);
            var textRt = textObj.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = new Vector2(16, 0);
            textRt.offsetMax = new Vector2(-16, 0);

            _breadcrumbText = textObj.AddComponent<TextMeshProUGUI>();
            if (templateFont != null) _breadcrumbText.font = templateFont;
            _breadcrumbText.alignment = TextAlignmentOptions.Center;
            _breadcrumbText.fontSize = 15f;
            _breadcrumbText.textWrappingMode = TextWrappingModes.NoWrap;
            _breadcrumbText.overflowMode = TextOverflowModes.Ellipsis;
            _breadcrumbText.color = new Color(0.85f, 0.85f, 0.85f, 1f);
            _breadcrumbText.raycastTarget = false;

            _breadcrumbBar.SetActive(false);
        }
    }
}
