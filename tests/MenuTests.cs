using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Velralix.AdMediation;
using Velralix.Common;
using Xunit;

namespace Tests {
    /// <summary>
    /// The menu part: start and sign-in, the main menu and its quit popup, rating, options, saved
    /// data and ads, then the rules they rest on and the library parts.
    /// </summary>
    public class MenuTests {
        private static GameRun Start(string dataDir = null, string firstCommand = "wait 2") {
            GameRun run = new GameRun(dataDir);
            run.Do(firstCommand);
            return run;
        }

        /// <summary>
        /// What the game printed (OpenURL, Quit) while the commands ran.
        /// </summary>
        private static string Printed(GameRun run, params string[] commands) {
            TextWriter output = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try {
                run.Do(commands);
            }
            finally {
                Console.SetOut(output);
            }
            return printed.ToString();
        }

        private static string StateName() {
            return StateMachine.Instance.CurrState.m_stateName;
        }

        [Fact]
        public void StartSignsInAndOpensMainMenu() {
            List<PlayFabController.AuthenticationState> states = new List<PlayFabController.AuthenticationState>();
            PlayFabController.OnAutenticationStateChanged += states.Add;
            GameRun run = Start(null, "wait 0.1");
            Assert.Contains("[Authentication]", run.Screen());

            string screen = run.Do("wait 2", "screen");
            PlayFabController.OnAutenticationStateChanged -= states.Add;
            Assert.Equal("MainMenu", StateName());
            Assert.True(PlayFabController.Instance.IsLoggedIn);
            Assert.Contains(PlayFabController.AuthenticationState.Authenticated, states);
            Assert.DoesNotContain("[Authentication]", screen);
            Assert.Contains("(Online)", screen);
            Assert.Contains("(PVC)", screen);
        }

        [Fact]
        public void MenuModesBackKeyAndQuitPopup() {
            GameRun run = Start();
            run.Do("click PVC");
            Assert.Equal("PresetupGame", StateName());
            Assert.Equal(GameManager.GameMode.VersusComp, GameManager.Instance.Mode);

            run.Do("key escape", "wait 1", "click PassNPlay");
            Assert.Equal(GameManager.GameMode.PassNPlay, GameManager.Instance.Mode);
            run.Do("key escape", "wait 1", "click Online");
            Assert.Equal(GameManager.GameMode.Online, GameManager.Instance.Mode);

            string screen = run.Do("key escape", "wait 1", "click Profile", "wait 1", "key escape", "wait 1", "screen");
            Assert.Contains("[Menu]", screen);
            Assert.DoesNotContain("[TwoButtons]", screen);

            screen = run.Do("key escape", "wait 1", "key escape", "wait 1", "screen");
            Assert.Single(screen.Split('\n'), line => line.Contains("[TwoButtons]"));
            Assert.Contains("Do you want to quit the game?", screen);

            run.Do("click ButtonRight", "wait 1");
            Assert.DoesNotContain("[TwoButtons]", run.Screen());
            Assert.False(Application.IsQuitRequested);

            run.Do("key escape", "wait 1");
            Assert.Contains("Quit", Printed(run, "click ButtonLeft", "wait 1"));
            Assert.True(Application.IsQuitRequested);
        }

        [Fact]
        public void RateOpensLinkAndStaysHidden() {
            GameRun run = Start();
            Assert.Contains("OpenURL https://example.com/rate", Printed(run, "click Rate"));
            Assert.DoesNotContain("(Rate)", run.Screen());

            string screen = Start(run.DataDir).Screen();
            Assert.Contains("(PVC)", screen);
            Assert.DoesNotContain("(Rate)", screen);
        }

        [Fact]
        public void OptionsTogglesGoogleAndMoreGames() {
            GameRun run = Start();
            run.Do("click Options", "wait 1", "click Sound");
            Assert.True(AudioController.Instance.IsSFXMuted);
            Assert.Equal("MusicSounding", AudioController.Instance.m_currSnapshot.name);

            run.Do("click Google", "wait 1");
            Assert.Contains("Could not sign in with Google.", run.Screen());
            run.Do("click ButtonOk", "wait 1");
            Assert.DoesNotContain("[OneButton]", run.Screen());

            // A failed unlink leaves sign-in open to the next try.
            PlayFabController.Instance.LogoutGoogleAccount();
            run.Do("wait 1");
            Assert.Equal(PlayFabController.AuthenticationState.Nothing, PlayFabController.Instance.AuthState);

            Assert.Contains("OpenURL https://example.com/games", Printed(run, "click MoreGames"));
            run.Do("click OptionsBack", "wait 1");
            Assert.Equal("MainMenu", StateName());

            string screen = Start(run.DataDir).Do("click Options", "wait 1", "screen");
            Assert.Contains("SOUND: OFF", screen);
            Assert.Contains("MUSIC: ON", screen);
            Assert.Equal("MusicSounding", AudioController.Instance.m_currSnapshot.name);
        }

        [Fact]
        public void SavedDataReadBackOnNextStart() {
            GameRun run = Start();
            Assert.False(PlayerData.Instance.WasShownBrief);
            PlayerData.Instance.WasShownBrief = true;
            run.Do("key escape", "wait 1", "click ButtonLeft", "wait 1");

            Assert.DoesNotContain("was_shown_brief", File.ReadAllText(Path.Combine(run.DataDir, "prefs.json")));

            Start(run.DataDir);
            Assert.True(PlayerData.Instance.WasShownBrief);
        }

        [Fact]
        public void AdsAtStartAndAroundGames() {
            AdMediationSystem.Requests.Clear();
            GameRun run = Start();
            Assert.Equal(new[] { "Initialize", "Fetch Banner", "Fetch Interstitial", "Hide Banner", "Fetch Incentivized" },
                AdMediationSystem.Requests.Take(5));

            AdMediationSystem.Requests.Clear();
            run.Do("click PVC", "wait 1", "click Play", "wait 3");
            Assert.Contains("Show Banner", AdMediationSystem.Requests);

            PlayerData.Instance.AdDisabled = true;
            Assert.Equal("Hide Banner", AdMediationSystem.Requests.Last());
        }

        // Each pair of flags has its own snapshot, whichever flag was set last.
        [Fact]
        public void AudioController_SnapshotForEachPairOfFlags() {
            Start();
            AudioController audio = AudioController.Instance;

            foreach (bool sfx in new[] { false, true }) {
                foreach (bool music in new[] { false, true }) {
                    string expected = sfx ? (music ? "AllMuted" : "MusicSounding") : (music ? "SFXSounding" : "AllSounding");

                    audio.SetMuteMusic(music, 0f);
                    audio.SetMuteSFX(sfx, 0f);
                    Assert.Equal(expected, audio.m_currSnapshot.name);

                    audio.SetMuteSFX(sfx, 0f);
                    audio.SetMuteMusic(music, 0f);
                    Assert.Equal(expected, audio.m_currSnapshot.name);
                }
            }
        }

        // Values come back through the encrypted document; a missing key gives and stores the default.
        [Fact]
        public void SaveSystem_WrittenAndReadBack() {
            GameRun run = Start();
            SaveSystem.Set("menu_text", "a \"quoted\" näme");
            SaveSystem.Set("menu_int", 42);
            SaveSystem.Set("menu_flag", true);
            SaveSystem.Set("menu_rounded", "2.5");
            Assert.Equal(7, SaveSystem.Get("menu_missing", 7));
            SaveSystem.Instance.Save();

            Assert.DoesNotContain("menu_text", File.ReadAllText(Path.Combine(run.DataDir, "prefs.json")));

            Start(run.DataDir);
            Assert.Equal("a \"quoted\" näme", SaveSystem.Get("menu_text", ""));
            Assert.Equal(42, SaveSystem.Get("menu_int", 0));
            Assert.True(SaveSystem.Get("menu_flag", false));
            Assert.Equal(2, SaveSystem.Get("menu_rounded", 0));
            Assert.Equal(7, SaveSystem.Get("menu_missing", 0));
        }

        // Six requests show, then every other one: the 7th and 9th show, the 8th and 10th do not.
        [Fact]
        public void AdsController_InterstitialEveryOtherAfterSixth() {
            Start();
            AdMediationSystem.Requests.Clear();

            for (int i = 0; i < 10; i++) {
                AdsController.Instance.ShowInterstitial();
            }

            Assert.Equal(8, AdMediationSystem.Requests.Count(r => r == "Show Interstitial"));
        }

        // The manager's pool hands out copies, takes back a disabled one, grows when empty (once,
        // through a random pick too), has none of a missing name, forgets a destroyed one and takes
        // all back at once; without prefabs an empty pool gives none.
        [Fact]
        public void Library_PoolManagerPoolAndPooledObject() {
            Start();
            GameObject prefab = PlayerLoop.CreatePrefab("Chip");
            prefab.AddComponent<PooledObject>();

            GameObject managerObject = new GameObject("Pools");
            managerObject.SetActive(false);
            PoolManager manager = managerObject.AddComponent<PoolManager>();
            GameObject poolObject = new GameObject("ChipPool");
            poolObject.transform.SetParent(managerObject.transform, false);
            Pool pool = poolObject.AddComponent<Pool>();
            pool.m_poolName = "Chips";
            pool.m_prefabs = new[] { prefab };
            pool.m_numCopies = 2;
            managerObject.SetActive(true);

            Assert.Same(pool, manager.GetPool("Chips"));
            Assert.Null(manager.GetPool("Missing"));
            Assert.Equal(2, pool.ObjectInPoolCount);

            PooledObject first = pool.Pop();
            Assert.True(first.gameObject.activeSelf);
            Assert.Equal(1, pool.ObjectInPoolCount);
            first.gameObject.SetActive(false);
            Assert.Equal(2, pool.ObjectInPoolCount);

            pool.Pop();
            pool.Pop();
            PooledObject grown = pool.PopRandom();
            Assert.Same(poolObject.transform, grown.transform.parent);
            Assert.Equal(3, pool.m_activeObjects.Count);
            Assert.Null(pool.Pop("Missing"));

            UnityEngine.Object.Destroy(grown.gameObject);
            PlayerLoop.RunFrame();
            Assert.Equal(2, pool.m_activeObjects.Count);

            manager.PushAllObjects();
            Assert.Empty(pool.m_activeObjects);
            Assert.Equal(2, pool.ObjectInPoolCount);

            pool.Pop();
            pool.Pop();
            pool.m_prefabs = new GameObject[0];
            Assert.Null(pool.PopRandom());
        }

        // Elapses at the period, starts over, then draws the next period from the random range.
        [Fact]
        public void Library_Timer() {
            int elapsed = 0;
            Timer timer = new Timer(1f, 3f, 4f);
            timer.OnElapsed += () => elapsed++;

            timer.Update(0.6f);
            Assert.Equal(0, elapsed);
            timer.Update(0.6f);
            Assert.Equal(1, elapsed);
            Assert.InRange(timer.m_period, 3f, 4f);

            timer.Update(2.9f);
            timer.Reset();
            timer.Update(2.9f);
            Assert.Equal(1, elapsed);
            timer.Update(1.2f);
            Assert.Equal(2, elapsed);
        }

        [Fact]
        public void Library_UtilsAndStoreDefiner() {
            Start();
            GameObject root = new GameObject("Root");
            GameObject door = new GameObject("Door");
            door.transform.SetParent(root.transform, false);
            GameObject frame = new GameObject("DoorFrame");
            frame.transform.SetParent(door.transform, false);

            Assert.Same(frame, Utils.GetChildByName(root, "DoorFrame"));
            Assert.Null(Utils.GetChildByName(root, "DoorFrame", false));
            Assert.Same(frame, Utils.GetChildByName(root, "Fra", true, false));
            Assert.Null(Utils.GetChildByName(root.transform, "Window"));

            Utils.SetLayer(root, 5);
            Assert.Equal(0, root.layer);
            Assert.Equal(5, frame.layer);

            Assert.Equal("Hello", Utils.ConvertCapitalWord("hELLO"));
            Assert.Equal(50f, Utils.RelPrecent(50f, 75f));

            // On the device (Android) the store is Google Play whatever the scene chose.
            StoreDefiner.Instance.m_store = StoreDefiner.Store.AmazonApps;
            Assert.Equal("GooglePlay", StoreDefiner.Instance.GetCurrStoreName());
            Assert.Equal(StoreDefiner.Store.GooglePlay, StoreDefiner.Instance.GetCurrStore());
        }

        // Cached in Awake, the parent and the local pose come back on reset.
        [Fact]
        public void Library_ResettableObject() {
            Start();
            GameObject home = new GameObject("Home");
            home.transform.position = new Vector3(10f, 0f, 0f);
            GameObject item = new GameObject("Item");
            item.SetActive(false);
            item.transform.SetParent(home.transform, false);
            item.transform.localPosition = new Vector3(1f, 2f, 3f);
            ResettableObject resettable = item.AddComponent<ResettableObject>();
            resettable.m_isCacheWhenAwake = true;
            resettable.m_isResetParent = true;
            resettable.m_isResetLocal = true;
            item.SetActive(true);

            item.transform.SetParent(null, true);
            item.transform.position = new Vector3(-5f, -5f, -5f);
            resettable.PerformReset();

            Assert.Same(home.transform, item.transform.parent);
            Assert.Equal(new Vector3(1f, 2f, 3f), item.transform.localPosition);
            Assert.Equal(new Vector3(11f, 2f, 3f), item.transform.position);
        }

        // Billboards turn about the vertical only; the rotate helper turns the camera once; the
        // logo sizer copies the auto size.
        [Fact]
        public void Library_CameraHelpersAndLogoSizer() {
            Start();
            Camera camera = Camera.main;
            GameObject board = new GameObject("Board");
            board.transform.position = camera.transform.position + new Vector3(0f, -3f, 5f);
            GameObject holder = new GameObject("Billboards");
            holder.SetActive(false);
            holder.AddComponent<CameraFacingBillboardsController>().m_billboards = new[] { board.transform };
            holder.SetActive(true);
            PlayerLoop.RunFrame();
            Assert.Equal(0f, board.transform.forward.y, 3);
            Assert.True(Vector3.Angle(board.transform.forward, new Vector3(0f, 0f, -1f)) < 0.5f);

            // 120 degrees away: the camera turns (slowly) the short way, to the opposite (-x side).
            GameObject target = new GameObject("Target");
            target.transform.rotation = Quaternion.Euler(0f, 120f, 0f);
            CameraRotateToObjct rotate = new GameObject("Rotate").AddComponent<CameraRotateToObjct>();
            rotate.m_target = target.transform;
            rotate.m_rotation = true;
            PlayerLoop.Run(3f);
            Assert.False(rotate.m_rotation);
            Assert.InRange(CameraController.Instance.PivotForward.x, -0.2f, -0.02f);

            GameObject logoObject = new GameObject("Logo");
            logoObject.SetActive(false);
            TMPro.TextMeshProUGUI sized = logoObject.AddComponent<TMPro.TextMeshProUGUI>();
            sized.fontSize = 90f;
            UILogoSizer sizer = logoObject.AddComponent<UILogoSizer>();
            sizer.m_logoText = new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>();
            sizer.m_mirrorLogoText = new GameObject("Mirror").AddComponent<TMPro.TextMeshProUGUI>();
            logoObject.SetActive(true);
            PlayerLoop.RunFrame();
            Assert.Equal(90f, sizer.m_logoText.fontSize);
            sized.fontSize = 70f;
            PlayerLoop.RunFrame();
            Assert.Equal(70f, sizer.m_mirrorLogoText.fontSize);
        }
    }
}
