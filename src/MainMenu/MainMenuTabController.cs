/*
 * Builds a tabbed layout for the main menu out of the existing vanilla buttons and drives it.
 * Initialize must run first. It clones the quit button into four mod slots and a MORE/back button,
 * and builds a pagination row and a breadcrumb bar beside them. SetMode switches between the
 * vanilla row and the tabbed view. In tabbed mode, a stack of drawers decides which registrations
 * fill the slots: PushDrawer and PopDrawer move through the stack, and RefreshTabbedView redoes
 * slots, paging controls and breadcrumb after each change. Update routes the Escape key to popup
 * dismissal or to PopDrawer, and gives way to open panels and the settings screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using System.Collections.Generic;
using WELLEBEX.Core;
using WELLEBEX.Panels;

namespace WELLEBEX.MainMenu
{
    /// <summary>
    /// Central controller for the WELLEBEX Main Menu Tabbed Layout.
    /// Handles view switching, pagination, and drawer navigation stack.
    /// </summary>
    public class MainMenuTabController : MonoBehaviour
    {
        /// <summary>
        /// Gets or sets the current active presentation mode.
        /// </summary>
        public MainMenuMode CurrentMode { get; private set; } = MainMenuMode.Vanilla;

        /// <summary>
        /// Gets the currently active drawer from the navigation stack.
        /// </summary>
        public MainMenuDrawer CurrentDrawer => _navigationStack.Count > 0 ? _navigationStack.Peek() : WELLEBEXMainMenu.RootDrawer;

        /// <summary>
        /// Gets or sets the current zero-indexed page for Paginated drawers.
        /// </summary>
        public int CurrentPage { get; private set; } = 0;

        /// <summary>
        /// Global singleton instance reference.
        /// </summary>
        public static MainMenuTabController Instance { get; private set; }

        /// <summary>
        /// Number of cloned slot buttons; in the paginated layout only the first
        /// PaginatedSlotsPerPage of them are shown, and the freed row goes to the pagination
        /// controls.
        /// </summary>
        private const int MaxSlots = 4;
        /// <summary>
        /// Registrations per page in paginated drawers; with 7 registrations this gives ceil(7 / 3)
        /// = 3 pages.
        /// </summary>
        private const int PaginatedSlotsPerPage = 3;
        /// <summary>
        /// The four arrays below are parallel and indexed by slot number 0..MaxSlots-1; Initialize
        /// fills every entry, and RefreshTabbedView reads them together for a slot.
        /// </summary>
        private readonly GameObject[] _modSlots = new GameObject[MaxSlots];
        private readonly TextMeshProUGUI[] _modSlotTexts = new TextMeshProUGUI[MaxSlots];
        private readonly Button[] _modSlotButtons = new Button[MaxSlots];
        /// <summary>
        /// Lets a placeholder slot stay active, and so keep its sibling position, while it is fully
        /// transparent and ignores clicks.
        /// </summary>
        private readonly CanvasGroup[] _modSlotCanvasGroups = new CanvasGroup[MaxSlots];

        // First-class single button containers for vanilla buttons
        private GameObject _hostButton;
        private GameObject _joinButton;
        private GameObject _settingsButton;
        private GameObject _quitButton;
        private GameObject _moreButton;
        private TextMeshProUGUI _moreButtonText;

        // Pagination row container
        private GameObject _paginationRow;
        private Button _prevButton;
        private Button _nextButton;
        private TextMeshProUGUI _prevButtonText;
        private TextMeshProUGUI _nextButtonText;
        private TextMeshProUGUI _pageIndicatorText;
        private ArrowButtonHoverEffect _prevHoverEffect;
        private ArrowButtonHoverEffect _nextHoverEffect;

        // Breadcrumb navigation bar
        private GameObject _breadcrumbBar;
        private TextMeshProUGUI _breadcrumbText;
        private const string BreadcrumbSeparator = " <color=#555555>/</color> ";
        private const string BreadcrumbEllipsis = "<color=#555555>...</color>";

        /// <summary>
        /// Drawers the user has opened, with the current one on top; an empty stack means the root
        /// drawer, as CurrentDrawer shows. Switching to Vanilla mode clears it.
        /// </summary>
        private readonly Stack<MainMenuDrawer> _navigationStack = new Stack<MainMenuDrawer>();
        /// <summary>
        /// Makes Initialize run once; a second call would clone a second set of slots and rows.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Handles Escape once per frame, only while the tabbed view is showing.
        /// </summary>
        private void Update()
        {
            if (CurrentMode != MainMenuMode.Tabbed) return;

            // Sub-panel open escape guard, unless a popup sits over the panel: the panel leaves
            // Escape to the popup then.
            bool popupShown = InitUI.PopupManager != null && InitUI.PopupManager.GetPopupCount > 0;
            // Also returns when panel code has already handled Escape in this same frame, so one
            // key press does not both close a panel and pop a drawer.
            if ((WELLEBEXPanelController.CurrentOpenPanel != null && !popupShown) || WELLEBEXPanelController.LastEscConsumedFrame == Time.frameCount) return;

            // Popup escape guard and fallback
            if (InitUI.PopupManager != null && InitUI.PopupManager.GetPopupCount > 0)
            {
                // While a popup is shown, Escape acts on the popup and never reaches the drawer
                // stack.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // Only the popup at index 0 of the popup manager is examined.
                    Popup popup = InitUI.PopupManager.GetPopup(0);
                    if (popup != null)
                    {
                        WELLEBEX.Popups.WELLEBEXPopupBehavior behavior = popup.GetComponent<WELLEBEX.Popups.WELLEBEXPopupBehavior>();
                        // Popups without the behaviour component, or whose options do not allow
                        // Escape dismissal, fall to the else branch, which still marks the key as
                        // used.
                        if (behavior != null && behavior.Options.DismissOnEscape)
                        {
                            // Recording the frame before clicking lets other Escape handlers in
                            // this frame see the key as already used.
                            WELLEBEX.Popups.WELLEBEXPopup.LastEscConsumedFrame = Time.frameCount;
                            // A popup that sets no Escape choice is treated as if the secondary
                            // (No) button was pressed.
                            WELLEBEX.Popups.PopupChoice escapeChoice = behavior.Options.EscapeChoice ?? WELLEBEX.Popups.PopupChoice.Secondary;
                            if (escapeChoice == WELLEBEX.Popups.PopupChoice.Primary)
                            {
                                popup.ClickYes_Btn();
                            }
                            else
                            {
                                popup.ClickNo_Btn();
                            }
                        }
                        else
                        {
                            // Noncancelable or unlinked popup: consume ESC to prevent lower actions
                            WELLEBEX.Popups.WELLEBEXPopup.LastEscConsumedFrame = Time.frameCount;
                        }
                    }
                }
            }
            else
            {
                // Popup handling already took Escape this frame, for example a popup that closed
                // earlier in the frame, so the drawer stack must not also react.
                if (WELLEBEX.Popups.WELLEBEXPopup.LastEscConsumedFrame == Time.frameCount) return;
                // The settings screen has its own Escape handling, so drawers are left alone while
                // it is open.
                if (StaticInstance<InitUI>.Instance != null && StaticInstance<InitUI>.Instance.IsSettingsOpen) return;

                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // With an empty stack, PopDrawer switches back to Vanilla mode, so repeated
                    // Escape presses walk up the drawer stack and then leave the tabbed view.
                    PopDrawer();
                    StaticInstance<InitUI>.Instance?.PlayClickSFX();
                }
            }
        }

        /// <summary>
        /// Initializes the tab controller with cloned UI references.
        /// </summary>
        public void Initialize(GameObject hostBtn, GameObject joinBtn, GameObject settingsBtn, GameObject quitBtn)
        {
            // Second and later calls do nothing, so Instance and the cloned objects come from the
            // first call only.
            if (_isInitialized) return;

            // Instance is set before anything is built, so code reached from SetMode at the end
            // already sees this controller.
            Instance = this;
            // The four vanilla buttons are only referenced, not cloned; SetMode shows, hides and
            // reorders them directly.
            _hostButton = hostBtn;
            _joinButton = joinBtn;
            _settingsButton = settingsBtn;
            _quitButton = quitBtn;

            // All clones and new rows become siblings of the controller's own children, so their
            // order is set through sibling indices.
            Transform parent = transform;

            // 1. Clone quitButton 4 times for mod slots
            for (int i = 0; i < MaxSlots; i++)
            {
                // The quit button is the template for the slots so they share its look; the clone
                // is passed to CleanupClonedButton before any listener is added.
                GameObject slot = UnityEngine.Object.Instantiate(_quitButton, parent);
                slot.name = $"WELLEBEX_ModSlot_{i}";
                CleanupClonedButton(slot);
                _modSlots[i] = slot;
                // Text and Button are expected on every clone, while a CanvasGroup is added only
                // when the template lacks one.
                _modSlotTexts[i] = slot.GetComponentInChildren<TextMeshProUGUI>();
                _modSlotButtons[i] = slot.GetComponent<Button>();
                var cg = slot.GetComponent<CanvasGroup>();
                if (cg == null) cg = slot.AddComponent<CanvasGroup>();
                _modSlotCanvasGroups[i] = cg;
                // Slots start hidden; SetMode and RefreshTabbedView decide which ones appear.
                slot.SetActive(false);
            }

            // 2. Clone quitButton for more button
            _moreButton = UnityEngine.Object.Instantiate(_quitButton, parent);
            _moreButton.name = "WELLEBEX_MoreButton";
            CleanupClonedButton(_moreButton);
            _moreButtonText = _moreButton.GetComponentInChildren<TextMeshProUGUI>();
            var moreBtn = _moreButton.GetComponent<Button>();
            moreBtn.onClick.AddListener(OnMoreButtonClicked);
            _moreButton.SetActive(true);

            // 3. Create pagination row
            CreatePaginationRow(_quitButton, parent);

            // 4. Create breadcrumb bar
            CreateBreadcrumbBar(_quitButton, parent);

            // The flag is set before SetMode, so the first layout pass runs with every reference
            // in place.
            _isInitialized = true;

            // Start in Vanilla mode
            SetMode(MainMenuMode.Vanilla);
        }

        /// <summary>
        /// Builds a 589 by 77 row: a fixed-width back arrow, a stretchable page indicator, then a
        /// fixed-width forward arrow, laid out left to right by a HorizontalLayoutGroup in creation
        /// order.
        /// </summary>
        private void CreatePaginationRow(GameObject buttonTemplate, Transform parent)
        {
            _paginationRow = new GameObject("WELLEBEX_PaginationRow", typeof(RectTransform));
            _paginationRow.transform.SetParent(parent, false);
            
            var rowRT = _paginationRow.GetComponent<RectTransform>();
            rowRT.sizeDelta = new Vector2(589f, 77f);

            // The group controls child widths through their LayoutElements but does not
            // force-expand them, so the arrows stay at 110 and only the indicator, with flexible
            // width 1, takes any extra width. Heights are forced to fill the row.
            var hlg = _paginationRow.AddComponent<HorizontalLayoutGroup>();
            hlg.spacing = 10f;
            hlg.padding = new RectOffset(0, 0, 0, 0);
            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = true;

            // TMP font asset
            var tmpText = buttonTemplate.GetComponentInChildren<TextMeshProUGUI>();
            // With no text in the template, fontAsset stays null and the new texts keep
            // TextMeshPro's default font.
            TMP_FontAsset fontAsset = tmpText?.font;

            // The same translucent dark colour is used for the arrow backgrounds, the indicator
            // box and the breadcrumb bar.
            Color barColor = new Color(0.04f, 0.04f, 0.04f, 0.75f);

            // Prev Button
            var prevGo = CreateArrowButton("PrevPageButton", "<", PreviousPage, out _prevButtonText, out _prevHoverEffect, fontAsset, barColor);
            _prevButton = prevGo.GetComponent<Button>();

            // Page Indicator Box
            var indicatorGo = new GameObject("PageIndicator", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            indicatorGo.transform.SetParent(_paginationRow.transform, false);
            var indicatorBg = indicatorGo.GetComponent<Image>();
            indicatorBg.color = barColor;
            // The indicator is not a raycast target, so clicks on it do not reach any control.
            indicatorBg.raycastTarget = false;

            var indicatorLE = indicatorGo.AddComponent<LayoutElement>();
            indicatorLE.preferredWidth = 349f; // 589 - 110*2 - 10*2
            indicatorLE.minWidth = 349f;
            indicatorLE.flexibleWidth = 1f;

            // Indicator Text Child
            var textGo = new GameObject("IndicatorText", typeof(RectTransform));
            textGo.transform.SetParent(indicatorGo.transform, false);
            var textRT = textGo.GetComponent<RectTransform>();
            textRT.anchorMin = Vector2.zero;
            textRT.anchorMax = Vector2.one;
            textRT.sizeDelta = Vector2.zero;
            textRT.anchoredPosition = Vector2.zero;

            _pageIndicatorText = textGo.AddComponent<TextMeshProUGUI>();
            if (fontAsset != null)
            {
                _pageIndicatorText.font = fontAsset;
            }
            _pageIndicatorText.margin = Vector4.zero;
            _pageIndicatorText.alignment = TextAlignmentOptions.Center;
            _pageIndicatorText.fontSize = 20f;
            _pageIndicatorText.color = new Color(0.8f, 0.8f, 0.8f, 1f);
            // Placeholder text; RefreshTabbedView writes the real page count whenever the row is
            // shown.
            _pageIndicatorText.text = "PAGE 1 / 1";

            // Next Button
            var nextGo = CreateArrowButton("NextPageButton", ">", NextPage, out _nextButtonText, out _nextHoverEffect, fontAsset, barColor);
            _nextButton = nextGo.GetComponent<Button>();

            // The row stays hidden until a paginated drawer is shown.
            _paginationRow.SetActive(false);
        }

        /// <summary>
        /// Builds one arrow button in the pagination row: a dark background Image that is the click
        /// target, a full-size flash Image under the arrow text, and an ArrowButtonHoverEffect that
        /// is given the flash image and the text.
        /// </summary>
        private GameObject CreateArrowButton(string name, string symbol, Action onClick, out TextMeshProUGUI textComp, out ArrowButtonHoverEffect hoverEffect, TMP_FontAsset font, Color bgColor)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            go.transform.SetParent(_paginationRow.transform, false);

            var le = go.AddComponent<LayoutElement>();
            le.preferredWidth = 110f;
            le.minWidth = 110f;
            // A fixed width of 110 with no flex; two arrows plus two gaps of 10 leave exactly the
            // indicator's 349 of the 589-wide row.
            le.flexibleWidth = 0f;

            var img = go.GetComponent<Image>();
            img.color = bgColor;
            img.raycastTarget = true;

            var btn = go.GetComponent<Button>();
            // With no transition, the Button itself never tints the background, and the visual
            // state is left to the hover effect and to the enabled/disabled calls in
            // RefreshTabbedView.
            btn.transition = Selectable.Transition.None;
            btn.targetGraphic = img;
            // The Action is wrapped in a lambda so a null delegate is skipped instead of being
            // added to the event.
            btn.onClick.AddListener(() => { onClick?.Invoke(); });

            // Flash Backdrop
            var flashGo = new GameObject("HoverFlash", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            flashGo.transform.SetParent(go.transform, false);
            var flashRT = flashGo.GetComponent<RectTransform>();
            flashRT.anchorMin = Vector2.zero;
            flashRT.anchorMax = Vector2.one;
            flashRT.sizeDelta = Vector2.zero;
            flashRT.anchoredPosition = Vector2.zero;

            var flashImg = flashGo.GetComponent<Image>();
            // The flash starts with the hover effect's flash colour at zero alpha, so it is
            // invisible until the effect changes its alpha.
            flashImg.color = new Color(
                ArrowButtonHoverEffect.FlashColor.r,
                ArrowButtonHoverEffect.FlashColor.g,
                ArrowButtonHoverEffect.FlashColor.b,
                0f
            );
            // Flash and text do not take raycasts, so every click lands on the background Image
            // that is the Button's target graphic.
            flashImg.raycastTarget = false;

            // Arrow text
            var textGo = new GameObject("ArrowText", typeof(RectTransform));
            textGo.transform.SetParent(go.transform, false);
            var textRT = textGo.GetComponent<RectTransform>();
            textRT.anchorMin = Vector2.zero;
            textRT.anchorMax = Vector2.one;
            textRT.sizeDelta = Vector2.zero;
            textRT.anchoredPosition = Vector2.zero;

            textComp = textGo.AddComponent<TextMeshProUGUI>();
            if (font != null) textComp.font = font;
            textComp.text = symbol;
            textComp.margin = Vector4.zero;
            textComp.alignment = TextAlignmentOptions.Center;
            textComp.fontSize = 38f;
            // The arrow starts in the active colour; RefreshTabbedView switches it to the enabled
            // or disabled state after each refresh.
            textComp.color = ArrowButtonHoverEffect.TextActiveColor;
            textComp.raycastTarget = false;

            hoverEffect = go.AddComponent<ArrowButtonHoverEffect>();
            // The hover effect is added last, after both graphics it needs exist.
            hoverEffect.Initialize(flashImg, textComp);

            return go;
        }

        /// <summary>
        /// Builds a 589 by 34 bar with a single-line label; RefreshTabbedView shows it as the last
        /// row of the tabbed view and fills it from GetBreadcrumbText.
        /// </summary>
        private void CreateBreadcrumbBar(GameObject buttonTemplate, Transform parent)
        {
            _breadcrumbBar = new GameObject("WELLEBEX_BreadcrumbBar", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            _breadcrumbBar.transform.SetParent(parent, false);

            var barRT = _breadcrumbBar.GetComponent<RectTransform>();
            barRT.sizeDelta = new Vector2(589f, 34f);

            // The LayoutElement fixes the bar at 589 by 34 with no flexible size, so a parent
            // layout can neither stretch nor shrink it.
            var barLE = _breadcrumbBar.AddComponent<LayoutElement>();
            barLE.preferredWidth = 589f;
            barLE.minWidth = 589f;
            barLE.preferredHeight = 34f;
            barLE.minHeight = 34f;
            barLE.flexibleWidth = 0f;
            barLE.flexibleHeight = 0f;

            var barImg = _breadcrumbBar.GetComponent<Image>();
            barImg.color = new Color(0.04f, 0.04f, 0.04f, 0.75f);
            barImg.raycastTarget = false;

            var tmpText = buttonTemplate.GetComponentInChildren<TextMeshProUGUI>();
            TMP_FontAsset fontAsset = tmpText?.font;

            // Text Container
            var textGo = new GameObject("BreadcrumbText", typeof(RectTransform));
            textGo.transform.SetParent(_breadcrumbBar.transform, false);
            var textRT = textGo.GetComponent<RectTransform>();
            textRT.anchorMin = Vector2.zero;
            textRT.anchorMax = Vector2.one;
            // 16 units of padding on each side; GetAvailableBreadcrumbWidth subtracts the same
            // total of 32 when it has to estimate the text width from the bar.
            textRT.offsetMin = new Vector2(16f, 0f);
            textRT.offsetMax = new Vector2(-16f, 0f);

            _breadcrumbText = textGo.AddComponent<TextMeshProUGUI>();
            if (fontAsset != null)
            {
                _breadcrumbText.font = fontAsset;
            }
            _breadcrumbText.alignment = TextAlignmentOptions.Center;
            _breadcrumbText.fontSize = 15f;
            // No wrapping plus truncation keeps the path on one line; a trail still too wide after
            // GetBreadcrumbText shortens it is cut off here.
            _breadcrumbText.textWrappingMode = TextWrappingModes.NoWrap;
            _breadcrumbText.overflowMode = TextOverflowModes.Truncate;
            _breadcrumbText.color = new Color(0.85f, 0.85f, 0.85f, 1f);
            _breadcrumbText.raycastTarget = false;

            _breadcrumbBar.SetActive(false);
        }

        /// <summary>
        /// Returns the width the breadcrumb label may fill. It prefers the label's own rect, then
        /// the bar's width minus the 32 units of padding, then the design width 589 - 32 = 557. The
        /// 50-unit check skips rects that are still zero or near zero, such as before they have
        /// been sized.
        /// </summary>
        private float GetAvailableBreadcrumbWidth()
        {
            if (_breadcrumbText != null)
            {
                float w = _breadcrumbText.rectTransform.rect.width;
                if (w > 50f) return w;
            }
            if (_breadcrumbBar != null)
            {
                RectTransform barRT = _breadcrumbBar.GetComponent<RectTransform>();
                if (barRT != null && barRT.rect.width > 50f)
                {
                    return barRT.rect.width - 32f;
                }
            }
            return 589f - 32f;
        }

        /// <summary>
        /// Measures a rich-text string with the breadcrumb label's font settings; GetBreadcrumbText
        /// compares the result with GetAvailableBreadcrumbWidth.
        /// </summary>
        private float GetTextWidth(string formattedText)
        {
            if (_breadcrumbText == null || string.IsNullOrEmpty(formattedText)) return 0f;
            return _breadcrumbText.GetPreferredValues(formattedText).x;
        }

        /// <summary>
        /// Builds the coloured path MORE / A / B / ... for the bar. If the full path is too wide,
        /// it keeps MORE, maybe the first category, and as many trailing levels as fit, with an
        /// ellipsis marking the dropped middle.
        /// </summary>
        private string GetBreadcrumbText()
        {
            // An empty stack means the root view, where the path is just MORE in white as the
            // current location.
            if (_navigationStack.Count == 0)
            {
                return "<color=#FFFFFF>MORE</color>";
            }

            var stackArray = _navigationStack.ToArray(); // [Current, Parent, Root]
            Array.Reverse(stackArray); // Now [Root, Parent, Current]
            
            // Build history segments list
            var segments = new List<string>();
            // Root drawers are skipped in the loop, so this leading MORE stands for the root
            // level.
            segments.Add("<color=#888888>MORE</color>"); // Root Always starts with MORE

            for (int i = 0; i < stackArray.Length; i++)
            {
                var d = stackArray[i];
                if (d == WELLEBEXMainMenu.RootDrawer) continue; // skip root tier, we prepend MORE

                bool isLast = (i == stackArray.Length - 1);
                // A drawer's own BreadcrumbHex wins; otherwise the current (last) level is white
                // and earlier levels are grey.
                string colorHex = !string.IsNullOrEmpty(d.BreadcrumbHex) ? d.BreadcrumbHex : (isLast ? "#FFFFFF" : "#888888");
                string titleUpper = d.Title.ToUpperInvariant();
                
                segments.Add($"<color={colorHex}>{titleUpper}</color>");
            }
            
            // Only MORE remains when the stack holds nothing but root drawers; it is shown white
            // like the empty-stack case.
            if (segments.Count == 1)
            {
                return "<color=#FFFFFF>MORE</color>";
            }

            float maxWidth = GetAvailableBreadcrumbWidth();

            // Check if full breadcrumb fits
            string fullStr = string.Join(BreadcrumbSeparator, segments);
            // Common case: the whole path fits and is returned unchanged.
            if (GetTextWidth(fullStr) <= maxWidth)
            {
                return fullStr;
            }

            // prefixCount is how many leading segments are kept before the ellipsis.
            int prefixCount = 1; // just [MORE]
            if (segments.Count > 2)
            {
                // The first category is kept only if MORE / category / ... / last level still
                // fits. For segments MORE, A, B, C, D this tests "MORE / A / ... / D".
                string prefixStr = segments[0] + BreadcrumbSeparator + segments[1] + BreadcrumbSeparator + BreadcrumbEllipsis + BreadcrumbSeparator + segments[segments.Count - 1];
                if (GetTextWidth(prefixStr) <= maxWidth)
                {
                    prefixCount = 2; // [MORE / Category]
                }
            }

            List<int> tailIndices = new List<int>();
            // Walks backwards from the last segment and adds earlier segments while the shortened
            // string still fits. tailIndices stays in descending order here and is reversed below.
            for (int start = segments.Count - 1; start >= prefixCount; start--)
            {
                List<int> testIndices = new List<int>(tailIndices);
                testIndices.Add(start);
                // The copy is reversed so the test string lists segments left to right. With
                // tailIndices [4] and start 3 this gives [3, 4].
                testIndices.Reverse();

                List<string> testSegments = new List<string>();
                for (int p = 0; p < prefixCount; p++)
                    testSegments.Add(segments[p]);

                int firstTestIdx = testIndices[0];
                // The ellipsis is needed only when a gap is left between the prefix and the first
                // tail segment. With prefixCount 2 and first tail index 2 they are adjacent, so no
                // ellipsis is added.
                if (firstTestIdx > prefixCount)
                {
                    testSegments.Add(BreadcrumbEllipsis);
                }

                for (int t = 0; t < testIndices.Count; t++)
                {
                    testSegments.Add(segments[testIndices[t]]);
                }

                string testStr = string.Join(BreadcrumbSeparator, testSegments);
                // The last segment is always kept, even if it alone overflows; truncation on the
                // label then clips it. The walk stops at the first segment that does not fit, so
                // the shown tail is always contiguous.
                if (tailIndices.Count == 0 || GetTextWidth(testStr) <= maxWidth)
                {
                    tailIndices.Add(start);
                }
                else
                {
                    // Trying earlier segments is pointless once one fails, because each further
                    // attempt only makes the string longer.
                    break;
                }
            }

            // Tail indices are turned into ascending order for the final left-to-right assembly.
            tailIndices.Reverse();

            List<string> finalSegments = new List<string>();
            for (int p = 0; p < prefixCount; p++)
            {
                finalSegments.Add(segments[p]);
            }

            // With no tail entries, the index past the last segment makes the check below add an
            // ellipsis after the prefix.
            int firstTailIdx = tailIndices.Count > 0 ? tailIndices[0] : segments.Count;
            if (firstTailIdx > prefixCount)
            {
                finalSegments.Add(BreadcrumbEllipsis);
            }

            for (int t = 0; t < tailIndices.Count; t++)
            {
                finalSegments.Add(segments[tailIndices[t]]);
            }

            // Example: for MORE, A, B, C, D where the full path is too wide, A is kept and C fits
            // but B does not, the result is "MORE / A / ... / C / D".
            return string.Join(BreadcrumbSeparator, finalSegments);
        }

        /// <summary>
        /// Strips a clone of the template's behaviour: the ButtonFunctions and LocalizedTextUI
        /// components are destroyed and onClick is replaced with a fresh event. Afterwards only
        /// listeners added by this controller run on click.
        /// </summary>
        private void CleanupClonedButton(GameObject btnObj)
        {
            var buttonFuncs = btnObj.GetComponent<ButtonFunctions>();
            // Object.Destroy takes effect at the end of the frame, so the components still exist
            // during the rest of Initialize.
            if (buttonFuncs != null) UnityEngine.Object.Destroy(buttonFuncs);

            var localizedText = btnObj.GetComponentInChildren<LocalizedTextUI>();
            if (localizedText != null) UnityEngine.Object.Destroy(localizedText);

            var btn = btnObj.GetComponent<Button>();
            if (btn != null)
            {
                // A new event object drops every listener copied from the template, including
                // persistent ones that RemoveAllListeners would leave in place.
                btn.onClick = new Button.ButtonClickedEvent();
            }
        }

        /// <summary>
        /// Pushes a child drawer onto the active stack and navigates to it.
        /// </summary>
        public void PushDrawer(MainMenuDrawer drawer)
        {
            // A null drawer is ignored, leaving the stack and page unchanged.
            if (drawer == null) return;
            _navigationStack.Push(drawer);
            // Each newly opened drawer starts on its first page.
            CurrentPage = 0;
            
            if (CurrentMode != MainMenuMode.Tabbed)
            {
                // Pushing while in Vanilla mode opens the tabbed view right at this drawer.
                // SetMode(Tabbed) does not clear the stack and performs the refresh itself.
                SetMode(MainMenuMode.Tabbed);
            }
            else
            {
                RefreshTabbedView();
            }
        }

        /// <summary>
        /// Pops the current drawer stack, returning to the parent drawer or the base Vanilla view.
        /// </summary>
        public void PopDrawer()
        {
            // A non-empty stack goes back one level and shows the parent's first page. In Vanilla
            // mode, RefreshTabbedView returns without redrawing.
            if (_navigationStack.Count > 0)
            {
                _navigationStack.Pop();
                CurrentPage = 0;
                RefreshTabbedView();
            }
            else
            {
                // Pop from Root drawer -> exit tabbed layout
                SetMode(MainMenuMode.Vanilla);
            }
        }

        /// <summary>
        /// Gets the formatted, upper-case string for the MORE tile label in TABBED mode (going Back).
        /// </summary>
        private string GetReturnLabel()
        {
            // Used as the MORE button's label while in tabbed mode. At the root, the button
            // returns to the main menu.
            if (_navigationStack.Count == 0)
            {
                return "< MAIN MENU";
            }

            var current = _navigationStack.Peek();
            // Drawer Parent and Title drive the label. A drawer whose parent is titled "Tools"
            // gives "< TOOLS"; a drawer with no parent, or one with an empty title, gives "<
            // MORE".
            if (current.Parent != null && !string.IsNullOrEmpty(current.Parent.Title))
            {
                return $"< {current.Parent.Title.ToUpperInvariant()}";
            }
            
            return "< MORE";
        }

        /// <summary>
        /// Changes the primary view mode and swaps element states accordingly.
        /// </summary>
        public void SetMode(MainMenuMode mode)
        {
            // The mode is recorded before the layout changes, so RefreshTabbedView, called below,
            // sees Tabbed and does not return early.
            CurrentMode = mode;

            if (mode == MainMenuMode.Vanilla)
            {
                // Clear navigation stack on exit
                _navigationStack.Clear();

                // Restore vanilla top-row layout
                if (_hostButton != null)
                {
                    _hostButton.SetActive(true);
                    // The sibling indices rebuild the vanilla order: host 0, join 1, settings 2,
                    // MORE 3, quit 4.
                    _hostButton.transform.SetSiblingIndex(0);
                }
                if (_joinButton != null)
                {
                    _joinButton.SetActive(true);
                    _joinButton.transform.SetSiblingIndex(1);
                }
                if (_settingsButton != null)
                {
                    _settingsButton.SetActive(true);
                    _settingsButton.transform.SetSiblingIndex(2);
                }

                // Hide mod slots and pagination
                for (int i = 0; i < MaxSlots; i++)
                {
                    if (_modSlots[i] != null) _modSlots[i].SetActive(false);
                }

                if (_moreButton != null)
                {
                    _moreButton.SetActive(true);
                    _moreButton.transform.SetSiblingIndex(3);
                    // In Vanilla mode the MORE button is the way into the tabbed view; in tabbed
                    // mode GetReturnLabel replaces this text.
                    if (_moreButtonText != null) _moreButtonText.text = "MORE";
                }
                if (_quitButton != null)
                {
                    _quitButton.SetActive(true);
                    _quitButton.transform.SetSiblingIndex(4);
                }
                if (_paginationRow != null) _paginationRow.SetActive(false);
                if (_breadcrumbBar != null) _breadcrumbBar.SetActive(false);
            }
            else
            {
                // Hide all vanilla top-row buttons
                if (_hostButton != null) _hostButton.SetActive(false);
                if (_joinButton != null) _joinButton.SetActive(false);
                if (_settingsButton != null) _settingsButton.SetActive(false);
                if (_quitButton != null) _quitButton.SetActive(false);

                // Refresh the view content for the current stack
                RefreshTabbedView();
            }
        }

        /// <summary>
        /// Toggles between Vanilla and Tabbed modes.
        /// </summary>
        public void ToggleMode()
        {
            // A toggle into Tabbed keeps whatever stack is present; a toggle into Vanilla clears
            // it.
            SetMode(CurrentMode == MainMenuMode.Vanilla ? MainMenuMode.Tabbed : MainMenuMode.Vanilla);
        }

        /// <summary>
        /// The only listener on the MORE button. It enters the tabbed view from Vanilla mode;
        /// inside the tabbed view it goes back one level, and from the root back to Vanilla.
        /// </summary>
        private void OnMoreButtonClicked()
        {
            if (CurrentMode == MainMenuMode.Vanilla)
            {
                SetMode(MainMenuMode.Tabbed);
            }
            else
            {
                PopDrawer();
            }
        }

        /// <summary>
        /// Re-computes and updates the layout slots, page subtitles, and button states.
        /// </summary>
        public void RefreshTabbedView()
        {
            // Nothing is laid out in Vanilla mode, so callers may call this at any time.
            if (CurrentMode != MainMenuMode.Tabbed) return;

            var drawer = CurrentDrawer;
            // A null drawer is handled like a paginated root, so the layout still has pages.
            bool isPaginated = (drawer == null || drawer.Paginated);
            // A paginated drawer shows 3 slots plus the pagination row; a non-paginated drawer
            // shows all 4 slots and never more than its first 4 registrations.
            int visibleCapacity = isPaginated ? PaginatedSlotsPerPage : MaxSlots;

            List<MainMenuButtonRegistration> regs;
            if (drawer == null || drawer == WELLEBEXMainMenu.RootDrawer)
            {
                // Root drawer shows the top-level registrations
                regs = WELLEBEXMainMenu.GetSortedRegistrations();
            }
            else
            {
                regs = drawer.GetSortedButtons();
            }

            int totalCount = regs.Count;
            // At least one page exists even with no registrations: 0 registrations give 1 page of
            // empty placeholders, and 7 registrations give 3 pages.
            int totalPages = isPaginated ? Mathf.Max(1, Mathf.CeilToInt(totalCount / (float)PaginatedSlotsPerPage)) : 1;

            // Clamps a page kept from an earlier refresh after the registration count shrinks.
            // With 4 registrations, page index 3 drops to index 1.
            if (CurrentPage >= totalPages) CurrentPage = totalPages - 1;
            if (CurrentPage < 0) CurrentPage = 0;

            // On zero-based page 2 of 7 registrations, startIndex is 6, so slot 0 shows
            // registration 6 and slots 1 and 2 become placeholders.
            int startIndex = isPaginated ? CurrentPage * PaginatedSlotsPerPage : 0;

            // Map registrations to slots 1..4 (slot indices 0..3 in _modSlots)
            for (int i = 0; i < MaxSlots; i++)
            {
                if (i < visibleCapacity)
                {
                    if (_modSlots[i] != null)
                    {
                        _modSlots[i].SetActive(true);
                        // Setting indices 0, 1, 2, ... in ascending order leaves the visible slots
                        // as the first rows, whatever was at those positions before.
                        _modSlots[i].transform.SetSiblingIndex(i); // position rows 1..4 sequentially
                        int regIndex = startIndex + i;
                        if (regIndex < totalCount)
                        {
                            // item is declared inside the loop, so each slot's click handler
                            // captures its own registration and not the last one in the loop.
                            var item = regs[regIndex];
                            _modSlotTexts[i].text = item.Label.ToUpperInvariant();
                            _modSlotButtons[i].interactable = item.Interactable;
                            // Old listeners are removed before the new one is added; otherwise
                            // every refresh would stack one more callback on the slot.
                            _modSlotButtons[i].onClick.RemoveAllListeners();
                            _modSlotButtons[i].onClick.AddListener(() => 
                            {
                                // A throwing callback is caught here, so the failure does not
                                // propagate out of the button's click event.
                                try
                                {
                                    item.OnClick?.Invoke();
                                }
                                catch (Exception ex)
                                {
                                    // The crash handler receives the assembly that declares the
                                    // callback method, if there is one, together with the button
                                    // Id.
                                    WELLEBEX.Core.WELLEBEXCrashHandler.HandleException(ex, $"MainMenu button '{item.Id}'", item.OnClick?.Method?.DeclaringType?.Assembly);
                                    Plugin.Log.LogError($"[WELLEBEXMainMenu] Error executing button '{item.Id}' callback: {ex}");
                                }
                            });

                            // The CanvasGroup settings are also set here, because a slot used as a
                            // placeholder in an earlier refresh has alpha 0 and blocks no
                            // raycasts.
                            _modSlotCanvasGroups[i].alpha = 1f;
                            _modSlotCanvasGroups[i].interactable = item.Interactable;
                            _modSlotCanvasGroups[i].blocksRaycasts = true;
                        }
                        else
                        {
                            // Placeholder slot
                            _modSlotTexts[i].text = string.Empty;
                            _modSlotButtons[i].onClick.RemoveAllListeners();
                            _modSlotCanvasGroups[i].alpha = 0f;
                            _modSlotCanvasGroups[i].interactable = false;
                            _modSlotCanvasGroups[i].blocksRaycasts = false;
                        }
                    }
                }
                else
                {
                    if (_modSlots[i] != null)
                    {
                        // Only the fourth slot (index 3) is hidden this way, when a paginated
                        // drawer reserves its row for the pagination controls.
                        _modSlots[i].SetActive(false);
                    }
                }
            }

            // Update More / Back button
            if (_moreButton != null)
            {
                _moreButton.SetActive(true);
                if (_moreButtonText != null)
                {
                    // In tabbed mode the MORE button acts as a back button labelled with the level
                    // it returns to.
                    _moreButtonText.text = GetReturnLabel();
                }
            }

            if (isPaginated)
            {
                // Paginated layout: Slots 1-3 have IDs 0-2, MORE button is slot 4 (row 4), Pagination is slot 5 (row 5)
                if (_moreButton != null) _moreButton.transform.SetSiblingIndex(MaxSlots - 1);

                if (_paginationRow != null)
                {
                    _paginationRow.SetActive(true);
                    _paginationRow.transform.SetSiblingIndex(MaxSlots); // bottom-most row 5
                }

                if (_pageIndicatorText != null)
                {
                    _pageIndicatorText.text = $"PAGE {CurrentPage + 1} / {totalPages}";
                }

                if (_prevButton != null)
                {
                    // Both arrows are enabled or disabled from the clamped page. On page 1 of 3
                    // only the forward arrow works; on page 3 of 3 only the back arrow.
                    bool canGoPrev = CurrentPage > 0;
                    _prevButton.interactable = canGoPrev;
                    // The hover effect is switched along with interactable, because the Button's
                    // own transition is turned off.
                    if (canGoPrev) _prevHoverEffect?.SetEnabledState();
                    else _prevHoverEffect?.SetDisabledState();
                }

                if (_nextButton != null)
                {
                    bool canGoNext = CurrentPage < totalPages - 1;
                    _nextButton.interactable = canGoNext;
                    if (canGoNext) _nextHoverEffect?.SetEnabledState();
                    else _nextHoverEffect?.SetDisabledState();
                }
            }
            else
            {
                // Full grid layout: Slots 1-4 have IDs 0-3. MORE button occupies row 5.
                if (_moreButton != null) _moreButton.transform.SetSiblingIndex(MaxSlots);

                // Hide pagination row
                if (_paginationRow != null) _paginationRow.SetActive(false);
            }

            // Update and show breadcrumb bar ALWAYS occupying bottom row (Row 6)
            if (_breadcrumbBar != null)
            {
                _breadcrumbBar.SetActive(true);
                // Index MaxSlots + 1 places the breadcrumb after the MORE button or pagination row
                // in both layouts.
                _breadcrumbBar.transform.SetSiblingIndex(MaxSlots + 1); // Row 6
                if (_breadcrumbText != null)
                {
                    // The text is rebuilt on every refresh, so it follows each push, pop and page
                    // change.
                    _breadcrumbText.text = GetBreadcrumbText();
                }
            }
        }

        /// <summary>
        /// Advances to the next page index and re-layouts.
        /// </summary>
        public void NextPage()
        {
            // Paging is ignored on non-paginated drawers, where RefreshTabbedView would show only
            // one page anyway.
            var drawer = CurrentDrawer;
            if (drawer != null && !drawer.Paginated) return;

            // Registrations are chosen by the same rule as in RefreshTabbedView, so the page count
            // here matches the one shown. A null drawer also falls back to the root list.
            List<MainMenuButtonRegistration> regs = (drawer != null && drawer != WELLEBEXMainMenu.RootDrawer)
                ? drawer.GetSortedButtons()
                : WELLEBEXMainMenu.GetSortedRegistrations();

            int totalPages = Mathf.Max(1, Mathf.CeilToInt(regs.Count / (float)PaginatedSlotsPerPage));
            // On the last page nothing changes and no refresh runs.
            if (CurrentPage < totalPages - 1)
            {
                CurrentPage++;
                RefreshTabbedView();
            }
        }

        /// <summary>
        /// Reverts to the previous page index and re-layouts.
        /// </summary>
        public void PreviousPage()
        {
            var drawer = CurrentDrawer;
            // As in NextPage, non-paginated drawers ignore paging.
            if (drawer != null && !drawer.Paginated) return;

            // Only the lower bound is checked here; RefreshTabbedView clamps the page again when
            // it lays out.
            if (CurrentPage > 0)
            {
                CurrentPage--;
                RefreshTabbedView();
            }
        }

        private void OnDestroy()
        {
            // Only clears the static reference when it still points to this controller, so
            // destroying an older controller leaves a newer Instance in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
