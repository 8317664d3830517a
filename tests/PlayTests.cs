/*
 * Plays the local game through GameRun commands (waits, clicks, taps, drags, pinches, key presses)
 * and reads the printed screen report to check the start, the camera controls, brick moves, the
 * computer's turn, pause and game over. The later tests skip the input commands: they set brick
 * transforms and GameManager fields and step PlayerLoop directly. This checks when a brick counts
 * as pulled out, laid up or fallen, and how turns go round. StartGame brings each test to a
 * started game in a mode. Pull, which OnlineTests also uses, finds a brick through the `bricks`
 * command, taps it and drags it.
 */
using System;
using System.Globalization;
using UnityEngine;
using Xunit;

namespace Tests {
    /// <summary>
    /// The local game driven through the start's commands, then the turn rules that the game rests
    /// on, checked on a started game.
    /// </summary>
    public class PlayTests {
        // The front brick of layer 15 (its bricks lie across the view): seen whole from the start
        // view, pulled out sideways, and pushed into the tower it knocks the back brick out.
        internal const int FRONT_BRICK = 47;
        // An outer brick of layer 14, lying towards the view: a tap on its near end pushes it along.
        private const int SIDE_BRICK = 44;

        [Fact]
        public void VersusComputerStartsOnTheTowerAndShowsTheBriefOnTheFirstGameOnly() {
            GameRun run = StartGame("PVC");
            string screen = run.Screen();

            Assert.Contains("[Play]", screen);
            Assert.Contains("[Brief]", screen);
            Assert.Contains("play: turn of Player, PullOut, 54 bricks in 18 layers", screen);

            // Dismisses the brief, quits and starts a second game in the same run; this time the
            // brief is not shown.
            run.Do("click ButtonOk", "click Pause", "click Quit", "wait 2", "click PVC", "wait 1", "click Play", "wait 3");
            screen = run.Screen();
            Assert.Contains("play: turn of Player, PullOut, 54 bricks in 18 layers", screen);
            Assert.DoesNotContain("[Brief]", screen);
        }

        [Fact]
        public void TapSelectsNudgesAndAPulledBrickIsPutUpAndEndsTheTurn() {
            GameRun run = StartGame("PVC");
            // The first tap on the near end selects the brick.
            run.Do(Tap(NearEnd(SIDE_BRICK)), "wait 3");
            Assert.Contains("brick " + SIDE_BRICK + " selected", run.Screen());

            float z = Brick(SIDE_BRICK).position.z;
            // A second tap on the already selected brick pushes it along z by more than 0.01.
            run.Do(Tap(NearEnd(SIDE_BRICK)), "wait 1");
            Assert.True(Brick(SIDE_BRICK).position.z > z + 0.01f, "a tap on the selected brick nudges it");

            // Dragging the front brick 500 pixels sideways pulls it out. Once it is put up, the
            // tower still has 54 bricks but now in 19 layers, and the computer's turn begins.
            Pull(run, FRONT_BRICK, 500f, 0f);
            run.Do("wait 4");
            string screen = run.Screen();
            Assert.Contains("play: turn of Computer, PullOut, 54 bricks in 19 layers", screen);
            Assert.Contains("\"Opponent's turn\"", screen);
        }

        [Fact]
        public void DragTurnsAndRaisesTheCameraAndPinchZoomsIt() {
            GameRun run = StartGame("PVC");
            Transform camera = Camera.main.transform;

            // A 500 pixel horizontal drag over one second turns the camera around the tower, so
            // its yaw falls between 45 and 135 degrees.
            run.Do("drag 100 1700 600 1700 1", "wait 1");
            Assert.InRange(camera.eulerAngles.y, 45f, 135f);

            float height = camera.position.y;
            // A 500 pixel upward drag lowers the camera by more than one unit.
            run.Do("drag 100 1200 100 1700 1", "wait 1");
            Assert.True(camera.position.y < height - 1f, "an upward drag lowers the camera");

            Vector3 far = camera.localPosition;
            // The pinch gesture must move the camera more than one unit from where it was.
            run.Do("pinch 540 960 200 700 1", "wait 1");
            Assert.True(Vector3.Distance(camera.localPosition, far) > 1f, "spreading fingers zooms in");
        }

        [Fact]
        public void TheComputerCompletesItsTurnAndTheTurnComesBack() {
            GameRun run = StartGame("PVC");
            Pull(run, FRONT_BRICK, 500f, 0f);
            run.Do("wait 4");
            Assert.Contains("turn of Computer", run.Screen());

            // Within 20 seconds the computer pulls and lays up a brick. The new top layer then
            // holds two bricks, the player's and the computer's, and the tower still has 19
            // layers.
            run.Do("wait 20");
            Assert.Contains("play: turn of Player, PullOut, 54 bricks in 19 layers", run.Screen());
            Assert.Equal(2, GameManager.Instance.Tower.UpperLayer.BrickCount);
        }

        // Sent to straighten a full layer (the scene's debug pick), the computer pushes one outer
        // brick, pulls the other and completes its turn.
        [Fact]
        public void TheComputerSentToStraightenAFullLayerStillCompletesItsTurn() {
            GameRun run = StartGame("PVC");
            AIEnemyController.Instance.m_debugActiveStabilizedBrick = GameManager.Instance.Tower.Bricks[31];
            Pull(run, FRONT_BRICK, 500f, 0f);
            run.Do("wait 4");
            Assert.Contains("turn of Computer", run.Screen());

            run.Do("wait 20");
            Assert.Contains("play: turn of Player, PullOut, 54 bricks in 19 layers", run.Screen());
        }

        [Fact]
        public void KnockingABrickOutEndsTheGameWithTheTitleOfTheMode() {
            GameRun run = StartGame("PVC");
            // A vertical drag of 400 pixels pushes the brick into the tower instead of pulling it,
            // which ends the game.
            Pull(run, FRONT_BRICK, 0f, 400f);
            run.Do("wait 4");
            string screen = run.Screen();
            Assert.Contains("[GameOver]", screen);
            Assert.Contains("\"YOU LOSE\"", screen);
            Assert.DoesNotContain("[Play]", screen);
            Assert.Equal(GameManager.PlayState.End, GameManager.Instance.CurrPlayState);

            run = StartGame("PassNPlay");
            Pull(run, FRONT_BRICK, 0f, 400f);
            run.Do("wait 4");
            screen = run.Screen();
            Assert.Contains("\"YOU LOSE\"", screen);
            // In pass and play, the current player's name must appear in the report after the
            // GameOver heading.
            Assert.Contains("\"" + PlayerManager.Instance.CurrPlayer.m_name + "\"", screen.Substring(screen.IndexOf("[GameOver]")));
        }

        [Fact]
        public void PauseStopsTimeResumeGoesOnRestartRebuildsAndQuitReturnsToTheMenu() {
            GameRun run = StartGame("PVC");
            // Escape opens the pause menu, and game time then stands still across a second of
            // waiting.
            run.Do("click ButtonOk", "wait 1", "key escape");
            Assert.Contains("[Pause]", run.Screen());
            float time = Time.time;
            run.Do("wait 1");
            Assert.Equal(time, Time.time);

            run.Do("click Resume", "wait 1");
            Assert.DoesNotContain("[Pause]", run.Screen());
            Assert.True(Time.time > time);

            Pull(run, FRONT_BRICK, 500f, 0f);
            // Restart after a move rebuilds a fresh tower of 18 layers.
            run.Do("wait 1", "click Pause", "click Restart", "wait 3");
            string screen = run.Screen();
            Assert.Contains("play: turn of Player, PullOut, 54 bricks in 18 layers", screen);
            Assert.DoesNotContain("[Pause]", screen);

            run.Do("click Pause", "click Quit", "wait 3");
            screen = run.Screen();
            Assert.Contains("[MainMenu]", screen);
            Assert.DoesNotContain("[Play]", screen);
            // Quit unloads the location and removes every brick from the tower builder.
            Assert.Equal(SkinManager.LoadingState.NotLoaded, SkinManager.Instance.LocationLoadingState);
            Assert.Equal(0, JengaTowerBuilder.Instance.Transform.childCount);
        }

        [Fact]
        public void ABrickIsPulledOutOnlyFartherThanItsLengthAndLaidUpOnlyWhenReleasedOnTop() {
            StartGame("PVC");
            GameManager game = GameManager.Instance;
            GameInputHandler input = GameInputHandler.Instance;
            JengaBrick brick = game.Tower.Bricks[FRONT_BRICK];
            // Selects the brick, marks it as being dragged and makes it kinematic, so the test can
            // place it by setting its transform.
            game.SelectBrick(brick.Transform, true);
            game.IsBrickDragging = true;
            brick.Rigidbody.isKinematic = true;

            // 2.9 units from its place in the layer is still PullOut; at 3.1 the state becomes
            // PutUp and the brick's index is recorded.
            brick.Transform.position = brick.SourcePositionInLayer + Vector3.right * 2.9f;
            PlayerLoop.Run(0.1f);
            Assert.Equal(GameManager.DragState.PullOut, game.CurrDragState);

            brick.Transform.position = brick.SourcePositionInLayer + Vector3.right * 3.1f;
            PlayerLoop.Run(0.1f);
            Assert.Equal(GameManager.DragState.PutUp, game.CurrDragState);
            Assert.Equal(FRONT_BRICK, game.PutUpBrickIndex);

            // Released beside the tower once it is put up: not laid up.
            PlayerLoop.Run(0.5f);
            brick.Transform.position = new Vector3(6f, -0.6f, 0f);
            // After two seconds of settling, the layer count is still 18.
            PlayerLoop.Run(2f);
            Assert.Equal(18, game.Tower.Layers.Count);

            // Resting on the top while still held: not laid up; released: laid up.
            Vector3 top = game.Tower.PutUpOriginPosition;
            brick.Transform.position = top;
            brick.Transform.rotation = game.Tower.PutUpOriginRotation;
            // Simulates holding the brick and dragging it towards one unit below the top point, so
            // it rests on the top while still held.
            input.SimulateStartDrag(brick, top, top);
            input.SimulateDrag(brick, top - Vector3.up);
            PlayerLoop.Run(2f);
            Assert.True(game.Tower.IsBrickOnTopTower(brick));
            Assert.Equal(18, game.Tower.Layers.Count);

            // Ending the drag lays the brick up: a 19th layer appears, the put-up index returns to
            // -1 and nothing stays selected.
            input.SimulateEndDrag();
            PlayerLoop.Run(2f);
            Assert.Equal(19, game.Tower.Layers.Count);
            Assert.Equal(-1, game.PutUpBrickIndex);
            Assert.Null(game.SelectedBrick);
        }

        [Fact]
        public void AFirstLayerBrickOnTheGroundIsNoFallAndAFallOnTheComputersTurnIsAWin() {
            StartGame("PVC");
            GameManager game = GameManager.Instance;
            int ends = 0;
            Action counter = () => ends++;
            GameManager.OnEndGame += counter;

            try {
                // A first layer brick moved onto the ground beside the tower does not end the
                // game.
                Brick(0).position = new Vector3(6f, -0.6f, 0f);
                PlayerLoop.Run(2f);
                Assert.Equal(GameManager.PlayState.Playing, game.CurrPlayState);

                // Passing the turn makes the computer the current player; brick 5 dropped to the
                // ground on the computer's turn ends the game as the player's win.
                game.NextPlayerMove();
                Assert.True(PlayerManager.Instance.CurrPlayer.IsComputer);
                Brick(5).position = new Vector3(-6f, -0.6f, 0f);
                PlayerLoop.Run(2f);
                Assert.Equal(GameManager.PlayState.End, game.CurrPlayState);
                Assert.Contains("\"YOU WON\"", GameStart.ScreenReport.Screen());

                // Calling EndGame raises OnEndGame once. The counter is removed in finally, so
                // later tests never call it.
                game.EndGame();
                Assert.Equal(1, ends);
            }
            finally {
                GameManager.OnEndGame -= counter;
            }
        }

        [Fact]
        public void TheNextPlayerAfterTheLastIsTheFirst() {
            StartGame("PassNPlay");
            PlayerManager players = PlayerManager.Instance;
            // Replaces the players with three human players and starts the game again; two turn
            // changes then reach Cy, so Ann moves first.
            players.RemovePlayers();
            players.AddPlayer("Ann", false, true);
            players.AddPlayer("Bob", false);
            players.AddPlayer("Cy", false);
            GameManager.Instance.StartGame();

            GameManager.Instance.NextPlayerMove();
            GameManager.Instance.NextPlayerMove();
            Assert.Equal("Cy", players.CurrPlayer.m_name);
            GameManager.Instance.NextPlayerMove();
            Assert.Equal("Ann", players.CurrPlayer.m_name);
            // Wrapping round to the first player also resets the drag state to PullOut.
            Assert.Equal(GameManager.DragState.PullOut, GameManager.Instance.CurrDragState);
        }

        private static GameRun StartGame(string mode) {
            GameRun run = new GameRun();
            run.Do("wait 2", "click " + mode, "wait 1", "click Play", "wait 3");
            return run;
        }

        private static Transform Brick(int index) {
            return GameManager.Instance.Tower.Bricks[index].Transform;
        }

        /// <summary>
        /// The brick's screen point as the `bricks` command prints it.
        /// </summary>
        private static Vector2 Point(GameRun run, int index) {
            // Scans the `bricks` output for the line that starts with the index and a space, so 4
            // never matches 47. It then takes the text after "screen (", trims the closing ")",
            // splits it on ", " and parses the two parts culture-invariant; "screen (512.5, 880)"
            // gives (512.5, 880).
            foreach (string line in run.Do("bricks").Split('\n')) {
                if (line.StartsWith(index + " ")) {
                    string[] parts = line.Substring(line.IndexOf("screen (") + 8).TrimEnd(')').Split(", ");
                    return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
                }
            }

            // Reached only when no line matches the index.
            throw new InvalidOperationException("no brick " + index);
        }

        /// <summary>
        /// The screen point of the end of a brick that lies towards the view (its centre is hidden
        /// behind the layer above).
        /// </summary>
        private static Vector2 NearEnd(int index) {
            // Steps 1.35 units along -z from the brick's centre and projects that world point onto
            // the screen.
            return Camera.main.WorldToScreenPoint(Brick(index).position - Vector3.forward * 1.35f);
        }

        private static string Tap(Vector2 point) {
            // Invariant formatting keeps a decimal point whatever the current culture.
            return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", point.x, point.y);
        }

        /// <summary>
        /// Taps the brick, waits for the camera to focus on it, then drags it by the screen offset.
        /// </summary>
        internal static void Pull(GameRun run, int index, float dx, float dy) {
            // The point is read a second time after the wait, because focusing moves the camera
            // and with it the brick's screen position. The drag takes 2 seconds.
            run.Do(Tap(Point(run, index)), "wait 3");
            Vector2 point = Point(run, index);
            run.Do(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} 2", point.x, point.y, point.x + dx, point.y + dy));
        }
    }
}
