using DigitalRubyShared;
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart {
    /// <summary>
    /// The play part of the main scene: the world a game runs in (game manager, tower, camera rig,
    /// input, computer player), the play, pause and game-over screens, and the LocalGamePrepare,
    /// Play and Restart states.
    /// </summary>
    internal static partial class MainScene {
        /// <summary>
        /// The camera rig (CameraController); the online part adds its PhotonView (BuildNetwork).
        /// </summary>
        public static GameObject CameraRig;

        private static UIElement ms_playScreen;
        private static GameObject ms_localPauseView;
        private static GameObject ms_multiplayerPauseView;
        private static GameObject ms_localGameOverView;
        private static GameObject ms_multiplayerGameOverView;
        private static GameObject ms_timerObject;
        private static TextMeshProUGUI ms_winTitle;
        private static TextMeshProUGUI ms_loseTitle;
        private static TextMeshProUGUI ms_loserName;
        private static UIPopup ms_briefPopup;
        private static Button[] ms_pauseButtons;
        private static Button[] ms_resumeButtons;
        private static Button[] ms_restartButtons;
        private static Button[] ms_quitButtons;
        private static Button[] ms_concedeButtons;

        static partial void BuildWorld() {
            // First, so that the gestures of a frame are recognised before the camera moves in it.
            Make.Add<FingersScript>("FingersScript");
            JengaTower tower = Make.Add<JengaTower>("JengaTower");
            Make.Add<JengaTowerBuilder>("JengaTowerBuilder");

            CameraRig = Make.Object("CameraRig");
            CameraController cameraController = CameraRig.AddComponent<CameraController>();
            GameObject pivot = Make.Object("CameraPivot", CameraRig.transform);
            GameObject mainCamera = Make.Object("MainCamera", pivot.transform);
            mainCamera.tag = "MainCamera";
            // Above the pivot and looking down a little, so that a focused brick's level (the drag
            // plane while pulling out) is seen from above.
            mainCamera.transform.localPosition = new Vector3(0f, 7f, -10f);
            mainCamera.transform.localRotation = Quaternion.Euler(15f, 0f, 0f);
            mainCamera.AddComponent<Camera>();
            mainCamera.AddComponent<Skybox>();
            cameraController.m_cameraPivot = pivot.transform;
            cameraController.m_cameraTransform = mainCamera.transform;

            // GameInputHandler turns finger moves into world moves through it: orthographic, one
            // world unit a screen pixel, so that a swipe across half the screen turns the camera
            // about a quarter turn.
            Camera staticCamera = Make.Add<Camera>("StaticCamera");
            staticCamera.enabled = false;
            staticCamera.orthographic = true;
            staticCamera.orthographicSize = Screen.height / 2f;

            GameObject plane = Make.Object("RaycastPlane");
            plane.layer = Project.RAYCAST_PLANE_LAYER;
            BoxCollider planeBox = plane.AddComponent<BoxCollider>();
            planeBox.size = new Vector3(100f, 100f, 0.01f);
            planeBox.isTrigger = true;
            RaycastPlane raycastPlane = plane.AddComponent<RaycastPlane>();

            GameObject marker = Make.Object("SelectedObject");
            marker.AddComponent<Animator>();
            SelectedObject selectedObject = marker.AddComponent<SelectedObject>();

            GameObject line = Make.Object("DragLine");
            line.AddComponent<LineRenderer>().positionCount = 3;
            DragView dragView = line.AddComponent<DragView>();

            GameManager game = Make.Add<GameManager>("GameManager");
            game.m_tower = tower;
            game.m_selectedObject = selectedObject;
            game.m_raycastPlane = raycastPlane;
            game.m_dragView = dragView;

            GameInputHandler input = Make.Add<GameInputHandler>("GameInputHandler");
            input.m_cameraController = cameraController;
            input.m_staticCamera = staticCamera;
            input.m_hitBrickLayerMask = 1 << Project.BRICK_LAYER;

            Make.Add<AIEnemyController>("AIEnemyController");
            TimeManager timeManager = Make.Add<TimeManager>("TimeManager");
            timeManager.m_moveTime = 75f;
            timeManager.enabled = false;
            Make.Add<PlayerManager>("PlayerManager");
        }

        static partial void BuildPlayScreens() {
            // Built active so that the views inside wake with the scene (as a hidden DoozyUI
            // screen's objects do); the Play state deactivates it in its Init (see BuildPlayStates).
            ms_playScreen = Make.Element("Play", Canvas, "Play", false);
            ms_playScreen.gameObject.SetActive(true);
            Transform play = ms_playScreen.transform;

            ms_pauseButtons = new Button[] { Make.Button("Pause", play).GetComponent<Button>() };
            UIElement stabilization = Make.Element("UI - Stabilization", play);
            Make.Text("StabilizationText", stabilization.transform, "Wait for the tower to settle");

            ms_timerObject = Make.Object("Timer", play, false);
            ms_timerObject.AddComponent<Text>();
            ms_timerObject.AddComponent<UIPlayerTurnTimer>();

            BuildPlayerNameView(play);

            UIElement notification = Make.Element("UIPlayerNotification", Canvas);
            notification.gameObject.AddComponent<UINotification>();
            Make.Text("Title", notification.transform);
            Make.Text("Message", notification.transform);

            Transform pause = Make.Element("Pause", Canvas).transform;
            ms_localPauseView = Make.Object("LocalPause", pause);
            ms_multiplayerPauseView = Make.Object("MultiplayerPause", pause, false);
            ms_resumeButtons = new Button[] { Make.Button("Resume", ms_localPauseView.transform, "Resume").GetComponent<Button>() };

            Transform gameOver = Make.Element("GameOver", Canvas).transform;
            ms_winTitle = Make.Add<TextMeshProUGUI>("WinTitle", gameOver);
            ms_loseTitle = Make.Add<TextMeshProUGUI>("LoseTitle", gameOver);
            ms_loserName = Make.Add<TextMeshProUGUI>("LoserName", gameOver);
            ms_localGameOverView = Make.Object("LocalGameOver", gameOver);
            ms_multiplayerGameOverView = Make.Object("MultiplayerGameOver", gameOver, false);
            BuildMultiplayerGameOverView(ms_multiplayerGameOverView);

            ms_restartButtons = new Button[] {
                Make.Button("Restart", ms_localPauseView.transform, "Restart").GetComponent<Button>(),
                Make.Button("Restart", ms_localGameOverView.transform, "Restart").GetComponent<Button>()
            };
            ms_quitButtons = new Button[] {
                Make.Button("Quit", ms_localPauseView.transform, "Quit").GetComponent<Button>(),
                Make.Button("Quit", ms_multiplayerPauseView.transform, "Quit").GetComponent<Button>(),
                Make.Button("Quit", ms_localGameOverView.transform, "Quit").GetComponent<Button>(),
                Make.Button("Quit", ms_multiplayerGameOverView.transform, "Quit").GetComponent<Button>()
            };
            ms_concedeButtons = new Button[] { Make.Button("Concede", ms_multiplayerPauseView.transform, "Concede").GetComponent<Button>() };

            BuildBriefPopup();
        }

        /// <summary>
        /// The rules popup shown on the first game. A popup of the scene: active while the scene
        /// wakes, so that UIPopupManager finds it, then deactivated by the Play state's Init (see
        /// BuildPlayStates); its button closes it.
        /// </summary>
        private static void BuildBriefPopup() {
            GameObject root = Make.Object("Brief", Canvas);
            root.AddComponent<Canvas>();
            UIElement element = root.AddComponent<UIElement>();
            element.elementName = "Brief";
            element.elementCategory = "Popup";

            ms_briefPopup = root.AddComponent<UIPopup>();
            ms_briefPopup.m_popupName = "Brief";
            ms_briefPopup.m_isAutoHandlingEscapePress = true;
            ms_briefPopup.m_onlyOneInstance = true;

            Make.Text("MessageText", root.transform, "Take turns: pull a brick out of the tower and put it on top. Whoever makes the tower fall loses.");
            UIPopup popup = ms_briefPopup;
            Make.Button("ButtonOk", root.transform, "OK").GetComponent<Button>().onClick.AddListener(() => popup.Hide());
        }

        /// <summary>
        /// The current player's name: the template text first (the view clones it), the background,
        /// and two level badges (an Image with its Text) for the online game.
        /// </summary>
        private static void BuildPlayerNameView(Transform play) {
            GameObject view = Make.Object("PlayerName", play);
            Text name = Make.Text("Name", view.transform);
            name.rectTransform.sizeDelta = new Vector2(400f, 80f);

            Image background = Make.Add<Image>("Background", view.transform);
            background.color = new Color(0f, 0f, 0f, 0.5f);
            background.rectTransform.sizeDelta = new Vector2(400f, 100f);

            UIPlayerLevelView[] levelViews = new UIPlayerLevelView[2];
            for (int i = 0; i < levelViews.Length; i++) {
                Image badge = Make.Add<Image>("Level" + i, view.transform);
                badge.rectTransform.sizeDelta = new Vector2(80f, 80f);
                Make.Text("LevelText", badge.transform);
                levelViews[i] = badge.gameObject.AddComponent<UIPlayerLevelView>();
            }

            UIPlayerNameInPlayView nameView = view.AddComponent<UIPlayerNameInPlayView>();
            nameView.m_posWhenLocalGameMode = new Vector2(0f, -120f);
            nameView.m_posWhenMultiplayerMode = new Vector2(60f, -120f);
            nameView.m_backgroundImage = background;
            nameView.m_levelViews = levelViews;
        }

        private static void BuildMultiplayerGameOverView(GameObject view) {
            UIMultiplayerGameOverView gameOver = view.AddComponent<UIMultiplayerGameOverView>();
            GameObject exp = Make.Object("Exp", view.transform);
            GameObject money = Make.Object("Money", view.transform);
            gameOver.m_expAnimator = exp.AddComponent<Animator>();
            gameOver.m_moneyAnimator = money.AddComponent<Animator>();
            gameOver.m_expCountText = Make.Text("ExpCount", exp.transform);
            gameOver.m_moneyCountText = Make.Text("MoneyCount", money.transform);
        }

        static partial void BuildPlayStates() {
            LocalGamePrepareState prepare = Make.State<LocalGamePrepareState>("LocalGamePrepare", "LocalGamePrepare");
            // The fade covers the loading of the location; the Play state fades out.
            prepare.m_autoFadeOutWhenEnable = false;
            prepare.m_playerScrollPVC = PlayersPVC;
            prepare.m_playerScrollPNP = PlayersPNP;
            Make.Change(prepare.gameObject, "Play", "Play", false);

            PlayState play = Make.State<PlayState>("Play", "Play");
            play.m_autoFadeOutWhenEnable = false;
            // Init deactivates the screen and the popup, after they have woken with the scene.
            play.m_subScreens = new UIElement[] { ms_playScreen, ms_briefPopup.GetComponent<UIElement>() };
            play.m_localPauseView = ms_localPauseView;
            play.m_multiplayerPauseView = ms_multiplayerPauseView;
            play.m_localGameOverView = ms_localGameOverView;
            play.m_multiplayerGameOverView = ms_multiplayerGameOverView;
            play.m_timerObject = ms_timerObject;
            play.m_gameOverWinTitleTextMesh = ms_winTitle;
            play.m_gameOverLossTitleTextMesh = ms_loseTitle;
            play.m_gameOverPlayerNameText = ms_loserName;
            // Both go through the fade, whose end clears the game (PlayState.OnFadeInCompleted).
            Make.Change(play.gameObject, "Restart", "Restart", true);
            Make.Change(play.gameObject, "Quit", "MainMenu", true,
                IState.AnimationMode.InstantActionWhenFaded, IState.AnimationMode.AnimateWhenFaded);

            Wire(ms_pauseButtons, play.Pause);
            Wire(ms_resumeButtons, play.Resume);
            Wire(ms_restartButtons, play.Restart);
            Wire(ms_quitButtons, play.Quit);
            Wire(ms_concedeButtons, play.Concede);

            RestartState restart = Make.State<RestartState>("Restart", "Restart");
            restart.m_autoFadeOutWhenEnable = false;
            Make.Change(restart.gameObject, "LocalGamePrepare", "LocalGamePrepare", false);
        }

        private static void Wire(Button[] buttons, UnityEngine.Events.UnityAction action) {
            foreach (Button button in buttons) {
                button.onClick.AddListener(action);
            }
        }
    }
}
