// Stand-in for the game's Popup: a dialog with a title, a message, Yes/No buttons, a close X and a loading spinner.
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
    [SerializeField] private TMP_Text topText;
    [SerializeField] private TMP_Text middleText;
    [SerializeField] private TMP_Text yesText;
    [SerializeField] private TMP_Text noText;
    [SerializeField] private GameObject buttonHolder;
    [SerializeField] private GameObject yesButton;
    [SerializeField] private GameObject noButton;
    [SerializeField] private GameObject closeButton;
    [SerializeField] private bool haveNoButton;
    [SerializeField] private RectTransform loadingTransform;

    public bool DisposeOnButtonClick = true;

    private Action onYes;
    private Action onNo;
    private bool disposed;

    internal void Setup(Action onYes, Action onNo, float duration)
    {
        this.onYes = onYes;
        this.onNo = onNo;
        yesButton.GetComponent<Button>().onClick.AddListener(ClickYes_Btn);
        noButton.GetComponent<Button>().onClick.AddListener(ClickNo_Btn);
        closeButton.GetComponent<Button>().onClick.AddListener(Close_Btn);
        if (duration > 0f) StartCoroutine(CloseAfter(duration));
    }

    // Built by the scenes: the popup's parts.
    internal void SetParts(TMP_Text top, TMP_Text middle, TMP_Text yes, TMP_Text no, GameObject holder, GameObject yesGo, GameObject noGo, GameObject close, bool hasNo, RectTransform loading)
    {
        topText = top; middleText = middle; yesText = yes; noText = no;
        buttonHolder = holder; yesButton = yesGo; noButton = noGo; closeButton = close;
        haveNoButton = hasNo; loadingTransform = loading;
    }

    public void ClickYes_Btn()
    {
        onYes?.Invoke();
        if (DisposeOnButtonClick) Dispose();
    }

    public void ClickNo_Btn()
    {
        onNo?.Invoke();
        if (DisposeOnButtonClick) Dispose();
    }

    // The close X: the No answer when the popup has one, and the popup closes.
    private void Close_Btn()
    {
        if (haveNoButton) onNo?.Invoke();
        Dispose();
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        if (InitUI.PopupManager != null) InitUI.PopupManager.Remove(this);
        Destroy(gameObject);
    }

    // Shows the spinner; once the condition holds the popup closes and onFinished runs.
    public void SetAsLoadingPopup(WaitUntil condition, Action onFinished)
    {
        buttonHolder.SetActive(false);
        loadingTransform.gameObject.SetActive(true);
        middleText.text = "Loading...";
        StartCoroutine(WaitForLoading(condition, onFinished));
    }

    private IEnumerator WaitForLoading(WaitUntil condition, Action onFinished)
    {
        yield return condition;
        Dispose();
        onFinished?.Invoke();
    }

    private IEnumerator CloseAfter(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        Dispose();
    }
}
