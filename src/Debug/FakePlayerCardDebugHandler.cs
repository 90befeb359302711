/*
 * Turns a player card object into a stand-alone row with a name, a kick button, a paged set of
 * action buttons and volume controls, none of which reach a real player. Setup strips the card's
 * own behaviours, caches its name, kick button and voice children, rewires the kick button and
 * slider, then calls Rebuild. SetFakeName and the page arrows also call Rebuild, which respawns
 * buttons for the current page of WELLEBEXPauseMenu.PlayerActions, lays them out leftward from the
 * right edge, then either collapses the voice area to a clickable speaker or lets
 * PlayerCardLayoutFix place it. Pointer enter and exit decide which buttons are shown, and volume
 * changes only update FakeVolume and log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using WELLEBEX.Notifications;
using WELLEBEX.Fixes;
using WELLEBEX.PauseMenu;

namespace WELLEBEX.Debug
{
    /// <summary>
    /// Setup has to run first because it fills every cached reference below; until then each member
    /// finds nulls and skips the related UI.
    /// </summary>
    internal class FakePlayerCardDebugHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string FakeName;
        /// <summary>
        /// Starts at 1 and stays within 0 to 2 through the slider range set in Setup, but the popup
        /// callback writes whatever value it is given.
        /// </summary>
        public float FakeVolume = 1f;

        private RectTransform _nameRect;
        private TMP_Text _nameText;
        private RectTransform _voiceSideRect;
        private GameObject _kickBtn;
        private GameObject _voiceSideObj;
        private GameObject _voiceChatSliderObj;
        private GameObject _voiceIconObj;
        private Button _voiceIconBtn;

        private readonly List<GameObject> _actionBtns = new();
        /// <summary>
        /// Zero-based page of actions; it persists across Rebuild calls and is clamped there when
        /// the action list shrinks.
        /// </summary>
        private int _page = 0;

        private GameObject _prevArrow;
        private GameObject _nextArrow;
        private bool _isHovered = false;

        public void Setup(string name)
        {
            FakeName = name;

            // Delete EscapePlayerUI to prevent it from overwriting the nickname in LateUpdate
            var escapeUI = GetComponent<EscapePlayerUI>();
            if (escapeUI != null) Destroy(escapeUI);

            // Delete WELLEBEXPlayerCardExtension if you just attached it
            var ext = GetComponent<WELLEBEXPlayerCardExtension>();
            if (ext != null) Destroy(ext);

            // Name
            var nameTf = transform.Find("PlayerName");
            if (nameTf != null)
            {
                // The cast yields null if PlayerName is not a RectTransform, and the layout code
                // then receives a null rect.
                _nameRect = nameTf as RectTransform;
                _nameText = nameTf.GetComponent<TMP_Text>();
                if (_nameText != null) _nameText.text = name;
            }

            // Kick Button
            var kickTf = transform.Find("KickButton");
            if (kickTf != null)
            {
                _kickBtn = kickTf.gameObject;
                // Starts hidden; UpdateHoverVisibility shows it only while the pointer is over the
                // card.
                _kickBtn.SetActive(false);
                var btnOld = _kickBtn.GetComponent<Button>();
                if (btnOld != null)
                {
                    var colors = btnOld.colors;
                    var transition = btnOld.transition;
                    var targetGraphic = btnOld.targetGraphic;

                    // The old Button is removed at once, not at frame end, so the new Button added
                    // on the next line is the only one left; its look is copied from the captured
                    // values and only the kick listener is attached.
                    DestroyImmediate(btnOld);
                    var newBtn = _kickBtn.AddComponent<Button>();
                    newBtn.navigation = new Navigation { mode = Navigation.Mode.None };
                    newBtn.colors = colors;
                    newBtn.transition = transition;
                    newBtn.targetGraphic = targetGraphic;

                    newBtn.onClick.AddListener(() =>
                    {
                        WELLEBEXInfoText.Show($"Kicked {FakeName} (Fake Player)!", 3f, true, true);
                        // Clicking shows a notice and hands this card's GameObject to
                        // WELLEBEXDebug.RemoveFakePlayer.
                        WELLEBEXDebug.RemoveFakePlayer(gameObject);
                    });
                }
            }

            // VoiceSide
            var vsTf = transform.Find("VoiceSide");
            if (vsTf != null)
            {
                _voiceSideObj = vsTf.gameObject;
                _voiceSideRect = vsTf as RectTransform;
                // Forced active so the slider and icon are available to the later layout pass
                // regardless of the cloned card's state.
                _voiceSideObj.SetActive(true);

                var sliderTf = vsTf.Find("VoiceChatSlider");
                if (sliderTf != null)
                {
                    _voiceChatSliderObj = sliderTf.gameObject;
                    var slider = _voiceChatSliderObj.GetComponent<Slider>();
                    if (slider != null)
                    {
                        slider.minValue = 0f;
                        slider.maxValue = 2f;
                        slider.value = FakeVolume;
                        // Clears runtime listeners so the slider only updates this card's
                        // FakeVolume and logs, e.g. dragging to 1.5 logs "volume: 1.50".
                        slider.onValueChanged.RemoveAllListeners();
                        slider.onValueChanged.AddListener(val =>
                        {
                            FakeVolume = val;
                            Plugin.Log.LogInfo($"[WELLEBEX Debug] {FakeName} volume: {val:F2}");
                        });
                    }
                }

                var iconTf = vsTf.Find("VoiceIcon");
                if (iconTf != null)
                {
                    _voiceIconObj = iconTf.gameObject;
                }
            }

            // Rebuild needs the cached kick button, voice objects and name text set above, so it
            // comes last.
            Rebuild();
        }

        public void SetFakeName(string name)
        {
            FakeName = name;
            if (_nameText != null)
            {
                _nameText.text = name;
                // Refreshes the text mesh before Rebuild passes _nameText to CalculateVoiceStartX.
                _nameText.ForceMeshUpdate(false, false);
            }
            Rebuild();
        }

        /// <summary>
        /// Always recreates all action buttons and arrows from scratch instead of updating them, so
        /// calling it repeatedly leaves exactly one set.
        /// </summary>
        public void Rebuild()
        {
            // Destroy old action buttons
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                // Walks children from last to first because DestroyImmediate removes each one at
                // once and would shift later indices in a forward loop.
                var child = transform.GetChild(i).gameObject;
                if (child.name.StartsWith("WELLEBEX_ActionBtn_") ||
                    child.name.StartsWith("WELLEBEX_PrevArrow") ||
                    child.name.StartsWith("WELLEBEX_NextArrow"))
                {
                    DestroyImmediate(child);
                }
            }
            _actionBtns.Clear();
            _prevArrow = null;
            _nextArrow = null;

            var actions = WELLEBEXPauseMenu.PlayerActions;
            int totalActions = actions.Count;
            
            bool paginate = totalActions > WELLEBEXPlayerCardExtension.MAX_VISIBLE_SLOTS;
            // With a slot limit of 3 and 7 actions, pagination is on and 7/3 = 2.33 rounds up to 3
            // pages; with 3 or fewer actions there is a single page.
            int totalPages = paginate ? Mathf.CeilToInt(totalActions / (float)WELLEBEXPlayerCardExtension.MAX_VISIBLE_SLOTS) : 1;

            // Pulls the page back to the last valid one after the action list shrinks; with no
            // actions totalPages is 1, so _page becomes 0.
            if (_page >= totalPages)
                _page = Mathf.Max(0, totalPages - 1);

            int startIndex = _page * WELLEBEXPlayerCardExtension.MAX_VISIBLE_SLOTS;
            // Continuing the 7-action example, page 2 starts at index 6 and shows min(3, 7 - 6) =
            // 1 button.
            int countOnPage = paginate ? Mathf.Min(WELLEBEXPlayerCardExtension.MAX_VISIBLE_SLOTS, totalActions - startIndex) : totalActions;

            // Positions are offsets from the card's right edge, so each element moves rightX
            // further left. Unpaginated, the first button centres at -56 - 6 - 22 = -84 and rightX
            // ends at -106; with pagination the next arrow centres at -73 and the first button at
            // -114.
            float rightX = -56f;
            if (paginate)
            {
                rightX -= 4f;
                float nextPos = rightX - 13f;
                // Wraps from the last page back to page 0; the lambda captures this rebuild's
                // totalPages.
                _nextArrow = CreateArrow("WELLEBEX_NextArrow", ">", new Vector2(nextPos, 0f), () => { _page = (_page + 1) % totalPages; Rebuild(); });
                rightX -= 26f;
            }

            for (int i = 0; i < countOnPage; i++)
            {
                int actualIndex = startIndex + i;
                // Only a guard: countOnPage already keeps actualIndex below totalActions.
                if (actualIndex >= totalActions) break;

                var action = actions[actualIndex];
                rightX -= 6f;
                float cx = rightX - 22f;

                var btnGo = SpawnActionButton(action, cx);
                if (btnGo != null) _actionBtns.Add(btnGo);

                rightX -= 44f;
            }

            if (paginate)
            {
                rightX -= 4f;
                float prevPos = rightX - 13f;
                // Adding totalPages before the modulo keeps the result non-negative, so going back
                // from page 0 of 3 lands on page 2.
                _prevArrow = CreateArrow("WELLEBEX_PrevArrow", "<", new Vector2(prevPos, 0f), () => { _page = (_page - 1 + totalPages) % totalPages; Rebuild(); });
                rightX -= 26f;
            }
            
            float actionsEndX = rightX;

            // Volume/Voice dynamic spacing
            float voiceStartX = PlayerCardLayoutFix.CalculateVoiceStartX(_nameText, _nameRect);

            // Right boundary
            float actionsMargin = actionsEndX < 0 ? actionsEndX : -56f;
            // actionsMargin is actionsEndX, which is -56 or less; one unpaginated button gives
            // rightEdge = 989 - 106 = 883, and no buttons give 989 - 56 = 933.
            float rightEdge = 989f + actionsMargin;

            // Where voice would end after applying Tight spacing
            float idealVoiceEndX = voiceStartX + PlayerCardLayoutFix.FULL_VOICE_SIDE_WIDTH + 10f;

            // The full voice side plus 10 must fit left of the buttons, otherwise the speaker
            // collapses even with few actions.
            bool needsCollapse = idealVoiceEndX > rightEdge;
            bool collapseSpeaker = totalActions >= WELLEBEXPlayerCardExtension.MAX_VISIBLE_SLOTS || paginate || needsCollapse;

            if (collapseSpeaker)
            {
                // 3 or more buttons, paginated, or not enough space: the volume slider can't be shown.
                if (_voiceChatSliderObj != null) _voiceChatSliderObj.SetActive(false);
                // A card without a "VoiceSide" child has nothing to show here.
                if (_voiceSideObj != null) _voiceSideObj.SetActive(true);
                
                if (_voiceSideRect != null)
                {
                    // Anchors the voice side to the card's left middle so it sits at voiceStartX
                    // as a 36x36 speaker-only block.
                    _voiceSideRect.anchorMin = new Vector2(0, 0.5f);
                    _voiceSideRect.anchorMax = new Vector2(0, 0.5f);
                    _voiceSideRect.pivot = new Vector2(0f, 0.5f);
                    _voiceSideRect.sizeDelta = new Vector2(36f, 36f);
                    _voiceSideRect.anchoredPosition = new Vector2(voiceStartX, 0f);
                }

                // Make speaker icon clickable
                if (_voiceIconObj != null)
                {
                    var img = _voiceIconObj.GetComponent<Image>();
                    if (img != null) img.raycastTarget = true;

                    // The speaker Button is created once and cached, reusing any Button already on
                    // the icon and only styling one it adds itself.
                    if (_voiceIconBtn == null)
                    {
                        _voiceIconBtn = _voiceIconObj.GetComponent<Button>();
                        if (_voiceIconBtn == null)
                        {
                            _voiceIconBtn = _voiceIconObj.AddComponent<Button>();
                            _voiceIconBtn.navigation = new Navigation { mode = Navigation.Mode.None };
                            _voiceIconBtn.transition = Selectable.Transition.ColorTint;
                            var cb = _voiceIconBtn.colors;
                            cb.normalColor = Color.white;
                            cb.highlightedColor = new Color(0.31f, 0.76f, 0.97f, 1f);
                            cb.pressedColor = new Color(0.2f, 0.6f, 0.8f, 1f);
                            _voiceIconBtn.colors = cb;
                        }
                    }
                    // Clearing first keeps repeated rebuilds from stacking several OpenVolumePopup
                    // listeners on the same icon.
                    _voiceIconBtn.onClick.RemoveAllListeners();
                    _voiceIconBtn.onClick.AddListener(OpenVolumePopup);
                }
            }
            else
            {
                // We have space! Try to use Tight spacing (10px) and show the volume slider
                if (_voiceIconBtn != null)
                {
                    // In the roomy layout the icon must stop opening the popup, so its Button is
                    // removed and the cache cleared for a later collapse to recreate it.
                    Destroy(_voiceIconBtn);
                    _voiceIconBtn = null;
                }
                // PlayerCardLayoutFix.Apply then places the name, voice side and slider for the
                // uncollapsed layout.
                PlayerCardLayoutFix.Apply(_nameRect, _nameText, _voiceSideRect, _voiceSideObj, _voiceChatSliderObj, isVoiceActive: true);
            }

            // New buttons are created visible, so this brings them in line with the current hover
            // state.
            UpdateHoverVisibility();
        }

        private void OpenVolumePopup()
        {
            // The popup starts from the current FakeVolume and its callback writes the chosen
            // value back and logs it, without touching the inline slider's listener.
            WELLEBEXPlayerCardExtension.OpenVolumePopupDialog(FakeName, FakeVolume, _voiceChatSliderObj, val =>
            {
                FakeVolume = val;
                Plugin.Log.LogInfo($"[WELLEBEX Debug] {FakeName} volume changed to: {val:F2}");
            });
        }

        private GameObject SpawnActionButton(WELLEBEXPlayerAction action, float xCenter)
        {
            GameObject btnGo;
            if (_kickBtn != null)
            {
                // Cloning the kick button gives actions its look; the clone's name and Button are
                // replaced below.
                btnGo = Instantiate(_kickBtn, transform);
            }
            else
            {
                btnGo = new GameObject($"WELLEBEX_ActionBtn_{action.Id}", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
                btnGo.transform.SetParent(transform, false);
            }

            // The name must keep the "WELLEBEX_ActionBtn_" prefix so that Rebuild can find the button
            // and destroy it.
            btnGo.name = $"WELLEBEX_ActionBtn_{action.Id}";
            
            var rect = btnGo.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.anchorMin = new Vector2(1f, 0.5f);
                rect.anchorMax = new Vector2(1f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(44f, 44f);
                rect.anchoredPosition = new Vector2(xCenter, 0f);
            }

            var img = btnGo.GetComponent<Image>();
            if (img != null)
            {
                if (action.Icon != null) img.sprite = action.Icon;
                // Without a NormalColor the image is tinted white, which leaves the sprite's own
                // colours unchanged.
                img.color = action.NormalColor ?? Color.white;
            }

            // Setup listeners
            var btnOld = btnGo.GetComponent<Button>();
            // Defaults used when the object carries no Button, e.g. a kick button clone whose
            // Button was missing.
            var colors = ColorBlock.defaultColorBlock;
            var transition = Selectable.Transition.ColorTint;
            var targetGraphic = btnGo.GetComponent<Graphic>();
            if (btnOld != null)
            {
                colors = btnOld.colors;
                transition = btnOld.transition;
                targetGraphic = btnOld.targetGraphic ?? targetGraphic;
                // Removing the old Button drops any listener a clone may carry, so the new Button
                // only shows the info text below.
                DestroyImmediate(btnOld);
            }

            var newBtn = btnGo.AddComponent<Button>();
            newBtn.navigation = new Navigation { mode = Navigation.Mode.None };
            newBtn.colors = colors;
            newBtn.transition = transition;
            newBtn.targetGraphic = targetGraphic;

            newBtn.onClick.AddListener(() =>
            {
                WELLEBEXInfoText.Show($"Action '{action.Id}' clicked on {FakeName} (Fake UI Player)!", 3f, true, true);
            });

            if (action.HoverColor.HasValue)
            {
                var cb = newBtn.colors;
                cb.highlightedColor = action.HoverColor.Value;
                // Colour multiplication also scales alpha, so a hover of (1, 0.5, 0, 1) gives a
                // pressed colour of (0.8, 0.4, 0, 0.8).
                cb.pressedColor = action.HoverColor.Value * 0.8f;
                newBtn.colors = cb;
            }

            return btnGo;
        }

        private GameObject CreateArrow(string name, string symbol, Vector2 pos, Action onClick)
        {
            // Arrows are anchored to the card's right middle like the action buttons, so the
            // offsets computed in Rebuild apply to both.
            var arrowGo = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            arrowGo.transform.SetParent(transform, false);
            var rect = arrowGo.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(1f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(26f, 36f);
            rect.anchoredPosition = pos;

            var img = arrowGo.GetComponent<Image>();
            img.color = new Color(0.12f, 0.12f, 0.12f, 0.9f);
            img.raycastTarget = true;

            var btn = arrowGo.GetComponent<Button>();
            btn.navigation = new Navigation { mode = Navigation.Mode.None };
            btn.transition = Selectable.Transition.ColorTint;
            var colors = btn.colors;
            colors.normalColor = new Color(0.12f, 0.12f, 0.12f, 0.9f);
            colors.highlightedColor = new Color(0.25f, 0.25f, 0.25f, 1f);
            colors.pressedColor = new Color(0.18f, 0.18f, 0.18f, 1f);
            btn.colors = colors;

            // Wrapping the callback tolerates a null onClick.
            btn.onClick.AddListener(() => onClick?.Invoke());

            var textGo = new GameObject("ArrowText", typeof(RectTransform), typeof(TextMeshProUGUI));
            textGo.transform.SetParent(arrowGo.transform, false);
            var tRect = textGo.GetComponent<RectTransform>();
            tRect.anchorMin = Vector2.zero;
            tRect.anchorMax = Vector2.one;
            // Stretches the label over the whole 26x36 arrow so the centred symbol sits in its
            // middle.
            tRect.sizeDelta = Vector2.zero;

            var txt = textGo.GetComponent<TextMeshProUGUI>();
            txt.text = symbol;
            txt.fontSize = 22f;
            txt.alignment = TextAlignmentOptions.Center;
            txt.color = new Color(0.85f, 0.85f, 0.85f, 1f);

            return arrowGo;
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _isHovered = true;
            UpdateHoverVisibility();
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _isHovered = false;
            UpdateHoverVisibility();
        }

        /// <summary>
        /// Kick button, arrows and ordinary actions appear only while hovered; actions marked
        /// AlwaysVisible stay shown.
        /// </summary>
        private void UpdateHoverVisibility()
        {
            if (_kickBtn != null)
                _kickBtn.SetActive(_isHovered);

            var actions = WELLEBEXPauseMenu.PlayerActions;
            int startIndex = _page * WELLEBEXPlayerCardExtension.MAX_VISIBLE_SLOTS;
            for (int i = 0; i < _actionBtns.Count; i++)
            {
                if (_actionBtns[i] == null) continue;
                int actualIndex = startIndex + i;
                // _actionBtns holds this page's buttons in action order, so index i maps back to
                // action startIndex + i; an index past the current list counts as not always
                // visible.
                bool isAlwaysVisible = actualIndex < actions.Count && actions[actualIndex].AlwaysVisible;

                if (isAlwaysVisible)
                {
                    _actionBtns[i].SetActive(true);
                }
                else
                {
                    _actionBtns[i].SetActive(_isHovered);
                }
            }

            if (_prevArrow != null) _prevArrow.SetActive(_isHovered);
            if (_nextArrow != null) _nextArrow.SetActive(_isHovered);
        }
    }
}
