/*
 * Drives the game through scripted `GameRun` commands such as "wait", "click", "type" and "key",
 * and checks either the text from `run.Screen()` or shared singletons such as
 * `PlayerData.Instance`, `SkinManager.Instance`, `StateMachine.Instance` and
 * `AdMediationSystem.Requests`. Some tests skip the script and call components directly, found by
 * object name. These singletons and static events are shared between tests, so a test that changes
 * the profile name or subscribes to a static event undoes it in a `finally` block. A second
 * `GameRun` built on the first run's `DataDir` checks what the first run saved.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Velralix.AdMediation;
using Xunit;

namespace Tests {
    /// <summary>
    /// The presetup screen: players, skins, the gem store and the player profile, then the rules
    /// they rest on: the play order from the selected player, the player limits, buying a skin,
    /// the level rule and paying with gems.
    /// </summary>
    public class PresetupTests {
        /// <summary>
        /// Escaping makes `part` match as literal text, and `Matches` counts non-overlapping hits,
        /// so `"&lt;PlayerName:"` counts one per name field on the screen.
        /// </summary>
        private static int Count(string text, string part) {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        /// <summary>
        /// Matches on the object's name, and `First` throws if no component of type T has that
        /// name, which fails the test at once.
        /// </summary>
        private static T Find<T>(string name) where T : Component {
            return Object.FindObjectsOfType<T>().First(c => c.name == name);
        }

        [Fact]
        public void PlayerListsLimitsNamesAndTheSelectedPlayerFirst() {
            GameRun run = new GameRun();
            // "type PlayerName Ann" writes "Ann" into the field named PlayerName. The screen then
            // lists the typed human player and the fixed Computer opponent.
            run.Do("wait 2", "click PVC", "wait 1", "type PlayerName Ann");
            string pvc = run.Screen();
            Assert.Contains("<PlayerName: Ann>", pvc);
            Assert.Contains("<PlayerName: Computer>", pvc);

            run.Do("click Back", "wait 1", "click PassNPlay", "wait 1");
            // With one pass-and-play player, the list offers no remove.
            Assert.Contains("(RemovePlayer, disabled)", run.Screen());
            // A "#n" suffix addresses the n-th control of that name, as the next assertion shows
            // by order: default Player, then Bob, then Cy.
            run.Do("click AddPlayer", "wait 1", "click AddPlayer", "wait 1", "type PlayerName#2 Bob", "type PlayerName#3 Cy");
            Assert.Contains("<PlayerName: Player>\n  (PlayerButton)\n  <PlayerName: Bob>\n  (PlayerButton)\n  <PlayerName: Cy>", run.Screen());
            // Typing an empty name into the third field makes it show the default "Player" again.
            run.Do("type PlayerName#3 ");
            Assert.Contains("<PlayerName: Bob>\n  (PlayerButton)\n  <PlayerName: Player>\n", run.Screen());
            // Selecting Bob's button before Play makes Bob take the first turn.
            run.Do("click PlayerButton#2", "wait 1", "click Play", "wait 4");
            Assert.Contains("turn of Bob", run.Screen());

            // A new run on the same data directory reloads the saved list: three names, Bob still
            // among them.
            GameRun next = new GameRun(run.DataDir);
            next.Do("wait 2", "click PassNPlay", "wait 1");
            string saved = next.Screen();
            Assert.Equal(3, Count(saved, "<PlayerName:"));
            Assert.Contains("<PlayerName: Bob>", saved);
        }

        [Fact]
        public void LockedSkinShakesWithTooFewGemsAndARefusedPurchaseLocksItAgain() {
            GameRun run = new GameRun();
            run.Do("wait 2", "click PVC", "wait 1", "click block_marble", "wait 1");
            Animator shake = Find<Animator>("Gems");
            // The first click on the locked skin fires no trigger on the Gems animator.
            Assert.Null(shake.LastTrigger);

            run.Do("click block_marble", "wait 1");
            // The second click shakes the gems, and the skin still shows its name and price of
            // 100.
            Assert.Equal("Shake", shake.LastTrigger);
            Assert.Contains("\"Marble\"\n  \"100\"", run.Screen());

            // With exactly the price in gems, the purchase reaches the server step. It is refused
            // there, and nothing changes: gems stay 100, the skin stays unbought and the brick
            // stays Wooden.
            PlayerData.Instance.MoneyCout = 100;
            run.Do("click block_marble", "wait 1");
            string screen = run.Screen();
            Assert.Contains("no connection to the server", screen);
            Assert.Contains("\"Marble\"\n  \"100\"", screen);
            Assert.Equal(100, PlayerData.Instance.MoneyCout);
            Assert.False(SkinManager.Instance.IsSkinPurchased(SkinManager.SkinType.Brick, "block_marble"));
            Assert.Equal("Wooden", SkinManager.Instance.BrickTypeName);
        }

        [Fact]
        public void GemPackEndsInPurchaseFailedAndTheVideoStaysDisabled() {
            GameRun run = new GameRun();
            run.Do("wait 2", "click Online", "wait 1");
            // Clearing the log first means only requests made by opening the store are checked.
            AdMediationSystem.Requests.Clear();
            run.Do("click AddGems", "wait 1");
            string store = run.Screen();
            Assert.Contains("[GemStore]", store);
            Assert.Contains("(RewardedVideo, disabled)", store);
            // The store still fetches an incentivized ad even though the video button is disabled.
            Assert.Contains("Fetch Incentivized", AdMediationSystem.Requests);

            run.Do("click gems_medium", "wait 1");
            Assert.Contains("\"The purchase failed.\"", run.Screen());
            // OK closes the failure dialog and escape closes the store. The presetup state remains
            // current.
            run.Do("click ButtonOk", "wait 1", "key escape", "wait 1");
            Assert.DoesNotContain("[GemStore]", run.Screen());
            Assert.Equal("PresetupGame", StateMachine.Instance.CurrState.m_stateName);
        }

        [Fact]
        public void ProfileShowsTheLevelKeepsATypedNameAndRevertsAnEmptiedOne() {
            GameRun run = new GameRun();
            try {
                run.Do("wait 2");
                // Experience is set before entering Online: 350 lies in [300, 600), so the badge
                // shows level 3 and plays LevelUp.
                PlayerData.Instance.Experience = 350;
                run.Do("click Online", "wait 15");
                Assert.Contains("\"3\"", run.Screen());
                Assert.Equal("LevelUp", Find<Animator>("LevelBadge").LastTrigger);

                run.Do("type ProfileName Alice", "wait 1");
                Assert.Equal("Alice", PlayerData.Instance.PlayerName);
                // An emptied profile name is reverted in both the field and `PlayerData`.
                run.Do("type ProfileName ", "wait 1");
                Assert.Contains("<ProfileName: Alice>", run.Screen());
                Assert.Equal("Alice", PlayerData.Instance.PlayerName);
            }
            finally {
                // Restores the default name, since `PlayerData` outlives this test.
                run.Do("type ProfileName Player", "wait 1");
            }
        }

        [Fact]
        public void PlayOrderStartsAtTheSelectedPlayerWrapsAroundAndAReleasedDragSnapsToTheNearest() {
            GameRun run = new GameRun();
            run.Do("wait 2", "click PassNPlay", "wait 1", "click AddPlayer", "wait 1", "click AddPlayer", "wait 1",
                   "click AddPlayer", "wait 1");
            UIPlayerScrollViewController list = Find<UIPlayerScrollViewController>("PNPView");
            UIScrollCarousel carousel = list.m_scrollRect.GetComponent<UIScrollCarousel>();

            foreach (int selected in new[] { 0, 2, 3 }) {
                carousel.SelectItemByIndex(selected);
                string[] order = list.GetItems(true).Select(p => p.InputText).ToArray();
                // Item i is named "Player" for i = 0, or "Player i+1" otherwise. With selected =
                // 2, the indices are 2, 3, 0, 1, so the expected order is "Player 3", "Player 4",
                // "Player", "Player 2".
                string[] expected = Enumerable.Range(0, 4).Select(i => (selected + i) % 4)
                    .Select(i => i == 0 ? "Player" : "Player " + (i + 1)).ToArray();
                Assert.Equal(expected, order);
            }

            // Released nearer the second item than the third, the list snaps to the second.
            list.m_scrollRect.content.anchoredPosition = new Vector2(-1.45f * (carousel.m_itemWidth + carousel.m_itemMargin), 0f);
            // The drag end is raised directly with no event data. At 1.45 item steps, item 1 is
            // 0.45 away and item 2 is 0.55 away, so the wait lets the list settle on item 1.
            carousel.OnEndDrag(null);
            run.Do("wait 1");
            Assert.Same(carousel.Items[1], carousel.SelectedItem);
        }

        [Fact]
        public void PlayerListKeepsOneToFourPlayersEvenPastItsButtons() {
            GameRun run = new GameRun();
            run.Do("wait 2", "click PassNPlay", "wait 1");
            UIPlayerScrollViewController list = Find<UIPlayerScrollViewController>("PNPView");

            // Invoking `OnClick` directly skips the button's disabled state, yet the list still
            // keeps one player.
            list.m_removePlayerButton.OnClick.Invoke();
            run.Do("wait 1");
            Assert.Single(list.GetItems(false));

            // Five adds from one would make six, but the list stops at four, disables add and
            // leaves remove enabled.
            for (int i = 0; i < 5; i++) {
                list.m_addPlayerButton.OnClick.Invoke();
                run.Do("wait 1");
            }
            Assert.Equal(4, list.GetItems(false).Length);
            Assert.False(list.m_addPlayerButton.Interactable);
            Assert.True(list.m_removePlayerButton.Interactable);
        }

        [Fact]
        public void BoughtSkinIsPaidSelectedAndPlayedTooFewGemsRefuseALockRefunds() {
            GameRun run = new GameRun();
            run.Do("wait 2", "click PVC", "wait 1");
            UISkinItemButton marble = Find<UISkinItemButton>("block_marble");
            UISkinItemButton garden = Find<UISkinItemButton>("loc_garden");
            // 160 gems pays the marble skin's 100, leaving 60 (checked next).
            PlayerData.Instance.MoneyCout = 160;

            Assert.True(marble.BuySkin());
            Assert.Equal(60, PlayerData.Instance.MoneyCout);
            Assert.False(marble.IsLocked);
            Assert.True(SkinManager.Instance.IsSkinPurchased(SkinManager.SkinType.Brick, "block_marble"));
            // Clicking a bought skin selects it, and Play loads it into the game.
            run.Do("click block_marble", "wait 2");
            Assert.Equal("block_marble", SkinManager.Instance.BrickItemId);
            Assert.Equal("Marble", SkinManager.Instance.BrickTypeName);
            run.Do("click Play", "wait 4");
            Assert.Equal("Marble", SkinManager.Instance.LoadedBrickTypeName);

            // 60 gems buys no garden location: it stays locked, the gems stay 60 and the location
            // stays loc_pavilion.
            Assert.False(garden.BuySkin());
            Assert.True(garden.IsLocked);
            Assert.Equal(60, PlayerData.Instance.MoneyCout);
            Assert.Equal("loc_pavilion", SkinManager.Instance.LocationItemId);

            // Locking a bought skin refunds its price, 60 + 100 = 160, and clears the purchase.
            marble.LockSkin(true);
            Assert.True(marble.IsLocked);
            Assert.Equal(160, PlayerData.Instance.MoneyCout);
            Assert.False(SkinManager.Instance.IsSkinPurchased(SkinManager.SkinType.Brick, "block_marble"));
        }

        [Fact]
        public void LevelRuleStartsLevelsAt0_100_300_600Experience() {
            // The pairs fit level n starting at 100·n(n−1)/2 experience: 0, 100, 300 and 600 for
            // levels 1 to 4, and 4500 = 100·45 for level 10.
            int[] experience = { 0, 99, 100, 299, 300, 599, 600, 4500 };
            int[] level = { 1, 1, 2, 2, 3, 3, 4, 10 };
            Assert.Equal(level, experience.Select(PlayerData.GetLevelByExperience).ToArray());

            GameRun run = new GameRun();
            run.Do("wait 2");
            PlayerData.Instance.Experience = 350;
            Assert.Equal(3, PlayerData.Instance.Level);
            // Level 3 spans 300 to 600, so 350 is 50 of 300, about 0.1667, compared to 4 decimals.
            Assert.Equal(50f / 300f, PlayerData.Instance.PercentageExpInLevel, 4);
        }

        [Fact]
        public void PaymentWithTooFewGemsChangesNothingAndTheExactSumEmptiesTheGems() {
            GameRun run = new GameRun();
            run.Do("wait 2");
            int changes = 0;
            System.Action counted = () => changes++;
            // `OnMoneyChanged` is static, so the handler is removed in `finally` to keep counts
            // from leaking into other tests.
            PlayerData.OnMoneyChanged += counted;
            try {
                PlayerData.Instance.MoneyCout = 99;
                Assert.False(PlayerData.Instance.PerformPayment(100));
                Assert.Equal(99, PlayerData.Instance.MoneyCout);
                // Setting 99 counted one change, and the refused payment raised none.
                Assert.Equal(1, changes);

                Assert.True(PlayerData.Instance.PerformPayment(99));
                Assert.Equal(0, PlayerData.Instance.MoneyCout);
                // The exact sum succeeds, leaves 0 gems and raises one more change.
                Assert.Equal(2, changes);
            }
            finally {
                PlayerData.OnMoneyChanged -= counted;
            }
        }
    }
}
