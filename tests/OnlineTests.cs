/*
 * Drives the game through GameRun commands (waits, clicks and screen reports) to check online
 * matchmaking and the online match, with the test itself playing the opponent's device. StartMatch
 * adds a second player to the room and raises the ready event that device would send. Later
 * network events reach the game through PhotonNetwork.OnEventCall, with the rival's ID as sender.
 * Failures are produced by calling NetworkManager callbacks directly. Every test ends in Leave,
 * which disconnects and runs one frame, so the next test begins disconnected.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
    /// <summary>
    /// Online matchmaking and the online match on the Photon stand-in: one client a process, the
    /// opponent's device stood in for by PhotonNetwork.AddOtherPlayer and the events it would
    /// send. Photon's state outlives a run, so every test leaves the room at its end.
    /// </summary>
    public class OnlineTests {
        /// <summary>
        /// Name of the confirm button on popups; clicking it dismisses the popup shown after a
        /// failed connection or a failed rejoin.
        /// </summary>
        private const string POPUP_OK = "ButtonOk";

        [Fact]
        public void OnlinePlayWaitsAloneInANewRoomAndCancelGoesBack() {
            GameRun run = new GameRun();

            try {
                // The very short waits let each matchmaking status be read in turn before the next
                // one replaces it.
                run.Do("wait 2", "click Online", "click Play");
                Assert.Contains("Finding a game...", run.Screen());
                run.Do("wait 0.01");
                Assert.Contains("Creating a room...", run.Screen());
                run.Do("wait 0.01");
                Assert.Contains("Waiting for an opponent...", run.Screen());
                // Only this device is in the new room.
                Assert.Single(PhotonNetwork.playerList);

                // Cancel disconnects and goes back to the online menu with its Play button shown.
                run.Do("click Cancel", "wait 1");
                Assert.False(PhotonNetwork.connected);
                Assert.Contains("(Play)", run.Screen());
                Assert.DoesNotContain("Waiting for an opponent...", run.Screen());
            }
            finally {
                Leave();
            }
        }

        [Fact]
        public void FailedConnectionShowsItsPopupAndGoesBack() {
            GameRun run = new GameRun();

            try {
                run.Do("wait 2", "click Online");
                // Clicked without running a frame, so Photon has not answered yet.
                Object.FindObjectsOfType<Button>().First(b => b.name == "Play").onClick.Invoke();
                Assert.Contains("Connecting...", run.Screen());

                // The failure callback is called directly, as a failed connect would call it; the
                // cause passed is the enum's default value.
                NetworkManager.Instance.OnFailedToConnectToPhoton(default(DisconnectCause));
                run.Do("wait 1");
                string failed = run.Screen();
                Assert.Contains("Could not connect to the server.", failed);
                // While the failure popup is up, Cancel is disabled, so the popup's own button is
                // the only way back.
                Assert.Contains("(Cancel, disabled)", failed);

                run.Do("click " + POPUP_OK, "wait 1");
                Assert.False(PhotonNetwork.connected);
                Assert.DoesNotContain("Connection failed", run.Screen());
                Assert.Contains("(Play)", run.Screen());
            }
            finally {
                Leave();
            }
        }

        [Fact]
        public void UnfinishedMatchOffersToReturnYesFailsToRejoinNoRelabelsPlay() {
            GameRun run = new GameRun();

            try {
                run.Do("wait 2");
                // Saves a room name and a match state as a multiplayer game would, then clears the
                // flag so the menu opens offline with an unfinished match on record.
                GameManager.Instance.IsMultiplayerGame = true;
                GameManager.Instance.SaveMultiplayerRoom("lost-room");
                GameManager.Instance.SaveGameMatchStateInMultiplayer(0);
                GameManager.Instance.IsMultiplayerGame = false;

                run.Do("click Online");
                // With a saved match on record, the Online Play button is relabelled to return to
                // it.
                Assert.Contains("\"RETURN TO GAME\"", run.Screen());
                run.Do("click Play", "wait 1");
                Assert.Contains("Return to it?", run.Screen());
                // ButtonLeft accepts the offer; the rejoin fails and its popup appears.
                run.Do("click ButtonLeft", "wait 1");
                Assert.Contains("Could not return to the game.", run.Screen());
                run.Do("click " + POPUP_OK, "wait 1");
                Assert.False(PhotonNetwork.connected);

                // Opening the offer again and declining it with ButtonRight forgets the unfinished
                // match and restores the Play label.
                run.Do("click Play", "wait 1", "click ButtonRight", "wait 1");
                Assert.Contains("\"PLAY\"", run.Screen());
                Assert.False(GameManager.Instance.WasUnfinishedMatch);
            }
            finally {
                Leave();
            }
        }

        [Fact]
        public void OnlineMatchStartsWhenAnOpponentJoinsAndTheirConcessionIsAWin() {
            GameRun run = new GameRun();

            try {
                // StartMatch left this device as the room's creator, and it is the master player
                // holding the first turn.
                PhotonPlayer rival = StartMatch(run);
                string play = run.Screen();
                // A freshly built tower: 54 bricks, three to a layer.
                Assert.Contains("54 bricks in 18 layers", play);
                Assert.True(NetworkManager.Instance.IsMasterPlayer);

                // The concession arrives as an event with no content; the 3 second wait lets the
                // game over screen appear.
                PhotonNetwork.OnEventCall((byte)NetworkEventType.PlayerConceded, null, rival.ID);
                run.Do("wait 3");
                Assert.Contains("YOU WON", run.Screen());
            }
            finally {
                Leave();
            }
        }

        [Fact]
        public void TurnPassesByOwnershipAndTheMastersMovesAreFollowed() {
            GameRun run = new GameRun();

            try {
                PhotonPlayer rival = StartMatch(run);
                // Passing control to the next player, the rival, means this device is no longer
                // master, and the screen reports the rival's turn.
                NetworkManager.Instance.TransferControl(PlayerManager.Instance.GetNextPlayer());
                run.Do("wait 0.1");
                Assert.False(NetworkManager.Instance.IsMasterPlayer);
                Assert.Contains("turn of Rival", run.Screen());

                JengaTower tower = GameManager.Instance.Tower;
                // Takes the tower's current brick data and alters one brick in the middle,
                // building the content of the master's move-completed event: brick numbers,
                // positions and rotations in matching arrays. With 54 bricks, moved is 27.
                tower.GetBricksData(out int[] numbers, out Vector3[] positions, out Quaternion[] rotations);
                int moved = positions.Length / 2;
                positions[moved] = new Vector3(0f, 11.1f, 0f);
                rotations[moved] = Quaternion.Euler(0f, 90f, 0f);

                object[] move = new object[] { numbers, positions, rotations };
                PhotonNetwork.OnEventCall((byte)NetworkEventType.MasterPlayerMoveCompleted, move, rival.ID);
                // Handling the event places the brick at once, before any frame runs.
                Assert.Equal(positions[moved], tower.Bricks[moved].Transform.position);
                Assert.True(Quaternion.Angle(rotations[moved], tower.Bricks[moved].Transform.rotation) < 0.01f);

                // The rival's view stream: its selected brick, its drag line and the brick it moves.
                Vector3 lifted = positions[moved] + Vector3.up * 0.2f;
                // A reading stream (its first argument false) over this array hands the
                // synchronizer its values in order: the selected index and a flag, two points,
                // then matching arrays of the moved bricks' indices, positions and rotations.
                object[] state = { moved, true, Vector3.zero, Vector3.one, new[] { moved }, new[] { lifted }, new[] { rotations[moved] } };
                SelectAndDragBrickSynchronizer.Instance.OnPhotonSerializeView(new PhotonStream(false, state), new PhotonMessageInfo());
                run.Do("wait 1");
                Assert.Equal(moved, GameManager.Instance.SelectedBrick.Index);
                // The drag view is shown, and the moved brick ends within 0.01 of the lifted
                // position.
                Assert.True(GameManager.Instance.m_dragView.gameObject.activeSelf);
                Assert.True(Vector3.Distance(lifted, tower.Bricks[moved].Transform.position) < 0.01f);
            }
            finally {
                Leave();
            }
        }

        [Fact]
        public void TurnTimeOutEndsTheMatch() {
            GameRun run = new GameRun();

            try {
                StartMatch(run);
                // Nothing is played for 76 seconds, so the turn timer runs out on this device's
                // turn, and that counts as a loss.
                run.Do("wait 76");
                Assert.Contains("YOU LOSE", run.Screen());
            }
            finally {
                Leave();
            }
        }

        [Fact]
        public void FinishedMatchTurnsAJoiningPlayerAway() {
            GameRun run = new GameRun();

            try {
                PhotonPlayer rival = StartMatch(run);
                // The rival's leaving is sent as an event and the rival is then removed from the
                // room, which ends the match as a win.
                PhotonNetwork.OnEventCall((byte)NetworkEventType.PlayerLeft, null, rival.ID);
                PhotonNetwork.RemoveOtherPlayer(rival);
                run.Do("wait 3");
                Assert.Contains("YOU WON", run.Screen());

                // A player joining after the match has ended is not kept: after a frame the room
                // again holds only this device.
                PhotonNetwork.AddOtherPlayer(3, "Rival");
                run.Do("wait 0.1");
                Assert.Single(PhotonNetwork.playerList);
            }
            finally {
                Leave();
            }
        }

        [Fact]
        public void NextMatchStartsWithTheMasterControllingTheViewsAndNoTurnChange() {
            GameRun run = new GameRun();

            try {
                PhotonPlayer rival = StartMatch(run);
                // The first match ends with the rival holding the turn. Control passes to the
                // rival before it concedes and leaves, then the game over popup is dismissed and
                // Quit returns to the menu.
                NetworkManager.Instance.TransferControl(PlayerManager.Instance.GetNextPlayer());
                run.Do("wait 0.1");
                PhotonNetwork.OnEventCall((byte)NetworkEventType.PlayerConceded, null, rival.ID);
                PhotonNetwork.RemoveOtherPlayer(rival);
                run.Do("wait 3", "click ButtonOk", "click Quit", "wait 3");

                int turnChanges = 0;
                // Counts every ownership transfer finished while the next match starts.
                NetworkManager.OnNetworkOwnershipTransferFinished += (a, b) => turnChanges++;
                // Adds a WriteProbe to each network view, so every write this device makes through
                // a view in the next match is counted.
                WriteProbe[] probes = NetworkManager.Instance.m_photonViews.Select(WriteProbe.Watch).ToArray();
                StartMatch(run, "click Online", "click Play");
                Assert.True(NetworkManager.Instance.IsMasterPlayer);
                // Each view is written by this device, so it controls all of them, and starting
                // the match made no turn change.
                Assert.All(probes, probe => Assert.True(probe.Writes > 0));
                Assert.Equal(0, turnChanges);
            }
            finally {
                Leave();
            }
        }

        // A move left unanswered when the match is quit, then in the next match a move whose
        // opponent leaves before answering: the turn still passes on.
        [Fact]
        public void AMoveTheLeavingOpponentNeverAnswersPassesTheTurnInTheNextMatchToo() {
            GameRun run = new GameRun();

            try {
                PhotonPlayer rival = StartMatch(run);
                // Pulls the front brick out as the master's move. After 4 seconds the match is
                // quit from pause while that move's answer is still outstanding.
                PlayTests.Pull(run, PlayTests.FRONT_BRICK, 500f, 0f);
                run.Do("wait 4", "click Pause", "click Quit", "wait 3");
                PhotonNetwork.RemoveOtherPlayer(rival);

                // In the second match the same move is made, but this time the rival leaves while
                // this device still holds the turn.
                rival = StartMatch(run, "click Online", "click Play");
                PlayTests.Pull(run, PlayTests.FRONT_BRICK, 500f, 0f);
                run.Do("wait 4");
                Assert.True(NetworkManager.Instance.IsMasterPlayer);
                PhotonNetwork.RemoveOtherPlayer(rival);
                run.Do("wait 1");
                // The rival's leaving passes the turn on anyway: this device is no longer master
                // and the rival's turn is shown.
                Assert.False(NetworkManager.Instance.IsMasterPlayer);
                Assert.Contains("turn of Rival", run.Screen());
            }
            finally {
                Leave();
            }
        }

        [Fact]
        public void ConcurrentUserLimitEndsOnlinePlayInItsPopup() {
            GameRun run = new GameRun();

            try {
                run.Do("wait 2", "click Online");
                Object.FindObjectsOfType<Button>().First(b => b.name == "Play").onClick.Invoke();
                // The cause callback comes first and the disconnect second. The single popup shown
                // must be the one for the concurrent user limit, and the generic failure text must
                // be absent.
                NetworkManager.Instance.OnConnectionFail(DisconnectCause.MaxCcuReached);
                NetworkManager.Instance.OnDisconnectedFromPhoton();
                run.Do("wait 1");
                Assert.Equal((int)PopupType.FailedConnectionCCULimitReached, Object.FindObjectsOfType<UIPopup>().Single().PopupID);
                Assert.DoesNotContain("Could not connect to the server.", run.Screen());
            }
            finally {
                Leave();
            }
        }

        /// <summary>
        /// Counts the writing streams a view hands the components it observes.
        /// </summary>
        private class WriteProbe : MonoBehaviour, IPunObservable {
            /// <summary>
            /// Number of serialize calls made with a writing stream; reading calls add nothing.
            /// </summary>
            public int Writes;

            /// <summary>
            /// Attaches the probe to the view's object and adds it to the view's observed
            /// components, so the view serializes it along with the others.
            /// </summary>
            public static WriteProbe Watch(PhotonView view) {
                WriteProbe probe = view.gameObject.AddComponent<WriteProbe>();
                view.ObservedComponents.Add(probe);
                return probe;
            }

            public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
                Writes += stream.isWriting ? 1 : 0;
            }
        }

        /// <summary>
        /// Online Play waits in a new room; an opponent with the same setup joins, this device (the
        /// master) loads the location and builds the tower, and the opponent's device answers that
        /// it is ready.
        /// </summary>
        private static PhotonPlayer StartMatch(GameRun run, params string[] toOnlinePlay) {
            // With no steps given, it starts from a fresh run: wait for the menu, open Online,
            // press Play.
            run.Do(toOnlinePlay.Length > 0 ? toOnlinePlay : new[] { "wait 2", "click Online", "click Play" });
            run.Do("wait 1");

            PhotonPlayer rival = PhotonNetwork.AddOtherPlayer(2, "Rival");
            // Copies the local player's custom properties key by key into a new Hashtable, then
            // sets that table on the rival, which is added with ID 2.
            Hashtable properties = new Hashtable();
            foreach (KeyValuePair<object, object> pair in PhotonNetwork.player.CustomProperties) {
                properties[pair.Key] = pair.Value;
            }
            rival.SetCustomProperties(properties);

            run.Do("wait 3");
            // The "success" content is the ready answer the master waits for; the last wait lets
            // the match begin.
            PhotonNetwork.OnEventCall((byte)NetworkEventType.PlayerReadyToPlay, "success", rival.ID);
            run.Do("wait 1");
            return rival;
        }

        private static void Leave() {
            // Running one frame after disconnecting lets the disconnect take effect before the
            // next test creates its run.
            PhotonNetwork.Disconnect();
            PlayerLoop.RunFrame();
        }
    }
}
