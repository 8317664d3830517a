// Stand-in for the Google Play Games sign-in service (plain): the player is never signed in;
// Authenticate answers false on a later frame.
using System;
using GooglePlayGames.BasicApi;
using StubServices;

namespace GooglePlayGames.BasicApi {
    public struct PlayGamesClientConfiguration {
        public class Builder {
            public Builder RequestServerAuthCode(bool forceRefresh) {
                return this;
            }

            public PlayGamesClientConfiguration Build() {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames {
    public class PlayGamesPlatform {
        private static PlayGamesPlatform ms_instance;

        public static PlayGamesPlatform Instance {
            get {
                if (ms_instance == null) {
                    ms_instance = new PlayGamesPlatform();
                }
                return ms_instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) {
        }

        public static PlayGamesPlatform Activate() {
            return Instance;
        }

        /// <summary>
        /// Always false in this stub, whereas Play Games answers true once the player has signed
        /// in.
        /// </summary>
        public bool IsAuthenticated() {
            return false;
        }

        /// <summary>
        /// The callback always gets false here, whereas Play Games would try to sign the player in.
        /// </summary>
        public void Authenticate(Action<bool> callback) {
            NextFrame.Post(() => callback(false));
        }

        public void SignOut() {
        }

        public string GetUserDisplayName() {
            return string.Empty;
        }

        public string GetUserId() {
            return "0";
        }

        public string GetServerAuthCode() {
            return null;
        }

        public void GetAnotherServerAuthCode(bool reAuthenticateIfNeeded, Action<string> callback) {
            NextFrame.Post(() => callback(null));
        }
    }
}
