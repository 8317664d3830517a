/*
 * Builds the menu half of the main scene. It adds the shared managers under Managers and wires
 * AudioController and SFXController to the mixer groups and snapshots Project creates, and
 * UIPopupManager to the popup prefab path. BuildCanvas puts the transition, waiting and popup
 * screens under one Overlays object and looks up UIPopupManager, so it needs BuildManagers to have
 * run first. BuildMenuScreens creates the splash, main menu and options screens and keeps their
 * buttons in static fields. BuildMenuStates reads those fields to attach the states and their
 * transitions, then moves the overlays to the end of the canvas.
 */
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Velralix.AdMediation;

namespace GameStart {
    /// <summary>
    /// The menu part of the main scene: the managers every part relies on, the screens laid over
    /// everything (transition, waiting, notification, popups), the sign-in splash, the main menu
    /// and the options, with their states.
    /// </summary>
    internal static partial class MainScene {
        /// <summary>
        /// MenuScreen and its two sub-screens are set by BuildMenuScreens. PopupParent is set by
        /// BuildCanvas and also given to UIPopupManager as the popups' parent.
        /// </summary>
        public static Transform MenuScreen;
        public static Transform MenuSubScreen;
        public static Transform ProfileSubScreen;
        public static Transform PopupParent;

        /// <summary>
        /// Created in BuildCanvas and moved to the end of the canvas at the end of BuildMenuStates.
        /// It is null until BuildCanvas runs.
        /// </summary>
        private static Transform ms_overlays;
        /// <summary>
        /// Filled by BuildMenuScreens and read by BuildMenuStates, which attaches the state
        /// handlers to them.
        /// </summary>
        private static UIElement ms_menuSubScreen;
        private static UIElement ms_profileSubScreen;
        /// <summary>
        /// A UIButton because MainMenuState takes it as m_rateButton. The others are plain Buttons
        /// because only their onClick gets listeners.
        /// </summary>
        private static UIButton ms_rateButton;
        private static Button ms_optionsButton;
        private static Button ms_profileButton;
        private static Button ms_profileBackButton;
        private static Button ms_optionsBackButton;

        static partial void BuildManagers() {
            // Each manager gets its own child of Managers named after its type. BuildCanvas later
            // finds UIPopupManager by that name.
            Make.Add<SaveSystem>("SaveSystem", Managers).m_dataSecureKey = "menu-save-key";
            Make.Add<PlayerData>("PlayerData", Managers).m_defaultPlayerName = "Player";
            Make.Add<PlayFabController>("PlayFabController", Managers);
            Make.Add<GPGController>("GPGController", Managers);
            Make.Add<InAppPurchaseManager>("InAppPurchaseManager", Managers).m_productIds =
                new string[] { "gems_small", "gems_medium", "gems_large" };
            Make.Add<AdMediationSystem>("AdMediationSystem", Managers).m_projectName = "game";
            Make.Add<AdsController>("AdsController", Managers);

            GameUrls urls = Make.Add<GameUrls>("GameUrls", Managers);
            urls.m_rateLink = "https://example.com/rate";
            urls.m_gamesLink = "https://example.com/games";

            // The groups and snapshots come from Project.RegisterResources. They stay null unless
            // Project.Register has run before this.
            AudioController audio = Make.Add<AudioController>("AudioController", Managers);
            audio.m_musicMixer = Project.MusicGroup;
            audio.m_sfxMixer = Project.SfxGroup;
            audio.m_allSoundingSnapshot = Project.AllSounding;
            audio.m_allMutedSnapshot = Project.AllMuted;
            audio.m_sfxSoundingSnapshot = Project.SfxSounding;
            audio.m_musicSoundingSnapshot = Project.MusicSounding;

            // SFXController's group and its three sources, routed by Source, all use the Tower-SFX
            // group, not the plain SFX group AudioController gets.
            SFXController sfx = Make.Add<SFXController>("SFXController", Managers);
            sfx.m_mixerGroup = Project.TowerSfxGroup;
            sfx.m_majorSource = Source("Major", sfx.transform);
            sfx.m_minorSource = Source("Minor", sfx.transform);
            sfx.m_applauseSource = Source("Applause", sfx.transform);

            Make.Add<StoreDefiner>("StoreDefiner", Managers).m_store = StoreDefiner.Store.GooglePlay;
            Make.Add<SkinManager>("SkinManager", Managers);
            // Uses the same constant Project registers the OneButton and TwoButtons prefabs under,
            // so the loaded paths match.
            Make.Add<UIPopupManager>("UIPopupManager", Managers).m_popupPrefabsPath = Project.POPUPS_PATH;
        }

        /// <summary>
        /// The screens over everything: transition, waiting, the popup background and the popups'
        /// parent (the player notification is the play part's). They move to the end of the canvas once every
        /// screen is built.
        /// </summary>
        static partial void BuildCanvas() {
            // Every overlay screen and the popup parent are children of this one object, so a
            // single reparent in BuildMenuStates moves them all in front.
            ms_overlays = Make.Object("Overlays", Canvas).transform;

            UIController controller = Make.Add<UIController>("UIController", Canvas);
            controller.m_transitionScreen = Make.Element("TransitionScreen", ms_overlays);
            // The controller holds the transition text as a GameObject, not as its Text component.
            controller.m_transitionText = Make.Text("TransitionText", controller.m_transitionScreen.transform, "Loading...").gameObject;
            controller.m_waitingScreen = Make.Element("WaitingScreen", ms_overlays);
            Make.Text("WaitingText", controller.m_waitingScreen.transform, "Please wait...");

            // Like the popup prefabs, the background gets its own Canvas.
            UIElement background = Make.Element("PopupBackground", ms_overlays);
            background.gameObject.AddComponent<Canvas>();
            PopupParent = Make.Object("Popups", ms_overlays).transform;

            // This lookup needs BuildManagers to have created the object named UIPopupManager
            // under Managers.
            UIPopupManager popups = Managers.Find("UIPopupManager").GetComponent<UIPopupManager>();
            popups.m_popupBackgroundElement = background;
            popups.m_popupParent = PopupParent;
            popups.m_sortingOrder = 10;
        }

        /// <summary>
        /// The sign-in splash (shown from the start), the main menu with its "Menu" and "Profile"
        /// sub-screens, and the options.
        /// </summary>
        static partial void BuildMenuScreens() {
            UIElement splash = Make.Element("Authentication", Canvas, null, true);
            Logo(splash.transform);
            Make.Text("SignInText", splash.transform, "Signing in...");

            UIElement menu = Make.Element("MainMenu", Canvas);
            MenuScreen = menu.transform;
            Logo(MenuScreen);

            // Menu and Profile are both children of MenuScreen. BuildMenuStates passes these same
            // names to ShowSubScreen.
            ms_menuSubScreen = Make.Element("Menu", MenuScreen);
            MenuSubScreen = ms_menuSubScreen.transform;
            Make.Button("Online", MenuSubScreen, "ONLINE");
            Make.Button("PassNPlay", MenuSubScreen, "PASS'N'PLAY");
            Make.Button("PVC", MenuSubScreen, "VS COMPUTER");
            ms_profileButton = Make.Button("Profile", MenuSubScreen, "PROFILE").GetComponent<Button>();
            ms_optionsButton = Make.Button("Options", MenuSubScreen, "OPTIONS").GetComponent<Button>();
            ms_rateButton = Make.Button("Rate", MenuSubScreen, "RATE US");

            ms_profileSubScreen = Make.Element("Profile", MenuScreen);
            ProfileSubScreen = ms_profileSubScreen.transform;
            ms_profileBackButton = Make.Button("ProfileBack", ProfileSubScreen, "BACK").GetComponent<Button>();

            UIElement options = Make.Element("Options", Canvas);
            UIOptionsView view = options.gameObject.AddComponent<UIOptionsView>();
            Make.Text("Title", options.transform, "OPTIONS");
            // Toggle returns the UIToggleButton. The Button whose click calls the view is fetched
            // from the same object in the listener lines below.
            view.m_soundButton = Toggle("Sound", options.transform, "SOUND");
            view.m_musicButton = Toggle("Music", options.transform, "MUSIC");

            // This button has no label of its own. Its two child labels are handed to
            // UIButtonView, and index 1, the sign-out label, starts hidden so the sign-in text
            // shows.
            UIButton google = Make.Button("Google", options.transform);
            view.m_loginGoogleButton = google.gameObject.AddComponent<UIButtonView>();
            view.m_loginGoogleButton.m_labels = new GameObject[] {
                Make.Text("SignIn", google.transform, "SIGN IN WITH GOOGLE").gameObject,
                Make.Text("SignOut", google.transform, "SIGN OUT OF GOOGLE").gameObject
            };
            view.m_loginGoogleButton.m_labels[1].SetActive(false);

            UIButton moreGames = Make.Button("MoreGames", options.transform, "MORE GAMES");
            ms_optionsBackButton = Make.Button("OptionsBack", options.transform, "BACK").GetComponent<Button>();

            // The options back button is not wired here: it needs the transition container that
            // BuildMenuStates creates.
            view.m_soundButton.GetComponent<Button>().onClick.AddListener(view.OnSoundButtonClick);
            view.m_musicButton.GetComponent<Button>().onClick.AddListener(view.OnMusicButtonClick);
            google.GetComponent<Button>().onClick.AddListener(view.OnGoogleLoginButtonClick);
            moreGames.GetComponent<Button>().onClick.AddListener(view.OnMoreGamesButtonClick);
        }

        /// <summary>
        /// Authentication is the first state and the one the machine starts in; the menu and the
        /// options change to each other through containers, as the inspector would wire them.
        /// </summary>
        static partial void BuildMenuStates() {
            // The start state name must equal the name given to the Authentication state just
            // below.
            StateMachine machine = States.GetComponent<StateMachine>();
            machine.m_startStateName = "Authentication";

            Make.State<AuthenticationState>("Authentication", "Authentication");

            MainMenuState menu = Make.State<MainMenuState>("MainMenu", "MainMenu");
            // The menu sub-screen is both the first entry and the default one shown.
            menu.m_subScreens = new UIElement[] { ms_menuSubScreen, ms_profileSubScreen };
            menu.m_showDefaultSubScreen = ms_menuSubScreen;
            menu.m_rateButton = ms_rateButton;
            ms_rateButton.GetComponent<Button>().onClick.AddListener(menu.RateApp);
            // The lambdas capture the menu state, so the button clicks switch sub-screens by name
            // on that instance.
            ms_profileButton.onClick.AddListener(() => menu.ShowSubScreen("Profile"));
            ms_profileBackButton.onClick.AddListener(() => menu.ShowSubScreen("Menu"));

            // The container sits on the menu state's object and names the Options state. The
            // Options button hands it to ChangeState, and the container on the options state leads
            // back the same way.
            ChangeStateOptionsContainer toOptions = Make.Change(menu.gameObject, "Options", "Options", false);
            ms_optionsButton.onClick.AddListener(() => machine.ChangeState(toOptions));

            OptionsState options = Make.State<OptionsState>("Options", "Options");
            ChangeStateOptionsContainer toMenu = Make.Change(options.gameObject, "MainMenu", "MainMenu", false);
            ms_optionsBackButton.onClick.AddListener(() => machine.ChangeState(toMenu));

            // Every screen is built by now: the overlays go last so they lie over all of them.
            ms_overlays.SetParent(null, false);
            // Re-attaching appends the overlays as the canvas's last child, after every screen
            // built since BuildCanvas. Passing false keeps their local values, not world ones.
            ms_overlays.SetParent(Canvas, false);
        }

        /// <summary>
        /// Each source gets a silent one-second mono clip: 44100 samples at 44100 Hz. It is routed
        /// to the Tower-SFX group, and it won't play when the scene wakes because playOnAwake is
        /// false.
        /// </summary>
        private static AudioSource Source(string name, Transform parent) {
            AudioSource source = Make.Add<AudioSource>(name, parent);
            source.clip = AudioClip.Create(name, 44100, 1, 44100, false);
            source.outputAudioMixerGroup = Project.TowerSfxGroup;
            source.playOnAwake = false;
            return source;
        }

        /// <summary>
        /// The logo, its mirror and the auto-sized text whose size UILogoSizer copies to both.
        /// </summary>
        private static void Logo(Transform parent) {
            // Logo is called for both the splash and the main menu, so each screen gets its own
            // logo, mirror, sizer text and UILogoSizer.
            TextMeshProUGUI logo = Make.Add<TextMeshProUGUI>("Logo", parent);
            logo.text = "BLOCK STACK";
            TextMeshProUGUI mirror = Make.Add<TextMeshProUGUI>("LogoMirror", parent);
            TextMeshProUGUI sized = Make.Add<TextMeshProUGUI>("LogoSizer", parent);
            sized.fontSize = 120f;

            UILogoSizer sizer = sized.gameObject.AddComponent<UILogoSizer>();
            sizer.m_logoText = logo;
            sizer.m_mirrorLogoText = mirror;
        }

        /// <summary>
        /// A button with an "On" and an "Off" look.
        /// </summary>
        private static UIToggleButton Toggle(string name, Transform parent, string label) {
            // Both looks are text children of the button. Only On is active when built, so the
            // button first reads as ON.
            UIButton button = Make.Button(name, parent);
            UIToggleButton toggle = button.gameObject.AddComponent<UIToggleButton>();
            toggle.m_onView = Make.Text("On", button.transform, label + ": ON").gameObject;
            toggle.m_offView = Make.Text("Off", button.transform, label + ": OFF").gameObject;
            toggle.m_offView.SetActive(false);
            return toggle;
        }
    }
}
