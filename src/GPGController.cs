using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Velralix.Common;

/// <summary>
/// Sign-in to Google Play Games: activates the platform with a server auth code request (the
/// backend signs in with that code) and answers who is signed in.
/// </summary>
public class GPGController : Singleton<GPGController> {
    public bool IsAuthenticated => PlayGamesPlatform.Instance.IsAuthenticated();

    public string UserDisplayName => PlayGamesPlatform.Instance.GetUserDisplayName();

    private void Awake() {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .RequestServerAuthCode(false)
            .Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Signs in; the callback gets whether the player is signed in afterwards.
    /// </summary>
    public void Authenticate(Action<bool> callback) {
        PlayGamesPlatform.Instance.Authenticate(callback);
    }

    public void SingOut() {
        PlayGamesPlatform.Instance.SignOut();
    }
}
