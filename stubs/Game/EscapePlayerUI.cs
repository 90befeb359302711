// Stand-in for the game's EscapePlayerUI: a player's card in the pause menu (icon, name, kick button, voice volume).
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EscapePlayerUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Image playerIcon;
    [SerializeField] private TMP_Text playerName;
    [SerializeField] private Button kickButton;
    [SerializeField] private GameObject voiceSide;
    [SerializeField] private Slider voiceChatSlider;

    private PlayerController player;

    internal bool Hovered { get; private set; }

    internal void SetParts(Image icon, TMP_Text name, Button kick, GameObject voice, Slider slider)
    {
        playerIcon = icon; playerName = name; kickButton = kick; voiceSide = voice; voiceChatSlider = slider;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Initialize(PlayerController player)
    {
        if (player == null) return false;
        this.player = player;
        player.Card = this;
        ShowName();
        // Another player's card can kick them and set how loud they are; the local player's card shows the name only.
        kickButton.gameObject.SetActive(!player.IsMine);
        voiceSide.SetActive(!player.IsMine);
        kickButton.onClick.AddListener(() => Destroy(this.player.gameObject));
        voiceChatSlider.SetValueWithoutNotify(player.VoicechatVolume);
        voiceChatSlider.onValueChanged.AddListener(v => this.player.VoicechatVolume = v);
        return true;
    }

    internal void ShowName() => playerName.text = player.PlayerData.username;

    internal void ShowVolume(float volume) => voiceChatSlider.SetValueWithoutNotify(volume);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPointerEnter(PointerEventData eventData)
    {
        Hovered = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPointerExit(PointerEventData eventData)
    {
        Hovered = false;
    }
}
