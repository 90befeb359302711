/*
 * Replaces the pause menu's native players list with a panel built from the current drawer's
 * PauseMenuRightPanel definition, and switches back to the native list when no such panel applies.
 * SyncWithCurrentDrawer is the entry point. It clones the native list container once, hides the
 * native list, and then either rebuilds the clone's contents or only refreshes its header.
 * PopulateContainer can also be called by the overlays with their own container and item list. It
 * destroys the previous cards and buttons, detaches caller-owned custom roots so they survive,
 * then spawns cards cloned from the native player card and buttons cloned from a menu button
 * template. The static fields hold the cached native list, the clone, its header and the items
 * spawned into it, and every method here shares them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using WELLEBEX.Core;
using WELLEBEX.Screens;

namespace WELLEBEX.PauseMenu
{
    internal static partial class PauseMenuRightPanelController
    {
        /// <summary>
        /// The definition currently drawn into the custom container. SyncWithCurrentDrawer compares
        /// it by reference to choose between a full rebuild and a header refresh, and it is reset
        /// to null whenever the native list is shown again.
        /// </summary>
        internal static PauseMenuRightPanel? CurrentActivePanel { get; private set; }

        /// <summary>
        /// The native players list, found lazily by FindVanillaPlayersContainer and then cached. It
        /// is both the object hidden while a custom panel shows and the source the custom container
        /// is cloned from.
        /// </summary>
        private static GameObject? _vanillaPlayersListObj;
        /// <summary>
        /// Clone of the native list, created once by EnsureCustomRightPanelContainer. After that it
        /// is only shown, hidden and refilled, never recreated while this reference is alive.
        /// </summary>
        private static GameObject? _customRightPanelObj;
        /// <summary>
        /// The clone's "Top" header child. It can stay null if the clone has no such child, so
        /// ApplyHeader and RebuildCustomPanel retry the lookup.
        /// </summary>
        private static Transform? _customTopTransform;

        // ────────────────────────────────────────────────────────────────
        // Synchronization & Public Control
        // ────────────────────────────────────────────────────────────────

        public static void SyncWithCurrentDrawer()
        {
            // A custom panel is shown only when the tab controller exists, is in tabbed mode, and
            // its current drawer reports a right panel. Every other case, including a missing
            // controller, falls back to the native list.
            PauseMenuTabController? ctl = PauseMenuTabController.Instance;
            bool showCustom = ctl != null && ctl.CurrentMode == PauseMenuMode.Tabbed
                              && ctl.CurrentDrawer != null && ctl.CurrentDrawer.HasRightPanel;

            if (!showCustom)
            {
                RestoreVanillaPlayersList();
                return;
            }

            // If neither the native list nor its parent can be found, there is nothing to clone or
            // hide. The method then leaves the UI as it is rather than hiding the native list with
            // no replacement.
            if (!EnsureCustomRightPanelContainer()) return;

            // Hide vanilla
            if (_vanillaPlayersListObj != null && _vanillaPlayersListObj.activeSelf)
            {
                _vanillaPlayersListObj.SetActive(false);
            }

            // The null-forgiving operators rely on showCustom having checked ctl and CurrentDrawer
            // above. They also rely on EnsureCustomRightPanelContainer returning true only with a
            // container in place.
            PauseMenuRightPanel panel = ctl!.CurrentDrawer!.RightPanel;
            // Captured before activation because a hidden container means
            // RestoreVanillaPlayersList ran and detached the custom roots. Those roots need
            // reattaching through a full rebuild even when the panel is the same object.
            bool containerWasHidden = !_customRightPanelObj!.activeSelf;
            if (containerWasHidden)
            {
                _customRightPanelObj.SetActive(true);
            }

            // Rebuild the whole panel if the drawer changed, or if the definition was mutated in place
            bool needsRebuild = CurrentActivePanel != panel ||
                                panel.NeedsFullRebuild ||
                                containerWasHidden;

            if (needsRebuild)
            {
                // The panel is recorded and its flag cleared before rebuilding. A flag raised
                // again while the rebuild runs therefore survives to the next sync instead of
                // being cleared afterwards.
                CurrentActivePanel = panel;
                panel.NeedsFullRebuild = false;
                RebuildCustomPanel(panel);
            }
            else
            {
                // Same panel, already shown, so only the header texts are rewritten. Added,
                // removed or changed elements appear only after a rebuild, which needs
                // NeedsFullRebuild or a different panel.
                ApplyHeader(panel);
            }
        }

        /// <summary>
        /// Hides the custom container and shows the native players list again. Calling it while the
        /// native list already shows changes nothing beyond clearing CurrentActivePanel, since each
        /// step checks the active state first.
        /// </summary>
        public static void RestoreVanillaPlayersList()
        {
            CurrentActivePanel = null;

            if (_customRightPanelObj != null && _customRightPanelObj.activeSelf)
            {
                // Caller-owned custom roots are moved out before the container is hidden, so they
                // are neither destroyed nor left inside it. The spawned cards and buttons stay in
                // the hidden container until the next rebuild destroys them.
                DetachCustomContentObjects();
                _customRightPanelObj.SetActive(false);
            }

            if (_vanillaPlayersListObj == null)
            {
                _vanillaPlayersListObj = FindVanillaPlayersContainer();
            }

            // The native header and cards are refreshed only when the list is actually being
            // reactivated, so repeated calls skip that work.
            if (_vanillaPlayersListObj != null && !_vanillaPlayersListObj.activeSelf)
            {
                _vanillaPlayersListObj.SetActive(true);
                WELLEBEXPauseMenu.ApplyPlayersHeader();
                WELLEBEXPauseMenu.RefreshPlayerCards();
            }
        }

        /// <summary>
        /// Forces an immediate layout pass on the custom container, skipped when it or a parent is
        /// inactive. It then asks WELLEBEXScreenController to do the same for its own right-side
        /// layout.
        /// </summary>
        internal static void RebuildLayout()
        {
            if (_customRightPanelObj != null && _customRightPanelObj.activeInHierarchy)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_customRightPanelObj.transform as RectTransform);
            }
            WELLEBEXScreenController.RebuildActiveRightLayout();
        }

        // ────────────────────────────────────────────────────────────────
        // Container Initialization (Cloned from vanilla)
        // ────────────────────────────────────────────────────────────────

        private static bool EnsureCustomRightPanelContainer()
        {
            // The native list is looked up here as well as in RestoreVanillaPlayersList, since
            // either may run first.
            if (_vanillaPlayersListObj == null)
            {
                _vanillaPlayersListObj = FindVanillaPlayersContainer();
            }

            if (_vanillaPlayersListObj == null) return false;
            // Once the clone exists it is reused, so the steps below run only on the first
            // successful call.
            if (_customRightPanelObj != null) return true;

            // The clone is placed under the same parent as the native list. It sits in the same
            // part of the pause panel and keeps the native list's own components and look.
            Transform? parent = _vanillaPlayersListObj.transform.parent;
            if (parent == null) return false;

            // 1. Clone the vanilla container
            _customRightPanelObj = UnityEngine.Object.Instantiate(_vanillaPlayersListObj, parent);
            _customRightPanelObj.name = "WELLEBEX_CustomRightPanel";

            // 2. Wash it: keep "Top", delete all other children
            var childrenToDestroy = new List<GameObject>();
            for (int i = 0; i < _customRightPanelObj.transform.childCount; i++)
            {
                Transform child = _customRightPanelObj.transform.GetChild(i);
                // Top is kept as the header. A clone without one leaves _customTopTransform null,
                // and header updates are skipped until a later lookup finds it.
                if (child.name == "Top")
                {
                    _customTopTransform = child;
                }
                else
                {
                    childrenToDestroy.Add(child.gameObject);
                }
            }

            // Wipe items
            for (int i = 0; i < childrenToDestroy.Count; i++)
            {
                // DestroyImmediate removes the cloned player entries at once, so the first
                // PopulateContainer does not find them next to the new cards. They are not in
                // _spawnedItems, so no rebuild would remove them.
                UnityEngine.Object.DestroyImmediate(childrenToDestroy[i]);
            }

            return true;
        }

        /// <summary>
        /// Every card, button and custom root spawned into the custom container. PopulateContainer
        /// empties and refills it on each rebuild, and DetachCustomContentFromList takes the custom
        /// roots out of it.
        /// </summary>
        private static readonly List<GameObject> _spawnedItems = new List<GameObject>();

        private static void DetachCustomContentObjects()
        {
            // Items reach _spawnedItems only through RebuildCustomPanel, which needs the
            // container, so without it there is nothing to detach.
            if (_customRightPanelObj == null) return;
            DetachCustomContentFromList(_spawnedItems);
        }

        /// <summary>
        /// Finds objects whose name carries the WELLEBEX_RightCustomContent_ prefix, either as
        /// listed items or as direct children of one, then deactivates them and unparents them to
        /// the scene root. The list is walked backwards so RemoveAt does not shift entries still to
        /// be visited. Only directly listed roots are removed from the list; card children simply
        /// leave their card.
        /// </summary>
        internal static void DetachCustomContentFromList(List<GameObject> spawnedItems)
        {
            if (spawnedItems == null) return;

            for (int i = spawnedItems.Count - 1; i >= 0; i--)
            {
                GameObject? item = spawnedItems[i];
                // Unity's overloaded != treats destroyed objects as null. Already destroyed
                // entries are therefore skipped and left in the list for the caller to clear.
                if (item != null && item.name.StartsWith("WELLEBEX_RightCustomContent_", StringComparison.Ordinal))
                {
                    item.SetActive(false);
                    // worldPositionStays false keeps the root's local position, rotation and
                    // scale. It lines up the same way when PopulateContainer or ApplyCardVisuals
                    // parents it again.
                    item.transform.SetParent(null, false);
                    spawnedItems.RemoveAt(i);
                }
                else if (item != null)
                {
                    // A card's own custom root sits inside the card, and is set aside the same way
                    // before the card is destroyed.
                    for (int c = item.transform.childCount - 1; c >= 0; c--)
                    {
                        Transform child = item.transform.GetChild(c);
                        if (child.name.StartsWith("WELLEBEX_RightCustomContent_", StringComparison.Ordinal))
                        {
                            child.gameObject.SetActive(false);
                            child.SetParent(null, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refills the custom container from a panel definition. It retries the Top lookup in case
        /// the clone had none when it was first emptied.
        /// </summary>
        private static void RebuildCustomPanel(PauseMenuRightPanel panel)
        {
            if (_customRightPanelObj == null || panel == null) return;

            if (_customTopTransform == null)
            {
                _customTopTransform = _customRightPanelObj.transform.Find("Top");
            }

            PopulateContainer(panel, _customRightPanelObj, _customTopTransform, _spawnedItems);
        }

        // ────────────────────────────────────────────────────────────────
        // Reusable Container Population (Used by WELLEBEXScreenController overlays)
        // ────────────────────────────────────────────────────────────────

        internal static void PopulateContainer(
            PauseMenuRightPanel? panel,
            GameObject? containerObj,
            Transform? topTransform,
            List<GameObject> spawnedItems,
            GameObject? buttonTemplateOverride = null
        )
        {
            // Works on any container, list and template. The overlay callers pass their own, while
            // RebuildCustomPanel passes the custom clone and _spawnedItems. A null container,
            // panel or list leaves everything as it was.
            if (containerObj == null || panel == null || spawnedItems == null) return;

            // Custom roots must leave the list before the loop below; otherwise caller-owned
            // objects would be destroyed together with the cards that hold them.
            DetachCustomContentFromList(spawnedItems);

            // Clear previously spawned cards and buttons
            for (int i = 0; i < spawnedItems.Count; i++)
            {
                if (spawnedItems[i] != null)
                {
                    // Destroy is deferred to the end of the frame while Clear empties the list at
                    // once. The old objects are no longer tracked even though they still exist for
                    // the rest of this frame.
                    UnityEngine.Object.Destroy(spawnedItems[i]);
                }
            }
            spawnedItems.Clear();

            // Redraw header
            ApplyHeaderToTransform(panel, topTransform ?? containerObj.transform.Find("Top"));

            // Spawn elements
            IReadOnlyList<PauseMenuRightElement> elements = panel.Elements;
            for (int i = 0; i < elements.Count; i++)
            {
                PauseMenuRightElement element = elements[i];
                GameObject? spawnedObj = null;

                // Elements that are neither a card nor a button spawn nothing and get a null
                // SpawnedObject. This also clears any reference left from an earlier build.
                if (element is PauseMenuRightCard card)
                {
                    spawnedObj = SpawnCardElement(card, containerObj.transform);
                }
                else if (element is PauseMenuRightButton btnDef)
                {
                    spawnedObj = SpawnButtonElement(btnDef, containerObj.transform, buttonTemplateOverride);
                }

                element.SpawnedObject = spawnedObj;
                if (spawnedObj != null)
                {
                    spawnedItems.Add(spawnedObj);
                }
            }

            // The panel's custom root goes in after all elements. SetParent appends it as the last
            // child, so in a layout group it follows the cards and buttons.
            if (panel.CustomContentRoot != null)
            {
                GameObject custom = panel.CustomContentRoot;
                // The prefix is added only once, so repeated rebuilds do not stack it. It lets
                // DetachCustomContentFromList recognise the root before the next rebuild destroys
                // the other items.
                if (!custom.name.StartsWith("WELLEBEX_RightCustomContent_", StringComparison.Ordinal))
                {
                    custom.name = "WELLEBEX_RightCustomContent_" + custom.name;
                }
                custom.transform.SetParent(containerObj.transform, false);
                custom.SetActive(true);
                // Tracked in the list only so the next detach pass finds it; on the next rebuild
                // it is unparented, not destroyed.
                spawnedItems.Add(custom);
            }

            // Layout is rebuilt immediately so the new sizes take effect this frame rather than at
            // the next canvas update.
            LayoutRebuilder.ForceRebuildLayoutImmediate(containerObj.transform as RectTransform);
        }

        /// <summary>
        /// Header-only refresh for the custom container, used when the panel stays the same between
        /// syncs.
        /// </summary>
        internal static void ApplyHeader(PauseMenuRightPanel? panel)
        {
            if (_customTopTransform == null && _customRightPanelObj != null)
            {
                _customTopTransform = _customRightPanelObj.transform.Find("Top");
            }
            ApplyHeaderToTransform(panel, _customTopTransform);
        }

        /// <summary>
        /// Writes a panel's title and counter into a header that has the native layout's
        /// ConnectedPlayers and ConnectedPlayersCountIndicatorText children. A missing child just
        /// skips its text.
        /// </summary>
        internal static void ApplyHeaderToTransform(PauseMenuRightPanel? panel, Transform? topTransform)
        {
            if (topTransform == null || panel == null) return;

            // header is carried by the ConnectedPlayers element; its sibling ConnectedPlayersCountIndicatorText carries the counter
            Transform? titleTransform = topTransform.Find("ConnectedPlayers");
            Transform? counterTransform = topTransform.Find("ConnectedPlayersCountIndicatorText");

            if (titleTransform != null)
            {
                LocalizedTextUI? loc = titleTransform.GetComponent<LocalizedTextUI>();
                if (loc != null) loc.enabled = false; // neutralize LocalizedTextUI to prevent it from overwriting our strings
                if (titleTransform.GetComponent<TMP_Text>() is TMP_Text titleText)
                {
                    string title = panel.HeaderTitle ?? string.Empty;
                    // A hex colour wraps the text in a TextMeshPro color tag. TrimStart accepts
                    // the hex with or without a leading '#', so "#FFCC00" and "FFCC00" both become
                    // <color=#FFCC00>. A null title becomes an empty string.
                    if (!string.IsNullOrEmpty(panel.HeaderTitleHex))
                    {
                        titleText.text = $"<color=#{panel.HeaderTitleHex.TrimStart('#')}>{title}</color>";
                    }
                    else
                    {
                        titleText.text = title;
                    }
                }
            }

            if (counterTransform != null)
            {
                if (counterTransform.GetComponent<TMP_Text>() is TMP_Text counterText)
                {
                    // The counter follows the same null and colour rules as the title.
                    string counter = panel.HeaderCounter ?? string.Empty;
                    if (!string.IsNullOrEmpty(panel.HeaderCounterHex))
                    {
                        counterText.text = $"<color=#{panel.HeaderCounterHex.TrimStart('#')}>{counter}</color>";
                    }
                    else
                    {
                        counterText.text = counter;
                    }
                }
            }
        }

        // ────────────────────────────────────────────────────────────────
        // Spawns Player Card Elements (Cloned from native EscapePlayerUI)
        // ────────────────────────────────────────────────────────────────

        private static GameObject? SpawnCardElement(PauseMenuRightCard card, Transform parent)
        {
            // Builds one card by cloning the native player card, stripping its scripts and voice
            // child, and adding action buttons cloned from its KickButton. It then styles the card
            // through ApplyCardVisuals and activates it only at the end. Each call looks the
            // template up again through FindEscapePlayerPrefab.
            GameObject? escapePlayerPrefab = FindEscapePlayerPrefab();
            if (escapePlayerPrefab == null)
            {
                Plugin.Log.LogError($"[PauseMenuRightPanel] Cannot spawn card '{card.Id}': native EscapePlayerUI template not found.");
                return null;
            }

            GameObject cardObj = UnityEngine.Object.Instantiate(escapePlayerPrefab, parent);
            cardObj.name = $"WELLEBEX_RightCard_{card.Id}";

            // Start inactive so the native Start() method deceptively aborts (in case it refreshes its stripped components)
            cardObj.SetActive(false);

            // Destroy native EscapePlayerUI script immediately to prevent auto-refresh issues
            EscapePlayerUI escapePlayerUI = cardObj.GetComponent<EscapePlayerUI>();
            if (escapePlayerUI != null) UnityEngine.Object.DestroyImmediate(escapePlayerUI);

            // Destroy our WELLEBEXPlayerCardExtension script immediately to prevent it from modifying custom sizes and positions
            var extension = cardObj.GetComponent<WELLEBEXPlayerCardExtension>();
            if (extension != null) UnityEngine.Object.DestroyImmediate(extension);

            // Strip native scripts (RectTransform, CanvasRenderer, and Image are preserved!)
            MonoBehaviour[] components = cardObj.GetComponents<MonoBehaviour>();
            // Image is kept so the card keeps its background graphic; every other MonoBehaviour on
            // the root is removed, including any other Graphic. Components on children are not
            // touched here.
            foreach (MonoBehaviour comp in components)
            {
                if (comp != null && !(comp is Image))
                {
                    UnityEngine.Object.DestroyImmediate(comp);
                }
            }

            // Delete VoiceSide child component
            var childrenToRemove = new List<GameObject>();
            // Collected first and destroyed after the loop, for the same index-shifting reason as
            // in EnsureCustomRightPanelContainer.
            for (int i = 0; i < cardObj.transform.childCount; i++)
            {
                Transform child = cardObj.transform.GetChild(i);
                // WELLEBEX_ children copied from the template are removed, so ApplyCardVisuals creates
                // its own WELLEBEX_RightText instead of reusing a copied one.
                if (child.name == "VoiceSide" || child.name.StartsWith("WELLEBEX_", StringComparison.Ordinal))
                {
                    childrenToRemove.Add(child.gameObject);
                }
            }
            foreach (GameObject child in childrenToRemove)
            {
                UnityEngine.Object.DestroyImmediate(child);
            }

            // Cards are at least 24 units tall. Action buttons are the card height minus 16, held
            // between 26 and 44: a 60-tall card gets 44, while a 40-tall card would get 24 and is
            // raised to 26.
            float preferredHeight = Mathf.Max(24f, card.Height);
            float buttonSize = Mathf.Clamp(preferredHeight - 16f, 26f, 44f);

            // Snapshot native KickButton template, a child of the escape-player card prefab
            Transform? kickButtonT = cardObj.transform.Find("KickButton");
            GameObject? kickTemplate = kickButtonT != null ? kickButtonT.gameObject : null;

            // Spawn action buttons
            List<GameObject> hoverableButtons = new List<GameObject>();

            // Left-aligned buttons (Icons like Locate)
            float currentLeftX = 12f;
            for (int i = 0; i < card.LeftButtons.Count; i++)
            {
                PauseMenuRightCardAction action = card.LeftButtons[i];
                if (i > 0) currentLeftX += 6f;
                float centerX = currentLeftX + (buttonSize * 0.5f);
                GameObject? btnObj = CreateCardActionButton(cardObj.transform, kickTemplate, action, buttonSize, centerX, isLeft: true);
                if (btnObj != null)
                {
                    // CreateCardActionButton already leaves buttons that are not AlwaysVisible
                    // inactive; here they are also collected for the hover tracker.
                    if (!action.AlwaysVisible)
                    {
                        btnObj.SetActive(false);
                        hoverableButtons.Add(btnObj);
                    }
                }
                currentLeftX += buttonSize;
            }

            // Right-aligned buttons
            const float buttonRightPadding = 12f;
            // Right buttons mirror this from the right edge with negative offsets, giving centres
            // at -34 and -84 for 44-unit buttons. The position advances even when a button could
            // not be created.
            float currentRightX = -buttonRightPadding;
            for (int i = 0; i < card.RightButtons.Count; i++)
            {
                PauseMenuRightCardAction action = card.RightButtons[i];
                if (i > 0) currentRightX -= 6f;
                float centerX = currentRightX - (buttonSize * 0.5f);
                GameObject? btnObj = CreateCardActionButton(cardObj.transform, kickTemplate, action, buttonSize, centerX, isLeft: false);
                if (btnObj != null)
                {
                    if (!action.AlwaysVisible)
                    {
                        btnObj.SetActive(false);
                        hoverableButtons.Add(btnObj);
                    }
                }
                currentRightX -= buttonSize;
            }

            // Template no longer needed
            if (kickButtonT != null)
                UnityEngine.Object.DestroyImmediate(kickButtonT.gameObject);

            // Card Hover Tracker
            if (hoverableButtons.Count > 0)
            {
                // A tracker is added only when some button starts hidden, and it receives just
                // those buttons.
                RightPanelCardHoverTracker tracker = cardObj.AddComponent<RightPanelCardHoverTracker>();
                tracker.Initialize(hoverableButtons);
            }

            // Background Button component
            ApplyCardVisuals(card, cardObj);

            // ApplyCardVisuals ran before this Button existed, so it chose white or the plain
            // colour from OnClick alone. For clickable cards the ColorBlock below supplies the
            // visible colour.
            Image image = cardObj.GetComponent<Image>();
            // Only cards with OnClick become buttons; the rest stay plain images.
            if (card.OnClick != null)
            {
                if (image != null)
                {
                    // The image has to receive raycasts for the Button to get pointer clicks.
                    image.raycastTarget = true;
                }

                Button btn = cardObj.AddComponent<Button>();
                // Navigation is switched off so keyboard and gamepad navigation does not move
                // selection onto cards.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
                btn.transition = Selectable.Transition.ColorTint;
                btn.targetGraphic = image;

                // Same colour choice as ApplyCardVisuals: an explicit BackgroundColor wins,
                // otherwise SelectedColor (or its default) when IsSelected, otherwise translucent
                // black. Highlighted adds 0.14 to each channel and 0.08 to alpha; pressed adds
                // 0.22 and is opaque; all values are clamped to 1. The default (0, 0, 0, 0.78)
                // becomes (0.14, 0.14, 0.14, 0.86) highlighted and (0.22, 0.22, 0.22, 1) pressed.
                Color normalColor = new Color(0f, 0f, 0f, 0.78f);
                Color activeColor = card.SelectedColor ?? new Color(0.12f, 0.22f, 0.32f, 0.92f);
                Color applyColor = card.BackgroundColor ?? (card.IsSelected ? activeColor : normalColor);

                ColorBlock cb = btn.colors;
                cb.normalColor = applyColor;
                cb.selectedColor = applyColor;
                cb.highlightedColor = new Color(
                    Mathf.Clamp01(applyColor.r + 0.14f),
                    Mathf.Clamp01(applyColor.g + 0.14f),
                    Mathf.Clamp01(applyColor.b + 0.14f),
                    Mathf.Clamp01(applyColor.a + 0.08f)
                );
                cb.pressedColor = new Color(
                    Mathf.Clamp01(applyColor.r + 0.22f),
                    Mathf.Clamp01(applyColor.g + 0.22f),
                    Mathf.Clamp01(applyColor.b + 0.22f),
                    1.0f
                );
                btn.colors = cb;

                // Exceptions from the card's callback are caught and logged, and reported to
                // WELLEBEXCrashHandler with the handler's declaring assembly. They therefore do
                // not escape the Button's click event.
                btn.onClick.AddListener(delegate
                {
                    try
                    {
                        card.OnClick?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        WELLEBEXCrashHandler.HandleException(ex, $"PauseMenuRightCard '{card.Id}'", card.OnClick?.Method?.DeclaringType?.Assembly);
                        Plugin.Log.LogError($"[PauseMenuRightPanel] Error in card '{card.Id}' OnClick: {ex}");
                    }
                });
            }

            // Activated only after stripping and styling, when the destroyed scripts can no longer
            // reach their Start.
            cardObj.SetActive(true);

            return cardObj;
        }

        /// <summary>
        /// Sizes and colours a card and lays out its icon, title and right-hand text. It derives
        /// the buttons' sizes from the same formula SpawnCardElement uses instead of looking them
        /// up. It also reuses an existing LayoutElement and right text, so it can be run again on
        /// an existing card.
        /// </summary>
        internal static void ApplyCardVisuals(PauseMenuRightCard card, GameObject? cardObj)
        {
            if (card == null || cardObj == null) return;
            float preferredHeight = Mathf.Max(24f, card.Height);

            // Enforce exact card sizes and widths
            RectTransform? cardRT = cardObj.GetComponent<RectTransform>();
            if (cardRT != null)
            {
                // Cards are fixed at 989 units wide, and the name width below is computed against
                // the same 989.
                cardRT.sizeDelta = new Vector2(989f, preferredHeight);
            }
            LayoutElement? le = cardObj.GetComponent<LayoutElement>();
            // The LayoutElement pins min and preferred size so a layout group neither stretches
            // nor shrinks the card. flexibleHeight 0 keeps extra height from being handed to it.
            if (le == null) le = cardObj.AddComponent<LayoutElement>();
            le.minWidth = 989f;
            le.preferredWidth = 989f;
            le.minHeight = preferredHeight;
            le.preferredHeight = preferredHeight;
            le.flexibleHeight = 0f;

            Color normalColor = new Color(0f, 0f, 0f, 0.78f);
            Color activeColor = card.SelectedColor ?? new Color(0.12f, 0.22f, 0.32f, 0.92f);
            Color applyColor = card.BackgroundColor ?? (card.IsSelected ? activeColor : normalColor);

            // Re-apply background to the raw GameObject. A clickable card's tint multiplies onto
            // the image, so there the image stays white and the tint carries the colour.
            Image? image = cardObj.GetComponent<Image>();
            if (image != null)
            {
                image.color = card.OnClick != null ? Color.white : applyColor;
            }

            Button? btn = cardObj.GetComponent<Button>();
            if (btn != null)
            {
                ColorBlock cb = btn.colors;
                cb.normalColor = applyColor;
                cb.selectedColor = applyColor;
                cb.highlightedColor = new Color(
                    Mathf.Clamp01(applyColor.r + 0.14f),
                    Mathf.Clamp01(applyColor.g + 0.14f),
                    Mathf.Clamp01(applyColor.b + 0.14f),
                    Mathf.Clamp01(applyColor.a + 0.08f)
                );
                cb.pressedColor = new Color(
                    Mathf.Clamp01(applyColor.r + 0.22f),
                    Mathf.Clamp01(applyColor.g + 0.22f),
                    Mathf.Clamp01(applyColor.b + 0.22f),
                    1.0f
                );
                btn.colors = cb;
            }

            if (card.CustomContentRoot != null)
            {
                GameObject custom = card.CustomContentRoot;
                // The prefix marks the root as caller-owned, so DetachCustomContentFromList sets it
                // aside instead of destroying it with the card.
                if (!custom.name.StartsWith("WELLEBEX_RightCustomContent_", StringComparison.Ordinal))
                {
                    custom.name = "WELLEBEX_RightCustomContent_" + custom.name;
                }
                // Reparented only when needed; worldPositionStays false keeps its local layout
                // values.
                if (custom.transform.parent != cardObj.transform)
                {
                    custom.transform.SetParent(cardObj.transform, false);
                }
                custom.SetActive(true);

                // CustomContentOnly hides the native icon, name and right text and returns before
                // the layout below, leaving the card's body to the custom root. Action buttons are
                // not affected.
                if (card.CustomContentOnly)
                {
                    Transform? iconT = cardObj.transform.Find("PlayerIcon");
                    if (iconT != null) iconT.gameObject.SetActive(false);
                    Transform? nameT = cardObj.transform.Find("PlayerName");
                    if (nameT != null) nameT.gameObject.SetActive(false);
                    Transform? existingRight = cardObj.transform.Find("WELLEBEX_RightText");
                    if (existingRight != null) existingRight.gameObject.SetActive(false);
                    return;
                }
            }

            // Recomputed with the same formula as SpawnCardElement so the text zones match the
            // buttons actually placed.
            float buttonSize = Mathf.Clamp(preferredHeight - 16f, 26f, 44f);

            // leftZone is the space taken by left buttons: 12 plus count × (size + 6). Two 44-unit
            // buttons give 12 + 100 = 112, which clears their right edge at 106 by 6 units.
            float leftZone = 12f;
            if (card.LeftButtons.Count > 0)
            {
                leftZone += card.LeftButtons.Count * (buttonSize + 6f);
            }

            Transform? iconTransform = cardObj.transform.Find("PlayerIcon");
            // Without an icon the name starts 4 units past the buttons; with one it is pushed past
            // the icon below.
            float nameX = leftZone + 4f;

            if (iconTransform != null)
            {
                if (card.Icon != null)
                {
                    iconTransform.gameObject.SetActive(true);
                    if (iconTransform.GetComponent<Image>() is Image iconImage)
                    {
                        iconImage.sprite = card.Icon;
                        iconImage.color = Color.white;
                    }

                    // Icon size is the card height minus 16, held between 22 and 56, and the icon
                    // is centred just after the left buttons. For a 60-tall card with two 44-unit
                    // buttons: size 44, centre 112 + 22 = 134, and the name starts at 112 + 44 +
                    // 14 = 170.
                    float iconSize = Mathf.Clamp(preferredHeight - 16f, 22f, 56f);
                    if (iconTransform is RectTransform iconRT)
                    {
                        iconRT.anchorMin = new Vector2(0f, 0.5f);
                        iconRT.anchorMax = new Vector2(0f, 0.5f);
                        iconRT.pivot = new Vector2(0.5f, 0.5f);
                        iconRT.sizeDelta = new Vector2(iconSize, iconSize);
                        iconRT.anchoredPosition = new Vector2(leftZone + (iconSize * 0.5f), 0f);
                    }

                    nameX = leftZone + iconSize + 14f; // More gap between icon and text
                }
                else
                {
                    iconTransform.gameObject.SetActive(false);
                }
            }

            // rightZone is the space taken from the right edge by right buttons, 12 plus count ×
            // (size + 6). It later grows by the right text's width.
            float rightZone = 12f;
            if (card.RightButtons.Count > 0)
            {
                rightZone += card.RightButtons.Count * (buttonSize + 6f);
            }

            Transform? nameTransform = cardObj.transform.Find("PlayerName");
            TMP_Text? nameText = nameTransform != null ? nameTransform.GetComponent<TMP_Text>() : null;

            Transform? rightTextTransform = cardObj.transform.Find("WELLEBEX_RightText");
            // An empty RightText hides an existing right text instead of destroying it, so the
            // text can return on a later refresh.
            if (!string.IsNullOrEmpty(card.RightText))
            {
                TMP_Text? rightText;
                RectTransform? rightRT;
                // WELLEBEX_RightText is created once and reused on later refreshes. It borrows the
                // name's font so both texts match.
                if (rightTextTransform == null)
                {
                    GameObject rightTextObj = new GameObject("WELLEBEX_RightText");
                    rightTextObj.transform.SetParent(cardObj.transform, false);
                    rightRT = rightTextObj.AddComponent<RectTransform>();
                    rightText = rightTextObj.AddComponent<TextMeshProUGUI>();
                    if (nameText != null && nameText.font != null)
                    {
                        rightText.font = nameText.font;
                        rightText.fontSharedMaterial = nameText.fontSharedMaterial;
                    }
                }
                else
                {
                    rightTextTransform.gameObject.SetActive(true);
                    rightRT = rightTextTransform as RectTransform;
                    rightText = rightTextTransform.GetComponent<TMP_Text>();
                }

                if (rightText != null)
                {
                    // Covers a reused text with no font, and a new one created while the name had
                    // no font.
                    if (rightText.font == null && nameText != null && nameText.font != null)
                    {
                        rightText.font = nameText.font;
                        rightText.fontSharedMaterial = nameText.fontSharedMaterial;
                    }

                    rightText.richText = true;
                    rightText.alignment = TextAlignmentOptions.MidlineRight;
                    rightText.overflowMode = TextOverflowModes.Overflow;
                    rightText.textWrappingMode = TextWrappingModes.NoWrap;
                    // Cards under 54 units tall use the smaller size; the same threshold picks the
                    // name sizes below.
                    rightText.fontSize = preferredHeight < 54f ? 14f : 17f;

                    string rightTextMarkup = card.RightText;
                    if (!string.IsNullOrEmpty(card.RightTextHex))
                    {
                        rightTextMarkup = $"<color=#{card.RightTextHex.TrimStart('#')}>{rightTextMarkup}</color>";
                    }
                    else
                    {
                        // Without RightTextHex the text is shown grey.
                        rightTextMarkup = $"<color=#AAAAAA>{rightTextMarkup}</color>";
                    }
                    rightText.text = rightTextMarkup;

                    float rightTextWidth;
                    try
                    {
                        // Width is measured on the raw text, without the color tag. A result below
                        // 4 units per character is replaced by an estimate of 0.68 × font size per
                        // character, and a failed measurement also falls back to that estimate.
                        // The width is then held between 30 and 320. For "Host" at size 17 the
                        // threshold is 16; a measurement under it would be replaced by 4 × 11.56 =
                        // 46.24.
                        Vector2 preferred = rightText.GetPreferredValues(card.RightText, 2000f, 100f);
                        float measuredWidth = preferred.x;
                        float estimatedWidth = card.RightText.Length * (rightText.fontSize * 0.68f);
                        if (measuredWidth < card.RightText.Length * 4f)
                        {
                            measuredWidth = estimatedWidth;
                        }
                        rightTextWidth = Mathf.Clamp(measuredWidth, 30f, 320f);
                    }
                    catch
                    {
                        rightTextWidth = Mathf.Clamp(card.RightText.Length * (rightText.fontSize * 0.68f), 30f, 320f);
                    }

                    if (rightRT != null)
                    {
                        // Anchored and pivoted on the right edge, the text's right side sits at
                        // -rightZone, just left of the right buttons. It gets 6 units of slack
                        // beyond its measured width.
                        rightRT.anchorMin = new Vector2(1f, 0.5f);
                        rightRT.anchorMax = new Vector2(1f, 0.5f);
                        rightRT.pivot = new Vector2(1f, 0.5f);
                        rightRT.sizeDelta = new Vector2(rightTextWidth + 6f, preferredHeight - 8f);
                        rightRT.anchoredPosition = new Vector2(-rightZone, 0f);
                    }

                    // The name must also stop before the text plus a 14-unit gap.
                    rightZone += rightTextWidth + 14f;
                }
            }
            else if (rightTextTransform != null)
            {
                rightTextTransform.gameObject.SetActive(false);
            }

            if (nameTransform != null)
            {
                if (nameTransform is RectTransform nameRT)
                {
                    // The name fills what is left of the 989 width, 10 units short of the right
                    // zone, but never less than 60. Continuing the example with one 44-unit right
                    // button and the 46.24 text: rightZone = 62 + 60.24 = 122.24, so width = 989 −
                    // 170 − 122.24 − 10 = 686.76.
                    float nameWidth = Mathf.Max(60f, 989f - nameX - rightZone - 10f);
                    nameRT.anchorMin = new Vector2(0f, 0.5f);
                    nameRT.anchorMax = new Vector2(0f, 0.5f);
                    nameRT.pivot = new Vector2(0f, 0.5f);
                    nameRT.anchoredPosition = new Vector2(nameX, 0f);
                    nameRT.sizeDelta = new Vector2(nameWidth, Mathf.Max(20f, preferredHeight - 8f));
                }

                if (nameText != null)
                {
                    nameText.richText = true;
                    nameText.alignment = TextAlignmentOptions.MidlineLeft;
                    // Overflow with no wrapping keeps the title on one line; only the explicit
                    // newline below starts a second one.
                    nameText.overflowMode = TextOverflowModes.Overflow;
                    nameText.textWrappingMode = TextWrappingModes.NoWrap;

                    string baseText = card.Title ?? string.Empty;
                    if (!string.IsNullOrEmpty(card.TitleHex))
                    {
                        baseText = $"<color=#{card.TitleHex.TrimStart('#')}>{baseText}</color>";
                    }

                    // With a subtitle the title shrinks to 16 or 21 instead of 18 or 23. The
                    // subtitle goes on a second line at 72% size and 85% line height, grey unless
                    // SubtitleHex is set.
                    if (!string.IsNullOrEmpty(card.Subtitle))
                    {
                        nameText.fontSize = preferredHeight < 54f ? 16f : 21f;

                        string subtitleColor = !string.IsNullOrEmpty(card.SubtitleHex) ? $"#{card.SubtitleHex.TrimStart('#')}" : "#AAAAAA";
                        nameText.text = $"{baseText}\n<line-height=85%><size=72%><color={subtitleColor}>{card.Subtitle}</color></size></line-height>";
                    }
                    else
                    {
                        nameText.fontSize = preferredHeight < 54f ? 18f : 23f;
                        nameText.text = baseText;
                    }
                }
            }
        }

        // ────────────────────────────────────────────────────────────────
        // Spawns Inline Card Action Buttons (Cloned from native KickButton)
        // ────────────────────────────────────────────────────────────────

        private static GameObject? CreateCardActionButton(Transform cardTransform, GameObject? kickTemplate, PauseMenuRightCardAction action, float btnSize, float xCenter, bool isLeft = false)
        {
            // Clones the card's KickButton into one action button, placed by its centre from the
            // left or right edge. The native Button is swapped for a fresh one that calls only the
            // action's OnClick. Without a template no button is made.
            if (kickTemplate == null)
            {
                Plugin.Log.LogError($"[PauseMenuRightPanel] Cannot spawn card action button '{action.Id}': native KickButton template not found.");
                return null;
            }

            GameObject btnObj = UnityEngine.Object.Instantiate(kickTemplate, cardTransform);
            btnObj.name = isLeft ? $"WELLEBEX_CardLeftBtn_{action.Id}" : $"WELLEBEX_CardBtn_{action.Id}";

            // Start inactive so native Start() method deceptively aborts
            btnObj.SetActive(false);

            RectTransform? btnRT = btnObj.GetComponent<RectTransform>();
            if (btnRT != null)
            {
                // The anchor is the card's left or right edge at mid height, matching the sign of
                // xCenter passed by SpawnCardElement.
                float anchorX = isLeft ? 0f : 1f;
                btnRT.anchorMin = new Vector2(anchorX, 0.5f);
                btnRT.anchorMax = new Vector2(anchorX, 0.5f);
                btnRT.pivot = new Vector2(0.5f, 0.5f);
                btnRT.sizeDelta = new Vector2(btnSize, btnSize);
                btnRT.anchoredPosition = new Vector2(xCenter, 0f);
            }

            // Replace Button component to strip native listeners and prevent Start() restore loops
            Button? existingBtn = btnObj.GetComponent<Button>();
            // These defaults are used when the template has no Button. Otherwise its colours,
            // transition and target graphic are copied here before it is destroyed, since they
            // cannot be read afterwards.
            ColorBlock oldColors = ColorBlock.defaultColorBlock;
            Selectable.Transition oldTransition = Selectable.Transition.ColorTint;
            Graphic? targetGraphic = btnObj.GetComponent<Graphic>();

            if (existingBtn != null)
            {
                oldColors = existingBtn.colors;
                oldTransition = existingBtn.transition;
                targetGraphic = existingBtn.targetGraphic ?? targetGraphic;
                UnityEngine.Object.DestroyImmediate(existingBtn);
            }

            Button wellebexBtn = btnObj.AddComponent<Button>();
            // Navigation is off, as on clickable cards.
            wellebexBtn.navigation = new Navigation { mode = Navigation.Mode.None };
            wellebexBtn.colors = oldColors;
            wellebexBtn.transition = oldTransition;
            wellebexBtn.targetGraphic = targetGraphic;

            // Apply visuals
            ApplyRightButtonVisuals(action, btnObj);

            // The new Button has no listeners but this one, which guards the action's callback the
            // same way card clicks are guarded.
            wellebexBtn.onClick.AddListener(delegate
            {
                try
                {
                    action.OnClick?.Invoke();
                }
                catch (Exception ex)
                {
                    WELLEBEXCrashHandler.HandleException(ex, $"PauseMenuRightCardAction '{action.Id}'", action.OnClick?.Method?.DeclaringType?.Assembly);
                    Plugin.Log.LogError($"[PauseMenuRightPanel] Error in card button '{action.Id}': {ex}");
                }
            });

            // Set visibility based on AlwaysVisible state
            btnObj.SetActive(action.AlwaysVisible);

            // The definition keeps a reference to this clone, replaced each time its card is
            // rebuilt.
            action.SpawnedButtonObject = btnObj;

            return btnObj;
        }

        /// <summary>
        /// Colours an action button. The icon sprite replaces the template's only when one is
        /// given; NormalColor defaults to white and HoverColor to NormalColor.
        /// </summary>
        internal static void ApplyRightButtonVisuals(PauseMenuRightCardAction action, GameObject? btnObj)
        {
            if (action == null || btnObj == null) return;

            Color normalColor = action.NormalColor ?? Color.white;
            Color hoverColor = action.HoverColor ?? normalColor;

            Image? btnImage = btnObj.GetComponent<Image>();
            if (btnImage != null)
            {
                if (action.Icon != null)
                {
                    btnImage.sprite = action.Icon;
                }

                // Keep the graphic white; the tint goes through the canvas renderer
                btnImage.color = Color.white;
                if (btnImage.canvasRenderer != null)
                {
                    // Setting the renderer colour directly shows the normal colour at once; the
                    // Button's ColorTint transition then works on the same renderer colour.
                    btnImage.canvasRenderer.SetColor(normalColor);
                }
            }

            Button? btnComp = btnObj.GetComponent<Button>();
            if (btnComp != null)
            {
                ColorBlock cb = btnComp.colors;
                cb.normalColor = normalColor;
                cb.selectedColor = normalColor;
                cb.highlightedColor = hoverColor;
                // Multiplying a Color by 0.85 scales alpha too, so a white hover gives (0.85,
                // 0.85, 0.85, 0.85) when pressed.
                cb.pressedColor = hoverColor * 0.85f;
                btnComp.colors = cb;
            }
        }

        // ────────────────────────────────────────────────────────────────
        // Spawns Action Button Elements (Cloned from default UI TemplateButton)
        // ────────────────────────────────────────────────────────────────

        private static GameObject? SpawnButtonElement(PauseMenuRightButton buttonDef, Transform parent, GameObject? templateOverride = null)
        {
            // Full-width row buttons are cloned from the override template when one is given,
            // otherwise from the tab controller's ButtonTemplate. With neither, the element is
            // logged and skipped.
            GameObject? template = templateOverride ?? (PauseMenuTabController.Instance != null ? PauseMenuTabController.Instance.ButtonTemplate : null);
            if (template == null)
            {
                Plugin.Log.LogError($"[PauseMenuRightPanel] Cannot spawn button '{buttonDef.Id}': native ButtonTemplate not found.");
                return null;
            }

            GameObject btnObj = UnityEngine.Object.Instantiate(template, parent);

            // Destroy vanilla ButtonFunctions script immediately to prevent it from executing its bindings or breaking custom color blocks
            ButtonFunctions btnFuncs = btnObj.GetComponent<ButtonFunctions>();
            if (btnFuncs != null) UnityEngine.Object.DestroyImmediate(btnFuncs);

            // Destroy vanilla LocalizedTextUI to prevent it from overwriting our custom text on Start()
            LocalizedTextUI loc = btnObj.GetComponentInChildren<LocalizedTextUI>();
            if (loc != null) UnityEngine.Object.DestroyImmediate(loc);

            btnObj.name = $"WELLEBEX_RightBtn_{buttonDef.Id}";
            // Activated before styling; the scripts that could overwrite the text or colours are
            // already gone.
            btnObj.SetActive(true);

            ApplyButtonVisuals(buttonDef, btnObj);

            Button? wellebexBtn = btnObj.GetComponent<Button>();
            if (wellebexBtn != null)
            {
                // A fresh event replaces the template's whole onClick, persistent listeners
                // included, so the clone runs only this button's callback.
                wellebexBtn.onClick = new Button.ButtonClickedEvent();
                wellebexBtn.interactable = buttonDef.Interactable;

                wellebexBtn.onClick.AddListener(delegate
                {
                    try
                    {
                        buttonDef.OnClick?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        WELLEBEXCrashHandler.HandleException(ex, $"PauseMenuRightButton '{buttonDef.Id}'", buttonDef.OnClick?.Method?.DeclaringType?.Assembly);
                        Plugin.Log.LogError($"[PauseMenuRightPanel] Error in button '{buttonDef.Id}' OnClick: {ex}");
                    }
                });
            }

            return btnObj;
        }

        /// <summary>
        /// Sizes a row button to the same 989-unit width as cards and sets its background, label
        /// and interactable state. It can be run again on a spawned button.
        /// </summary>
        internal static void ApplyButtonVisuals(PauseMenuRightButton buttonDef, GameObject? btnObj)
        {
            if (buttonDef == null || btnObj == null) return;

            float preferredHeight = Mathf.Max(24f, buttonDef.Height);

            // Size and layout constraints
            RectTransform? btnRT = btnObj.GetComponent<RectTransform>();
            if (btnRT != null)
            {
                btnRT.sizeDelta = new Vector2(989f, preferredHeight);
            }
            LayoutElement? le = btnObj.GetComponent<LayoutElement>();
            if (le == null) le = btnObj.AddComponent<LayoutElement>();
            le.minWidth = 989f;
            le.preferredWidth = 989f;
            le.minHeight = preferredHeight;
            le.preferredHeight = preferredHeight;
            le.flexibleHeight = 0f;

            // Background color
            if (!string.IsNullOrEmpty(buttonDef.BackgroundHex))
            {
                // A colour that UIUtils.ParseColor cannot read leaves the template's background as
                // it was.
                Color? bgHexColor = UIUtils.ParseColor(buttonDef.BackgroundHex);
                if (bgHexColor.HasValue)
                {
                    Image? image = btnObj.GetComponent<Image>();
                    if (image != null)
                    {
                        image.color = bgHexColor.Value;
                    }
                }
            }

            // Label text style
            TextMeshProUGUI? label = btnObj.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null)
            {
                label.richText = true;
                // The label is upper-cased before any colour tag is added, so the tag's hex is
                // left as given.
                string baseText = buttonDef.Label.ToUpperInvariant();
                if (!string.IsNullOrEmpty(buttonDef.TextHex))
                {
                    label.text = $"<color=#{buttonDef.TextHex.TrimStart('#')}>{baseText}</color>";
                }
                else
                {
                    label.text = baseText;
                }

                // Scale text for compact rows
                if (preferredHeight < 56f)
                {
                    // Below 56 units, auto-sizing is turned off and the size is 52% of the height,
                    // held between 14 and 28. A 40-tall row gets 20.8; a 24-tall row gets 12.48,
                    // raised to 14. Taller rows keep the template's sizing.
                    label.enableAutoSizing = false;
                    label.fontSize = Mathf.Clamp(preferredHeight * 0.52f, 14f, 28f);
                }
            }

            Button? btn = btnObj.GetComponent<Button>();
            if (btn != null)
            {
                btn.interactable = buttonDef.Interactable;
            }
        }

        // ────────────────────────────────────────────────────────────────
        // Reflection Helpers (Accessing vanilla GameObjects)
        // ────────────────────────────────────────────────────────────────

        private static GameObject? FindEscapePlayerPrefab()
        {
            // Reads InGameUI's private escapePlayerPrefab field by reflection. Any failure is
            // swallowed, and the search falls back to a card already present under the native
            // list, inactive ones included.
            if (StaticInstance<InGameUI>.Instance != null)
            {
                try
                {
                    var field = typeof(InGameUI).GetField("escapePlayerPrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (field?.GetValue(StaticInstance<InGameUI>.Instance) is EscapePlayerUI prefab && prefab != null)
                    {
                        return prefab.gameObject;
                    }
                }
                catch
                {
                }
            }

            if (_vanillaPlayersListObj != null)
            {
                // This fallback returns a live card from the scene, not a prefab, so clones made
                // from it start from its current state.
                EscapePlayerUI ui = _vanillaPlayersListObj.GetComponentInChildren<EscapePlayerUI>(true);
                if (ui != null)
                {
                    return ui.gameObject;
                }
            }

            return null;
        }

        private static GameObject? FindVanillaPlayersContainer()
        {
            // Same reflection approach on InGameUI's private escapePlayerParent, taking the
            // Transform stored there as the native list.
            if (StaticInstance<InGameUI>.Instance != null)
            {
                try
                {
                    var field = typeof(InGameUI).GetField("escapePlayerParent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (field?.GetValue(StaticInstance<InGameUI>.Instance) is Transform t && t != null)
                    {
                        return t.gameObject;
                    }
                }
                catch
                {
                }
            }

            // Absolute fallback
            GameObject canvasGo = GameObject.Find("InGameUICanvas");
            // GameObject.Find returns only active objects, so this path-based fallback finds
            // nothing while the canvas is inactive. Transform.Find then walks the given path down
            // from the canvas.
            if (canvasGo != null)
            {
                Transform t = canvasGo.transform.Find("pausePanel/Players/Players");
                if (t != null) return t.gameObject;
            }

            return null;
        }
    }
}
