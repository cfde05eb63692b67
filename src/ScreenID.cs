/// <summary>
/// Screen identifiers; None is listed first, so it is the default value.
/// </summary>
public enum ScreenID
{
    None,
    MainLobby,
    Gameplay
}
