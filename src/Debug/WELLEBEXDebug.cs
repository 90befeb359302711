/*
 * Adds a Debug submenu to the pause-menu drawer whose buttons exercise the library's UI. The
 * buttons clone the game's player card into fake players, add and clear player action buttons with
 * generated icons, rename the local player, show an info banner, log a UI hierarchy dump and
 * trigger a reflection failure. State lives in static fields. _fakePlayerCards holds the cloned
 * cards, which RefreshFakePlayerCards rebuilds whenever WELLEBEXPauseMenu raises
 * OnPlayerCardsRefreshed. _dynamicTestButtons holds the ids of added actions, so they can later be
 * removed and their sprites destroyed. DumpHierarchy walks the settings, popup and main-menu trees
 * through the recursive DumpTransform and writes everything as a single log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WELLEBEX.Core;
using WELLEBEX.Notifications;
using WELLEBEX.PauseMenu;
using WELLEBEX.Popups;
using WELLEBEX.Settings;

namespace WELLEBEX.Debug
{
    public static class WELLEBEXDebug
    {
        /// <summary>
        /// Set once registration succeeds, so the submenu and the event subscription are created
        /// only once; later calls with another drawer are ignored.
        /// </summary>
        private static bool _debugDrawerInitialized = false;
        /// <summary>
        /// Ids of the actions added by this class, in the order they were added; the clear button
        /// walks this list.
        /// </summary>
        private static readonly List<string> _dynamicTestButtons = new List<string>();
        /// <summary>
        /// Cloned card objects; entries can become Unity-null if destroyed elsewhere, so readers
        /// prune or null-check them.
        /// </summary>
        private static readonly List<GameObject> _fakePlayerCards = new List<GameObject>();
        /// <summary>
        /// Counts every cycle press; the modulo at its use picks the preset.
        /// </summary>
        private static int _usernamePresetIndex = 0;
        private static readonly string[] _usernamePresets = new[] { "Telvivan", "Player_123", "Sir_LongUsername_The_Third", "JALNODOR" };
        private static readonly string[] _randomFakeNamesPool = new[] { "Bob", "Telvivan", "Player_7", "JALNODOR", "BobbyChan_2026", "Nightmare_Stalker_99", "Sir_LongUsername_The_Third", "The_Most_Excessively_Long_Username_Ever" };

        public static void RegisterPauseDebugSubsection(PauseMenuDrawer pauseMenuWellebexDrawer)
        {
            // A null drawer returns before the flag is set, so a later call with a real drawer can
            // still register.
            if (_debugDrawerInitialized || pauseMenuWellebexDrawer == null) return;
            _debugDrawerInitialized = true;

            // Keeps the fake cards in step by rebuilding them each time the real player cards are
            // refreshed.
            WELLEBEXPauseMenu.OnPlayerCardsRefreshed += RefreshFakePlayerCards;

            // Create Debug submenu under Pause Menu with custom light blue color
            PauseMenuDrawer debugSubmenu = pauseMenuWellebexDrawer.AddSubmenu("wellebex_lib_pause_debug", "Debug", true, 0, "#4FC3F7");

            // 1. Spawn Fake Player
            debugSubmenu.AddButton("wellebex_dbg_fake_add", "Add Fake Player", () =>
            {
                // Names come from the current count, so they can repeat: after adding Bot_1 to
                // Bot_3 and removing one, the next card is Bot_3 again.
                string fakeUser = $"Bot_{(_fakePlayerCards.Count + 1)}";
                SpawnFakePlayerCard(fakeUser);
            });

            // 2. Remove Last Fake Player
            debugSubmenu.AddButton("wellebex_dbg_fake_rem", "Remove Fake Player", () =>
            {
                if (_fakePlayerCards.Count > 0)
                {
                    // Removes the most recently spawned card; the null check covers a card already
                    // destroyed elsewhere.
                    var last = _fakePlayerCards[_fakePlayerCards.Count - 1];
                    _fakePlayerCards.RemoveAt(_fakePlayerCards.Count - 1);
                    if (last != null) UnityEngine.Object.Destroy(last);
                    WELLEBEXInfoText.Show($"Removed fake player. Remaining: {_fakePlayerCards.Count}", 2f, true, true);
                }
                else
                {
                    WELLEBEXInfoText.Show("No fake players to remove.", 2f, true, true);
                }
            });

            // 3. Clear Fake Players
            debugSubmenu.AddButton("wellebex_dbg_fake_clear", "Clear Fake Players", () =>
            {
                // Destroy is deferred to the end of the frame, so the list can be cleared right
                // after the loop.
                for (int i = 0; i < _fakePlayerCards.Count; i++)
                {
                    if (_fakePlayerCards[i] != null)
                        UnityEngine.Object.Destroy(_fakePlayerCards[i]);
                }
                _fakePlayerCards.Clear();
                WELLEBEXInfoText.Show("Cleared all fake player rows.", 2f, true, true);
            });

            // 4. Dynamic Action Buttons
            debugSubmenu.AddButton("wellebex_dbg_btn_add", "Add Test Action Btn", () =>
            {
                // The index is captured by the click closure, so each action reports its own
                // number; numbering restarts at 1 after a clear because the list is emptied.
                int index = (_dynamicTestButtons.Count + 1);
                string id = $"dbg_action_{index}";
                string tooltip = $"Test Action {index}";
                // A random hue at 0.75 saturation and full value; the same colour drives both the
                // icon and the hover hex.
                Color btnColor = Color.HSVToRGB(UnityEngine.Random.Range(0f, 1f), 0.75f, 1f);
                Sprite icon = CreateDebugButtonIcon(44, btnColor);

                _dynamicTestButtons.Add(id);
                WELLEBEXPauseMenu.AddPlayerActionButton(
                    id,
                    icon,
                    tooltip,
                    (target) =>
                    {
                        string name = (target != null) ? target.PlayerData.username : "Player";
                        WELLEBEXInfoText.Show($"Test Action #{index} clicked on {name}!", 2.5f, true, true);
                    },
                    hoverHex: $"#{ColorUtility.ToHtmlStringRGB(btnColor)}"
                );
                // The total counts every registered player action, not only the ones added here.
                WELLEBEXInfoText.Show($"Added '{tooltip}' ({WELLEBEXPauseMenu.PlayerActions.Count} total actions)", 2f, true, true);
            });

            // 5. Clear Dynamic Action Buttons
            debugSubmenu.AddButton("wellebex_dbg_btn_clear", "Clear Test Action Btns", () =>
            {
                foreach (string id in _dynamicTestButtons.ToArray())
                {
                    // The icon made for the button is released with it.
                    Sprite icon = WELLEBEXPauseMenu.PlayerActions.FirstOrDefault(a => a.Id == id)?.Icon;
                    WELLEBEXPauseMenu.RemovePlayerActionButton(id);
                    if (icon != null)
                    {
                        // Destroying a Sprite does not free its Texture2D, so the texture is
                        // destroyed as well.
                        UnityEngine.Object.Destroy(icon.texture);
                        UnityEngine.Object.Destroy(icon);
                    }
                }
                _dynamicTestButtons.Clear();
                WELLEBEXInfoText.Show("Cleared dynamic test action buttons.", 2f, true, true);
            });

            // 6. Randomize Fake Name Lengths
            debugSubmenu.AddButton("wellebex_dbg_fake_rand_len", "Random Fake Name Len", () =>
            {
                // Destroyed cards are pruned first, because calling GetComponent on a destroyed
                // object throws.
                _fakePlayerCards.RemoveAll(go => go == null);
                if (_fakePlayerCards.Count == 0)
                {
                    // The integer Random.Range excludes its maximum, so the index always falls
                    // within the pool.
                    string randName = _randomFakeNamesPool[UnityEngine.Random.Range(0, _randomFakeNamesPool.Length)];
                    SpawnFakePlayerCard(randName);
                }
                else
                {
                    for (int c = 0; c < _fakePlayerCards.Count; c++)
                    {
                        var handler = _fakePlayerCards[c].GetComponent<FakePlayerCardDebugHandler>();
                        if (handler != null)
                        {
                            string randName = _randomFakeNamesPool[UnityEngine.Random.Range(0, _randomFakeNamesPool.Length)];
                            handler.SetFakeName(randName);
                        }
                    }
                    WELLEBEXInfoText.Show($"Randomized name lengths for {_fakePlayerCards.Count} fake player(s).", 2f, true, true);
                }
            });

            // 7. Cycle Test Username Lengths
            debugSubmenu.AddButton("wellebex_dbg_cycle_name", "Cycle Test Username", () =>
            {
                // The modulo wraps the counter: a count of 5 with 4 presets picks the preset at
                // index 1.
                string nextName = _usernamePresets[_usernamePresetIndex % _usernamePresets.Length];
                _usernamePresetIndex++;

                // Without a local player only the refresh and the banner happen.
                if (PlayerController.PlayerClient.Enabled && PlayerController.PlayerClient.Value != null)
                {
                    PlayerController localPlayer = PlayerController.PlayerClient.Value;
                    MultiplayerAuthenticator.AuthRequestMessage playerData = localPlayer.PlayerData;
                    playerData.username = nextName;
                    // The edited data is applied back through SetPlayerData together with the
                    // player's current interior.
                    localPlayer.SetPlayerData(playerData, localPlayer.CurrentInterior);
                }

                WELLEBEXPauseMenu.RefreshPlayerCards();
                WELLEBEXInfoText.Show("Local username set to: " + nextName, 2.5f, true, true);
            });

            // 8. InfoText Top-Layer Text Banner Test
            debugSubmenu.AddButton("wellebex_dbg_info_text", "Test Info Text", () =>
            {
                WELLEBEXInfoText.Show($"[WELLEBEX Debug] Top-layer InfoText banner test ({DateTime.Now:HH:mm:ss})", 3f, true, true);
            });

            // 9. Full Hierarchy Dump
            debugSubmenu.AddButton("wellebex_dbg_pause_dump", "Dump Hierarchy", () =>
            {
                DumpHierarchy();
                WELLEBEXPopup.ShowInfo("Hierarchy Dumped", "Full Pause Menu & In-Game UI hierarchy exported to BepInEx log.");
            });

            // 10. Intentionally Call Missing Method (API load verification crash test)
            debugSubmenu.AddButton("wellebex_dbg_crash_missing_method", "Test API Crash", () =>
            {
                // If ZUIAPI has no public static method by this name that accepts one string,
                // InvokeMember throws MissingMethodException, and nothing here catches it.
                typeof(ZUIAPI).InvokeMember(
                    "OpenQuantumHoloMenu_v2",
                    BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static,
                    null,
                    null,
                    new object[] { "Sector_7" }
                );
            });
        }

        /// <summary>
        /// Draws a square icon with a soft-edged coloured ring between 0.24 and 0.42 of the size
        /// and a white centre dot inside 0.55 of the inner radius; everything else is transparent.
        /// For size 44 the outer radius is 18.48, the inner radius 10.56 and the dot radius about
        /// 5.81.
        /// </summary>
        private static Sprite CreateDebugButtonIcon(int size, Color color)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
            Color[] pixels = new Color[size * size];
            Vector2 center = new Vector2(size / 2f, size / 2f);
            float outerR = size * 0.42f;
            float innerR = size * 0.24f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center);
                    int idx = (y * size) + x;

                    if (dist >= innerR && dist <= outerR)
                    {
                        // Each edge fades over 1.8 px. At dist 12 with size 44, the inner term is
                        // SmoothStep of 0.8, about 0.896, and the outer term clamps to 1, so alpha
                        // is about 0.896.
                        float alpha = Mathf.SmoothStep(0f, 1f, (outerR - dist) / 1.8f) * Mathf.SmoothStep(0f, 1f, (dist - innerR) / 1.8f);
                        pixels[idx] = new Color(color.r, color.g, color.b, alpha);
                    }
                    else if (dist < (innerR * 0.55f))
                    {
                        // The dot's edge fades over 1.5 px.
                        float dotAlpha = Mathf.SmoothStep(0f, 1f, ((innerR * 0.55f) - dist) / 1.5f);
                        pixels[idx] = new Color(1f, 1f, 1f, dotAlpha);
                    }
                    else
                    {
                        pixels[idx] = Color.clear;
                    }
                }
            }

            tex.SetPixels(pixels);
            // Apply uploads the pixel array to the texture before the sprite is built from it.
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            // The pivot is centred and the sprite covers the whole texture.
            return Sprite.Create(tex, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Stops tracking a card and destroys it; a null card is ignored.
        /// </summary>
        public static void RemoveFakePlayer(GameObject card)
        {
            if (card == null) return;
            _fakePlayerCards.Remove(card);
            UnityEngine.Object.Destroy(card);
        }

        private static void SpawnFakePlayerCard(string name)
        {
            Transform playersTransform = null;
            // First tries the fixed path under the named in-game canvas.
            var canvas = GameObject.Find("InGameUICanvas");
            if (canvas != null)
            {
                playersTransform = canvas.transform.Find("pausePanel/Players/Players");
            }

            // Fallback to finding all active/inactive GameObjects
            if (playersTransform == null)
            {
                // FindObjectsOfTypeAll also returns inactive objects and assets, so the
                // scene.IsValid check keeps only objects that live in a scene.
                var allGOs = Resources.FindObjectsOfTypeAll<GameObject>();
                for (int i = 0; i < allGOs.Length; i++)
                {
                    var go = allGOs[i];
                    // Takes the first object named Players whose parent is also named Players.
                    if (go.name == "Players" && go.transform.parent != null && go.transform.parent.name == "Players" && go.scene.IsValid())
                    {
                        playersTransform = go.transform;
                        break;
                    }
                }
            }

            if (playersTransform == null)
            {
                Plugin.Log.LogWarning("[WELLEBEX Debug] Could not find pause menu Players container.");
                return;
            }

            GameObject templateCard = null;
            // The first child whose name starts with EscapePlayerUI, ignoring case, becomes the
            // template; a fake clone matches too if it comes first.
            for (int j = 0; j < playersTransform.childCount; j++)
            {
                GameObject child = playersTransform.GetChild(j).gameObject;
                if (child.name.StartsWith("EscapePlayerUI", System.StringComparison.OrdinalIgnoreCase))
                {
                    templateCard = child;
                    break;
                }
            }

            if (templateCard == null)
            {
                Plugin.Log.LogWarning("[WELLEBEX Debug] No EscapePlayerUI card found to clone in Players container.");
                return;
            }

            // The clone is parented under the same container and activated, since the template may
            // be inactive.
            GameObject clone = UnityEngine.Object.Instantiate(templateCard, playersTransform);
            clone.name = "EscapePlayerUI_Fake_" + name;
            clone.SetActive(true);

            // Clean cloned action buttons and pre-existing container arrows
            for (int c = clone.transform.childCount - 1; c >= 0; c--)
            {
                // Children are walked backwards because DestroyImmediate detaches each one at
                // once, which would shift later indices.
                GameObject childGo = clone.transform.GetChild(c).gameObject;
                if (childGo.name.StartsWith("WELLEBEX_ActionBtn_") || childGo.name.StartsWith("WELLEBEX_PrevArrow") || childGo.name.StartsWith("WELLEBEX_NextArrow"))
                {
                    UnityEngine.Object.DestroyImmediate(childGo);
                }
            }

            var cloneImg = clone.GetComponent<Image>();
            if (cloneImg != null)
            {
                // The clone's root Image receives pointer raycasts even if the template had them
                // off.
                cloneImg.raycastTarget = true;
            }

            var handler = clone.AddComponent<FakePlayerCardDebugHandler>();
            // The handler is set up with the display name; tracking the clone below lets refresh,
            // rename and remove reach it.
            handler.Setup(name);

            _fakePlayerCards.Add(clone);
            WELLEBEXInfoText.Show($"Spawned fake player '{name}' ({_fakePlayerCards.Count} active)", 2f, true, true);
        }

        public static void RefreshFakePlayerCards()
        {
            // Destroyed cards are pruned before GetComponent is called on them.
            _fakePlayerCards.RemoveAll(go => go == null);
            for (int i = 0; i < _fakePlayerCards.Count; i++)
            {
                var handler = _fakePlayerCards[i].GetComponent<FakePlayerCardDebugHandler>();
                if (handler != null)
                {
                    handler.Rebuild();
                }
            }
        }

        /// <summary>
        /// Builds three sections into one log message. The popup and main-menu sections each sit in
        /// a try/catch, so a failure there appends an error line and the dump continues; the
        /// settings section has no such guard.
        /// </summary>
        public static void DumpHierarchy()
        {
            StringBuilder sb = new StringBuilder();

            // 1. Settings Panel Hierarchy
            sb.AppendLine("=== [WELLEBEX] SETTINGS HIERARCHY DUMP ===");
            GameObject settingsCanvas = WELLEBEXSettings.FindCanvas();
            if (settingsCanvas == null)
            {
                sb.AppendLine("Settings Canvas could not be found in active scene (Settings panel not yet opened).");
            }
            else
            {
                // Only the scroll content is dumped, starting at its children with the default
                // depth limit.
                Transform contentTransform = settingsCanvas.transform.Find("settingsPanel/Panel/Scroll View/Viewport/Content");
                if (contentTransform == null)
                {
                    sb.AppendLine($"Content path not found under canvas '{settingsCanvas.name}'!");
                }
                else
                {
                    sb.AppendLine($"Content: '{contentTransform.name}' (childCount={contentTransform.childCount}, activeSelf={contentTransform.gameObject.activeSelf}, activeInHierarchy={contentTransform.gameObject.activeInHierarchy})");
                    for (int i = 0; i < contentTransform.childCount; i++)
                    {
                        DumpTransform(contentTransform.GetChild(i), sb, "  ");
                    }
                }
            }
            sb.AppendLine("=== [WELLEBEX] END SETTINGS HIERARCHY DUMP ===");

            // 2. Popup Manager & Popup Prefabs Hierarchy
            try
            {
                // If there is no popup manager, the whole popup section is silently left out.
                var pm = InitUI.PopupManager;
                if (pm != null)
                {
                    sb.AppendLine();
                    sb.AppendLine("=== [WELLEBEX] POPUP HIERARCHY DUMP ===");
                    
                    // Dump native popupParent
                    var parentField = typeof(PopupManager).GetField("popupParent", BindingFlags.NonPublic | BindingFlags.Instance);
                    var popupParent = parentField?.GetValue(pm) as Transform;
                    if (popupParent != null)
                    {
                        sb.AppendLine($"PopupParent: '{popupParent.name}' (childCount={popupParent.childCount}, activeSelf={popupParent.gameObject.activeSelf}, inHierarchy={popupParent.gameObject.activeInHierarchy})");
                        for (int i = 0; i < popupParent.childCount; i++)
                        {
                            DumpTransform(popupParent.GetChild(i), sb, "  ");
                        }
                    }
                    else
                    {
                        sb.AppendLine("PopupParent: null");
                    }

                    // Report the active popup count from the manager
                    sb.AppendLine($"Active Popups Reported by Manager: {pm.GetPopupCount}");
                    
                    // Dump popup prefab
                    var prefabField = typeof(PopupManager).GetField("popupPrefab", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The prefab is dumped even though it is not part of the scene.
                    var prefab = prefabField?.GetValue(pm) as Popup;
                    if (prefab != null)
                    {
                        sb.AppendLine($"PopupPrefab: '{prefab.name}'");
                        DumpTransform(prefab.transform, sb, "  ");
                    }
                    sb.AppendLine("=== [WELLEBEX] END POPUP HIERARCHY DUMP ===");
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("[WELLEBEX Popup Dump Error] " + ex.Message);
            }

            // 3. Main Menu Hierarchy
            try
            {
                sb.AppendLine();
                sb.AppendLine("=== [WELLEBEX] MAIN MENU HIERARCHY DUMP ===");
                
                // Try MainMenuManager.hostButton's parent
                var mainMenuManager = MainMenuManager.Instance;
                if (mainMenuManager != null)
                {
                    var hostField = typeof(MainMenuManager).GetField("hostButton", BindingFlags.NonPublic | BindingFlags.Instance);
                    var hostButton = hostField?.GetValue(mainMenuManager) as Selectable;
                    if (hostButton != null)
                    {
                        // The parent of the host button is taken as the container of the main-menu
                        // buttons.
                        Transform buttonsContainer = hostButton.transform.parent;
                        sb.AppendLine($"Main Menu Buttons Container: '{buttonsContainer.name}' under parent '{(buttonsContainer.parent != null ? buttonsContainer.parent.name : "null")}'");
                        // A depth limit of 4 prints at most five levels under each main-menu root.
                        DumpTransform(buttonsContainer, sb, "  ", 0, 4);
                    }
                    else
                    {
                        sb.AppendLine("hostButton field is null on MainMenuManager!");
                    }
                }
                else
                {
                    sb.AppendLine("MainMenuManager.Instance is null! (Not in MainMenu scene?)");
                }

                // Scan all ButtonFunctions in scene
                ButtonFunctions[] btnFuncs = UnityEngine.Object.FindObjectsOfType<ButtonFunctions>();
                sb.AppendLine($"\nDiscovered {btnFuncs.Length} ButtonFunctions instances in scene:");
                HashSet<Transform> hierarchyRoots = new HashSet<Transform>();
                foreach (var bf in btnFuncs)
                {
                    // Objects at the root of the scene use their own transform as the tree root.
                    Transform parent = bf.transform.parent ?? bf.transform;
                    // The HashSet dedupes shared parents, so five buttons under one panel produce
                    // one tree.
                    if (hierarchyRoots.Add(parent))
                    {
                        sb.AppendLine($"\n--- Tree under '{parent.name}' (holding ButtonFunctions on '{bf.gameObject.name}') ---");
                        DumpTransform(parent, sb, "  ", 0, 4);
                    }
                }
                sb.AppendLine("=== [WELLEBEX] END MAIN MENU HIERARCHY DUMP ===");
            }
            catch (Exception ex)
            {
                // Only this section adds the stack trace to its error line.
                sb.AppendLine("[WELLEBEX Main Menu Dump Error] " + ex.Message + "\n" + ex.StackTrace);
            }

            Plugin.Log.LogInfo(sb.ToString());
        }

        /// <summary>
        /// Prints t at currentDepth and recurses into children until currentDepth exceeds maxDepth,
        /// so the default 6 prints seven levels, from depth 0 to 6.
        /// </summary>
        private static void DumpTransform(Transform t, StringBuilder sb, string indent, int currentDepth = 0, int maxDepth = 6)
        {
            if (currentDepth > maxDepth) return;

            var go = t.gameObject;
            var components = go.GetComponents<Component>();
            // GetComponents yields null for missing scripts, and those entries are filtered out
            // before the names are joined.
            string compTypes = string.Join(", ", components.Where(c => c != null).Select(c => c.GetType().Name));

            string rectInfo = "";
            if (t is RectTransform rt)
            {
                // Size and position are rounded to whole numbers; anchors show two decimals.
                rectInfo = $" [size=({rt.sizeDelta.x:0},{rt.sizeDelta.y:0}), pos=({rt.anchoredPosition.x:0},{rt.anchoredPosition.y:0}), anchors=({rt.anchorMin.x:0.00},{rt.anchorMin.y:0.00})-({rt.anchorMax.x:0.00},{rt.anchorMax.y:0.00})]";
            }

            string tmpInfo = "";
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null)
            {
                string fontName = tmp.font != null ? tmp.font.name : "null";
                tmpInfo = $" [TMP_Text: \"{tmp.text}\", font={fontName}, style={tmp.fontStyle}, color={tmp.color}, enabled={tmp.enabled}]";
            }

            // Each line shows the sibling index, name, active flags, optional rect and text
            // details, and all component type names.
            sb.AppendLine($"{indent}- [{t.GetSiblingIndex()}] '{go.name}' (activeSelf={go.activeSelf}, inHierarchy={go.activeInHierarchy}){rectInfo}{tmpInfo} [{compTypes}]");

            // Layout group details
            if (go.TryGetComponent<VerticalLayoutGroup>(out var vlg))
            {
                // Layout and button details go on extra lines, indented four spaces deeper than
                // the object's own line.
                sb.AppendLine($"{indent}    [VerticalLayoutGroup: spacing={vlg.spacing}, padding=({vlg.padding.left},{vlg.padding.right},{vlg.padding.top},{vlg.padding.bottom}), childControl=({vlg.childControlWidth},{vlg.childControlHeight}), childForceExpand=({vlg.childForceExpandWidth},{vlg.childForceExpandHeight}), childAlignment={vlg.childAlignment}]");
            }
            if (go.TryGetComponent<HorizontalLayoutGroup>(out var hlg))
            {
                sb.AppendLine($"{indent}    [HorizontalLayoutGroup: spacing={hlg.spacing}, padding=({hlg.padding.left},{hlg.padding.right},{hlg.padding.top},{hlg.padding.bottom}), childControl=({hlg.childControlWidth},{hlg.childControlHeight}), childForceExpand=({hlg.childForceExpandWidth},{hlg.childForceExpandHeight}), childAlignment={hlg.childAlignment}]");
            }
            if (go.TryGetComponent<LayoutElement>(out var le))
            {
                sb.AppendLine($"{indent}    [LayoutElement: pref=({le.preferredWidth},{le.preferredHeight}), min=({le.minWidth},{le.minHeight}), flex=({le.flexibleWidth},{le.flexibleHeight})]");
            }
            if (go.TryGetComponent<Button>(out var btn))
            {
                sb.AppendLine($"{indent}    [Button: interactable={btn.interactable}, transition={btn.transition}, targetGraphic={(btn.targetGraphic != null ? btn.targetGraphic.name : "null")}]");
            }

            for (int i = 0; i < t.childCount; i++)
            {
                // Each level adds four spaces of indent.
                DumpTransform(t.GetChild(i), sb, indent + "    ", currentDepth + 1, maxDepth);
            }
        }
    }
}
