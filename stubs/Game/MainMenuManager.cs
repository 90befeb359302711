// Stand-in for the game's MainMenuManager: the main menu scene's singleton, holding its host button.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuManager : StaticInstance<MainMenuManager>
{
    [SerializeField] private Button hostButton;

    internal Button HostButton { set => hostButton = value; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        Instance = this;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
