/// <summary>
/// What a player list shows: the player against the computer, or players against each other on
/// one device.
/// </summary>
public enum UIScrollType {
    PlayerVSComputer,
    PlayerEachOther
}
