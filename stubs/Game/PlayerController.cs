// Stand-in for the game's PlayerController (one per player in the game scene) and MultiplayerAuthenticator's
// AuthRequestMessage (the player's data as sent when joining).
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerAuthenticator
{
    public struct AuthRequestMessage
    {
        public string username;
    }
}

public class PlayerController : MonoBehaviour
{
    // The local player's controller, once it is there.
    public sealed class Client
    {
        public bool Enabled;
        public PlayerController Value;
    }

    public static List<PlayerController> AllPlayers { get; } = new List<PlayerController>();
    public static Client PlayerClient { get; } = new Client();

    private float voicechatVolume = 1f;
    internal EscapePlayerUI Card;

    public bool IsMine { get; private set; }
    public MultiplayerAuthenticator.AuthRequestMessage PlayerData { get; private set; }
    public Transform CurrentInterior { get; private set; }

    public float VoicechatVolume
    {
        get => voicechatVolume;
        set { voicechatVolume = value; if (Card != null) Card.ShowVolume(value); }
    }

    public void SetPlayerData(MultiplayerAuthenticator.AuthRequestMessage data, Transform interior)
    {
        PlayerData = data;
        CurrentInterior = interior;
        if (Card != null) Card.ShowName();
    }

    // A player object "Player_<name>" in the active scene; its card is added when the game UI has started.
    internal static PlayerController Spawn(string username, bool isMine)
    {
        var player = new GameObject("Player_" + username).AddComponent<PlayerController>();
        player.IsMine = isMine;
        player.PlayerData = new MultiplayerAuthenticator.AuthRequestMessage { username = username };
        AllPlayers.Add(player);
        if (isMine) { PlayerClient.Value = player; PlayerClient.Enabled = true; }
        var ui = StaticInstance<InGameUI>.Instance;
        if (ui != null && ui.Started)
        {
            ui.AddPlayerCard(player);
            if (!isMine) ui.ShowInfo(new LocalizedString("player_joined", username).SimpleLocalize());
        }
        return player;
    }

    private void OnDestroy()
    {
        AllPlayers.Remove(this);
        if (ReferenceEquals(PlayerClient.Value, this)) { PlayerClient.Value = null; PlayerClient.Enabled = false; }
        if (Card != null) Destroy(Card.gameObject);
        var ui = StaticInstance<InGameUI>.Instance;
        if (ui != null) ui.ShowPlayerCount();
    }
}
