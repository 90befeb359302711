// Stand-in for the game's ButtonFunctions: the menu and pause buttons' actions; the button's click calls the one named
// in `function` (the game wires it in the editor, so clones of the button call it too).
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ButtonFunctions : MonoBehaviour
{
    [SerializeField] private string function;

    internal string Function { set => function = value; }

    private void Awake()
    {
        var button = GetComponent<Button>();
        if (button != null && !string.IsNullOrEmpty(function))
            button.onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), this, function));
    }

    public void StartHost_Btn() => SceneManager.LoadScene("Game");

    // The lobby browser is not stood in.
    public void FindGame_Btn() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenSettings_Btn()
    {
        InitUI.Instance.OpenSettings_Btn();
    }

    public void Quit_Btn() => Application.Quit();

    public void Continue_Btn() => StaticInstance<InGameUI>.Instance.SetPauseStatus(false);

    // The Steam invite overlay is not stood in.
    public void Invite_Btn() { }

    // The lobby is not stood in.
    public void ReturnToLobby_Btn() { }

    public void ReturnToMainMenu_Btn() => SceneManager.LoadScene("MainMenu");
}
