// Stand-in for the game's AllPopups: the kinds of popup PopupManager can show (index into its prefabs).
public enum AllPopups
{
    Menu,
    Alert,
    AcceptDecline,
    Loading
}
