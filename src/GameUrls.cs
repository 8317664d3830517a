using Velralix.Common;

/// <summary>
/// The links the game opens, set in the scene.
/// </summary>
public class GameUrls : Singleton<GameUrls> {
    public string m_rateLink;
    public string m_gamesLink;

    /// <summary>
    /// The store page where the player rates the app.
    /// </summary>
    public string RateLink => m_rateLink;

    /// <summary>
    /// The page with the publisher's other games.
    /// </summary>
    public string GamesLink => m_gamesLink;
}
