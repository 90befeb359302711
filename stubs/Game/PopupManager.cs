// Stand-in for the game's PopupManager: shows a popup prefab of a kind under its popup canvas and keeps the open ones.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupManager : MonoBehaviour
{
    [SerializeField] private Transform popupParent;
    [SerializeField] private Popup popupPrefab;
    [SerializeField] private List<Popup> popupPrefabs = new List<Popup>();
    [SerializeField] private List<Popup> activePopups = new List<Popup>();

    public int GetPopupCount => activePopups.Count;

    // Index 0 is the newest popup (the one on top).
    public Popup GetPopup(int index) => activePopups[index];

    // duration > 0 closes the popup after that many seconds; disposeOnButtonClick is its DisposeOnButtonClick.
    public Popup ShowPopup(AllPopups type, Action onYes, Action onNo, float duration, bool disposeOnButtonClick)
    {
        Popup prefab = (int)type < popupPrefabs.Count ? popupPrefabs[(int)type] : popupPrefab;
        Popup popup = Instantiate(prefab, popupParent);
        popup.name = prefab.name;
        popup.DisposeOnButtonClick = disposeOnButtonClick;
        popup.Setup(onYes, onNo, duration);
        activePopups.Insert(0, popup);
        return popup;
    }

    internal void Remove(Popup popup) => activePopups.Remove(popup);

    internal void SetPrefabs(Transform parent, List<Popup> prefabs)
    {
        popupParent = parent;
        popupPrefabs = prefabs;
        popupPrefab = prefabs[(int)AllPopups.Menu];
    }
}
