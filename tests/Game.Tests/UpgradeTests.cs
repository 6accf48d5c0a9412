/*
 * Tests of the forge's army upgrades: renting one with gold and the video mini-game, buying and
 * skipping for rubies, timed upgrades across a restart, level unlocks, and a rental that ends with
 * the match. Each test boots a returning player first. OpenForge builds the forge panel with its
 * details and two upgrade tiles, and opens the Forge screen last, once every part is in place.
 * Upgrade fetches upgrades by ID from the UpgradeController and casts them to ArmyUpgrade. The
 * tests drive the forge's actions and controller calls, then check gold, rubies and upgrade
 * states.
 */
using System;
using System.Linq;
using JalraRia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// Job 8: army upgrades in the forge.
    public class UpgradeTests : MenuTest
    {
        /// The forge as the scene holds it: the main UI's forge panel with its details.
        static GuiForgeMenu OpenForge()
        {
            var forge = Screen<GuiForgeMenu>(Get<GameObject>(MainUIController.Instance, "PanelForgeScreen"));
            // The details panel is parented under the forge and activated. The forge finds it
            // among its children.
            Screen<GuiUpgradeDetails>(null, forge.transform).gameObject.SetActive(true);
            // Two of its upgrade tiles, each progress pip in its own holder.
            for (int i = 0; i < 2; i++)
            {
                var tile = Screen<GuiUpgradeSelector>(null, forge.transform);
                foreach (string pip in new[] { "SkillProgress1Done", "SkillProgress2Done", "SkillProgress3Done" })
                {
                    // Each tile's three progress images are moved into a new holder object named
                    // after the image plus "Holder". Passing false keeps their local layout.
                    var holder = new GameObject(pip + "Holder");
                    holder.transform.SetParent(tile.transform, false);
                    Get<UnityEngine.UI.Image>(tile, pip).transform.SetParent(holder.transform, false);
                }
                // The tile is activated only after its pips are moved, so its startup finds them
                // in their holders.
                tile.gameObject.SetActive(true);
            }
            MainUIController.Instance.OpenScreen(GameScreen.Forge);
            return forge;
        }

        static ArmyUpgrade Upgrade(int id)
        {
            // The cast throws InvalidCastException if the ID names an upgrade that is not an
            // ArmyUpgrade.
            return (ArmyUpgrade)UpgradeController.Instance.GetUpgradeByID(id);
        }

        [Fact]
        public void TheForgeRentsAnUpgradeForGoldAndTheVideoGameThenBuysItsLastStageForRubies()
        {
            BootReturningPlayer();
            GuiForgeMenu forge = OpenForge();
            GuiVideoMiniGameMenu game = VideoMiniGame();
            ArmyUpgrade attack = Upgrade(1000);

            // Renting takes its gold at once, before the video: 400 is what is left.
            forge.ActionRentWithVideo();
            Assert.Equal(400, (int)Nation.Gold);
            // Ten taps close the video mini-game. The assert after them shows that the closed game
            // returns to the Forge screen.
            for (int tap = 0; tap < 10; tap++) game.ActionOnReduceTapsToClose();

            Assert.Equal(GameScreen.Forge, MainUIController.Instance.CurrentGameScreen);
            Assert.Equal(UpgradeState.Rented, attack.GetSubUpgradeList()[0].UpgradeState);
            // Buying the rented upgrade's last stage costs rubies and leaves 10.
            forge.ActionBuyAndSkipUpgrade();

            Assert.Equal(10, (int)Player.Instance.Rubies);
            Assert.Equal(UpgradeState.Premium, attack.GetState());
            AssertNoExceptions();
        }

        [Fact]
        public void TheForgesTilesShowTheArmyUpgradesInOrderAndATapSelectsOne()
        {
            BootReturningPlayer();
            GuiForgeMenu forge = OpenForge();
            GuiUpgradeSelector[] tiles = forge.GetComponentsInChildren<GuiUpgradeSelector>();

            tiles[1].ActionSelectUpgrade();

            Assert.Equal(new[] { Upgrade(1000), Upgrade(1002) }, tiles.Select(tile => tile.Upgrade));
            Assert.Same(Upgrade(1002), Get<Upgrade>(forge, "selectedUpgrade"));
            AssertNoExceptions();
        }

        [Fact]
        public void ATimedUpgradeIsPaidOnceKeepsRunningThroughAFailedSkipAndARestart()
        {
            BootReturningPlayer();
            // With 450 gold removed, the start fails with the not-enough-currency feedback. Adding
            // the 450 back lets the next start pay.
            Nation.RemoveGold(450);
            UpgradeController.Instance.StartUpgrade(1000, DateTime.Now, true);
            Assert.Equal(FeedbackScreen.NotEnoughCurrency, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.False(UpgradeController.Instance.IsUpgrading);

            Nation.AddGold(450);
            UpgradeController.Instance.StartUpgrade(1000, DateTime.Now, true);
            // The second start must not charge again: gold stays at 400.
            UpgradeController.Instance.StartUpgrade(1000, DateTime.Now, true);
            Assert.Equal(400, (int)Nation.Gold);
            // With 20 rubies removed, this skip fails, and the upgrade keeps running into the
            // restart below.
            Player.Instance.RemoveRubies(20);
            UpgradeController.Instance.SkipUpgrade(1000);

            // Saving, resetting the engine and booting again stands for a restart. The running
            // upgrade and the spent gold both come back from the save.
            SaveController.Instance.Save();
            EngineLoop.Reset();
            BootReturningPlayer();
            Assert.True(UpgradeController.Instance.IsUpgrading);
            Assert.Equal(400, (int)Nation.Gold);

            Player.Instance.AddRubies(20);
            UpgradeController.Instance.SkipUpgrade(1000);
            // With the 20 rubies back, the skip leaves 15. The first sub-upgrade becomes Premium,
            // and the upgrade as a whole is Open again.
            Assert.Equal(15, (int)Player.Instance.Rubies);
            Assert.Equal(UpgradeState.Premium, Upgrade(1000).GetSubUpgradeList()[0].UpgradeState);
            Assert.Equal(UpgradeState.Open, Upgrade(1000).GetState());
        }

        [Fact]
        public void ArmyUpgradesOpenWhenTheNationReachesTheirLevel()
        {
            BootReturningPlayer();
            Assert.Equal(UpgradeState.Locked, Upgrade(1100).GetState());

            // 100 XP raise the nation far enough to open 1100, but not 1002.
            Player.Instance.AddReward(new Reward(RewardType.XP, 100));

            Assert.Equal(UpgradeState.Open, Upgrade(1100).GetState());
            Assert.Equal(UpgradeState.Locked, Upgrade(1002).GetState());
        }

        [Fact]
        public void ARentedUpgradeLastsOneMatchAndTheForgeThenOffersToKeepItForRubies()
        {
            BootReturningPlayer();
            OpenForge();
            var offer = FeedbackPanel<JalraRia.UI.Feedback.UIForgeOfferRentedSkills>("ForgeOfferRentedSkills");
            ArmyUpgrade attack = Upgrade(1000);
            // Opening the forge twice with the attack upgrade as its argument rents it.
            for (int stage = 0; stage < 2; stage++) MainUIController.Instance.OpenScreen(GameScreen.Forge, false, attack);
            Assert.Equal(UpgradeState.Rented, attack.GetState());

            // The match is cancelled in battle play mode, and that match end takes the rental
            // back: the upgrade is Open again with no sub-upgrades.
            GameState.Instance.CurrentPlayMode = GameState.PlayMode.Battle;
            GameController.Instance.CancelGame(false, false);
            Assert.Equal(UpgradeState.Open, attack.GetState());
            Assert.Equal(0, attack.GetSubUpgradesCount());

            // Opening the forge with true shows the offer to keep the rented upgrade for rubies.
            // Buying it leaves 17 rubies.
            MainUIController.Instance.OpenScreen(GameScreen.Forge, true);
            Assert.Equal(FeedbackScreen.ForgeOfferRentedSkills, UIFeedbackController.Instance.CurrentFeedbackScreen);
            offer.ActionBuySkills();
            Assert.Equal(17, (int)Player.Instance.Rubies);
            Assert.Equal(UpgradeState.Premium, attack.GetSubUpgradeList()[0].UpgradeState);
            AssertNoExceptions();
        }

        /// An upgrade rented and then bought in the forge while another runs leaves that one running and current until its time is up.
        [Fact]
        public void AnUpgradeRentedAndBoughtWhileAnotherRunsLeavesThatOneRunningUntilItsTimeIsUp()
        {
            BootReturningPlayer();
            Player.Instance.AddReward(new Reward(RewardType.XP, 100));
            GuiForgeMenu forge = OpenForge();
            UpgradeController upgrades = UpgradeController.Instance;
            // Starting 60 seconds in the past shortens the time left, so the wait at the end can
            // see upgrade 1000 finish.
            upgrades.StartUpgrade(1000, DateTime.Now.AddSeconds(-60), true);
            for (int stage = 0; stage < 2; stage++) MainUIController.Instance.OpenScreen(GameScreen.Forge, false, Upgrade(1100));
            Assert.True(upgrades.IsUpgrading);

            // With one ruby short, the purchase fails and 1000 stays current. With that ruby back,
            // it succeeds and leaves exactly 0, so the price equals the rubies held.
            Player.Instance.RemoveRubies(1);
            forge.ActionBuyAndSkipUpgrade();
            Assert.Same(Upgrade(1000), upgrades.CurrentUpgrade);
            Player.Instance.AddRubies(1);
            forge.ActionBuyAndSkipUpgrade();
            Assert.Equal(0, (int)Player.Instance.Rubies);
            Assert.Equal(UpgradeState.Premium, Upgrade(1100).GetState());
            Assert.Equal(UpgradeState.Upgrading, Upgrade(1000).GetState());

            // RunUntil returns true only if the timed upgrade ends within its limit of 600. Its
            // finish adds one sub-upgrade to 1000.
            Assert.True(EngineLoop.RunUntil(() => !upgrades.IsUpgrading, 600));
            Assert.Equal(1, Upgrade(1000).GetSubUpgradesCount());
            AssertNoExceptions();
        }
    }
}
