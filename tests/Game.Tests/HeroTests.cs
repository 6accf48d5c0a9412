/*
 * Drives the hero screen and hero skills through the menu's action methods, as a player's taps
 * would, and checks the nation level, lock, ownership, currency and skill states that follow. Each
 * test boots a returning player first, then reaches the hero menu through OpenHeroScreen. Two
 * tests show the nation XP threshold: 899 XP leaves the nation at level 4, and one more point
 * reaches level 5, which unlocks hero 101 but not 102. Renting tests close the video mini-game
 * with ten taps, and most tests end by asserting that nothing threw.
 */
using JalraRia;
using JalraRia.ActiveSkills;
using JalraRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// Job 9: heroes, nations and hero skills.
    public class HeroTests : MenuTest
    {
        /// <summary>
        /// Fetches the hero menu, then opens the Hero screen on the main UI controller and returns
        /// that menu for the test to drive.
        /// </summary>
        static GuiHeroMenu OpenHeroScreen()
        {
            GuiHeroMenu menu = HeroScreen();
            MainUIController.Instance.OpenScreen(GameScreen.Hero);
            return menu;
        }

        [Fact]
        public void ThePlayerUsesTheHeroHisNationUnlockedOnTheHeroScreen()
        {
            BootReturningPlayer();
            // 900 XP lifts the nation to level 5, the level at which hero 101 unlocks (see the
            // next test), so the next hero can be used.
            Player.Instance.AddReward(new Reward(RewardType.XP, 900));

            GuiHeroMenu menu = OpenHeroScreen();
            // Steps from the starting hero to hero 101, whose Use button must be showing before it
            // is pressed.
            menu.ActionNextHero();
            Assert.True(Get<Button>(menu, "ButtonUse").gameObject.activeSelf);
            menu.ActionUseHero();

            // Using the hero makes 101 current and starts the nation's hero timer.
            Assert.Equal(5, (int)Nation.Level);
            Assert.Equal(101, Nation.GetCurrentHero().Id);
            Assert.True(Nation.HeroTimer.IsTimerRunning);
            AssertNoExceptions();
        }

        [Fact]
        public void AHeroUnlocksAtItsNationLevelAndTheNextOneStaysLocked()
        {
            BootReturningPlayer();
            // One XP short of the threshold: the nation stays at level 4, and neither hero 101 nor
            // the hero logic is unlocked.
            Player.Instance.AddReward(new Reward(RewardType.XP, 899));
            Assert.Equal(4, (int)Nation.Level);
            Assert.Equal(LockState.Locked, Nation.GetHeroByID(101).LockState);
            Assert.False(HeroSkillController.Instance.IsHeroLogicUnlocked());

            // The last XP point crosses into level 5. Hero 101 and the hero logic unlock, while
            // hero 102 stays locked.
            Player.Instance.AddReward(new Reward(RewardType.XP, 1));

            Assert.Equal(LockState.Unlocked, Nation.GetHeroByID(101).LockState);
            Assert.Equal(LockState.Locked, Nation.GetHeroByID(102).LockState);
            Assert.True(HeroSkillController.Instance.IsHeroLogicUnlocked());
        }

        [Fact]
        public void UnlockingAndBuyingAHeroTakesItsRubiesOnlyWhenThePlayerHasThem()
        {
            BootReturningPlayer();
            GuiHeroMenu menu = OpenHeroScreen();
            menu.ActionSelectHero(Nation.GetHeroByID(102));

            // With the 20 rubies the player boots with, the purchase fails. The
            // not-enough-currency feedback opens, and neither the rubies nor the lock state
            // change.
            menu.ActionUnlockAndBuyHero();
            Assert.Equal(FeedbackScreen.NotEnoughCurrency, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.Equal(20, (int)Player.Instance.Rubies);
            Assert.Equal(LockState.Locked, Nation.GetHeroByID(102).LockState);

            // The player now has 170 rubies. The purchase leaves 20, so hero 102 costs 150, and it
            // becomes owned and current.
            Player.Instance.AddRubies(150);
            menu.ActionUnlockAndBuyHero();
            Assert.Equal(20, (int)Player.Instance.Rubies);
            Assert.Equal(Ownership.Owning, Nation.GetHeroByID(102).Ownership);
            Assert.Equal(102, Nation.GetCurrentHero().Id);
            AssertNoExceptions();
        }

        [Fact]
        public void HeroSkillsUpgradeForGoldOneAtATimeAndTheRunningOneIsSkippedForRubies()
        {
            BootReturningPlayer();
            GuiHeroMenu menu = OpenHeroScreen();
            Hero nurgrim = Nation.GetHeroByID(100);
            HeroSkill passive = nurgrim.GetHeroSkillByID(10001), active = nurgrim.GetHeroSkillByID(10002);
            // Taking 450 gold leaves too little for the passive skill's upgrade. Giving it back
            // makes the upgrade affordable and leaves 400 gold afterwards.
            Nation.RemoveGold(450);

            menu.ActionSelectSkill(passive);
            menu.ActionStartSkillUpgrade();
            Assert.Equal(FeedbackScreen.NotEnoughCurrency, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.Equal(SkillState.Open, passive.SkillState);

            Nation.AddGold(450);
            menu.ActionStartSkillUpgrade();
            Assert.Equal(400, (int)Nation.Gold);
            Assert.Equal(SkillState.Upgrading, passive.SkillState);
            // Finishing the running upgrade at once costs 5 rubies (20 down to 15) and leaves the
            // passive skill Rented.
            menu.ActionInstantSkillUpgrade();
            Assert.Equal(15, (int)Player.Instance.Rubies);
            Assert.Equal(SkillState.Rented, passive.SkillState);

            // The active skill's upgrade takes 300 gold (400 down to 100). A second start on the
            // passive skill while the active one upgrades changes neither the gold nor the
            // passive's state.
            menu.ActionSelectSkill(active);
            menu.ActionStartSkillUpgrade();
            menu.ActionSelectSkill(passive);
            menu.ActionStartSkillUpgrade();
            Assert.Equal(100, (int)Nation.Gold);
            Assert.Equal(SkillState.Upgrading, active.SkillState);
            Assert.Equal(SkillState.Rented, passive.SkillState);
            AssertNoExceptions();
        }

        /// Renting one skill while another upgrades for gold leaves that upgrade running.
        [Fact]
        public void RentingASkillWhileAnotherUpgradesKeepsThatUpgradeRunning()
        {
            BootReturningPlayer();
            GuiHeroMenu menu = OpenHeroScreen();
            GuiVideoMiniGameMenu game = VideoMiniGame();
            Hero nurgrim = Nation.GetHeroByID(100);
            menu.ActionSelectSkill(nurgrim.GetHeroSkillByID(10002));
            // Skill 10002 starts an upgrade for gold before skill 10001 is rented through the
            // video mini-game.
            menu.ActionStartSkillUpgrade();

            menu.ActionSelectSkill(nurgrim.GetHeroSkillByID(10001));
            menu.ActionRentWithVideo();
            // Ten taps close the video mini-game and grant the rent.
            for (int tap = 0; tap < 10; tap++) game.ActionOnReduceTapsToClose();

            Assert.Equal(SkillState.Rented, nurgrim.GetHeroSkillByID(10001).SkillState);
            Assert.True(HeroSkillController.Instance.IsUpgradingSkill());
            AssertNoExceptions();
        }

        /// A copy of a hero, as a bot's army gets one, levels up by the hero's XP table.
        [Fact]
        public void ACopyOfAHeroLevelsUpByTheHerosXpTable()
        {
            BootReturningPlayer();
            Hero nurgrim = Nation.GetHeroByID(100);
            // One XP on the clone must leave it at the original's level, which holds only if the
            // clone levels by the same table.
            Hero copy = nurgrim.Clone();
            copy.AddXp(1);
            Assert.Equal((int)nurgrim.Level, (int)copy.Level);
        }

        /// At max level, with no XP left over, the nation's and a hero's level bars are full.
        [Fact]
        public void AtMaxLevelTheNationsAndAHerosLevelBarsAreFull()
        {
            BootReturningPlayer();
            // Each loop pass adds exactly the XP that the next level-up needs. Both the nation and
            // the hero reach max level with nothing left over, so both bars must read 1.
            Hero nurgrim = Nation.GetHeroByID(100);
            while (!Nation.HasMaxLevel()) Player.Instance.AddReward(new Reward(RewardType.XP, Nation.GetXpAmountForLevelUp()));
            while (!nurgrim.HasMaxLevel()) nurgrim.AddXp(nurgrim.GetXpAmountForLevelUp());

            Assert.Equal(1f, Level.GetLevelProgress());
            Assert.Equal(1f, nurgrim.GetLevelProgress());
        }

        /// The top bar's level bar on the hero screen of a nation that has no hero yet.
        [Fact]
        public void TheLevelBarShowsOnTheHeroScreenBeforeTheNationHasAHero()
        {
            BootReturningPlayer();
            OpenHeroScreen();
            // The hero screen is open, yet the nation has no current hero; activating the level
            // bar must still not throw.
            Assert.Null(Nation.GetCurrentHero());
            Screen<NationHeroLevelBar>().gameObject.SetActive(true);
            AssertNoExceptions();
        }

        [Fact]
        public void AHeroBoughtInTheStoreIsSummonedWithThreeStarsAndItsTimerIsSaved()
        {
            BootReturningPlayer();
            var summon = Screen<UIHeroSkillSummonDetails>();
            summon.gameObject.SetActive(true);
            var bjoernCard = Screen<UIHeroSkillCard>();
            Get<GameObject>(bjoernCard, "selectedPotionCardFx").AddComponent<Image>();
            bjoernCard.gameObject.SetActive(true);
            bjoernCard.InitSkillCard(Hero.HeroIds.Vikings_Bjoern, false);

            // Before any purchase, selecting the card and summoning leaves the nation without a
            // current hero.
            bjoernCard.ActionSelectCard();
            summon.ActionSummonHero();
            Assert.Null(Nation.GetCurrentHero());

            // Marks the next store purchase as paid, so buying the Bjoern pack succeeds and the
            // second summon goes through.
            Billing.BillingService.TestNextPurchasePaid = true;
            IABController.Instance.Purchase("tinyarmy.pack.bjoern");
            bjoernCard.ActionSelectCard();
            summon.ActionSelectStar(1);
            summon.ActionSummonHero();

            // The summoned hero is 102, with active skill data 1023.
            Hero bjoern = Nation.GetCurrentHero();
            Assert.Equal(102, bjoern.Id);
            Assert.Equal(1023, bjoern.GetActiveHeroSkillDataId());

            // Saving, resetting the engine and booting again checks that the IAP unlock and the
            // running hero timer come back from the save.
            SaveController.Instance.Save();
            EngineLoop.Reset();
            BootReturningPlayer();
            Assert.True(Nation.GetHeroByID(102).IapUnlocked);
            Assert.True(Nation.HeroTimer.IsTimerRunning);
            AssertNoExceptions();
        }

        [Fact]
        public void RentingAHeroSkillWithTheVideoGameBringsThePlayerBackToThatHero()
        {
            BootReturningPlayer();
            // As in the first test, 900 XP unlocks hero 101. ActionNextHero then shows it, and its
            // skill 10101 is selected.
            Player.Instance.AddReward(new Reward(RewardType.XP, 900));
            GuiHeroMenu menu = OpenHeroScreen();
            GuiVideoMiniGameMenu game = VideoMiniGame();
            menu.ActionNextHero();
            HeroSkill skill = Nation.GetHeroByID(101).GetHeroSkillByID(10101);
            menu.ActionSelectSkill(skill);

            menu.ActionRentWithVideo();
            for (int tap = 0; tap < 10; tap++) game.ActionOnReduceTapsToClose();

            // After the mini-game the player is back on the Hero screen, showing hero 101's name,
            // with the skill Rented and 400 gold.
            Assert.Equal(GameScreen.Hero, MainUIController.Instance.CurrentGameScreen);
            Assert.Equal("Mjolnar the Thunderer", Get<Text>(menu, "textHeroName").text);
            Assert.Equal(SkillState.Rented, skill.SkillState);
            Assert.Equal(400, (int)Nation.Gold);
            AssertNoExceptions();
        }

        /// The forge's details, the hero screen with its skills' details and a selected skill card
        /// show the names and descriptions that the shipped data names, from Localization.csv.
        [Fact]
        public void TheForgeTheHeroScreenAndTheSkillCardsShowTheShippedDatasNames()
        {
            BootReturningPlayer();
            // The forge menu sits on the main UI's PanelForgeScreen object, and its upgrade
            // details are a child that is made active before any upgrade is selected.
            var forge = Screen<GuiForgeMenu>(Get<GameObject>(MainUIController.Instance, "PanelForgeScreen"));
            var details = Screen<GuiUpgradeDetails>(null, forge.transform);
            details.gameObject.SetActive(true);
            MainUIController.Instance.OpenScreen(GameScreen.Forge);
            foreach (ArmyUpgrade upgrade in UpgradeController.Instance.GetArmyUpgrades())
            {
                // Each army upgrade, selected in turn, must fill both the name text and the
                // description text.
                forge.ActionSelectedUpgrade(upgrade);
                AssertShown(details, "textUpgradeName", "textUpgradeDescription");
            }

            GuiHeroMenu menu = OpenHeroScreen();
            details = Screen<GuiUpgradeDetails>(null, menu.transform);
            details.gameObject.SetActive(true);
            foreach (Hero hero in Nation.Heroes.Values)
            {
                menu.ActionSelectHero(hero);
                // A hero name equal to its NameKey would mean the key was shown untranslated.
                Assert.NotEqual(hero.NameKey, Get<Text>(menu, "textHeroName").text);
                foreach (HeroSkill skill in hero.GetHeroSkills())
                {
                    menu.ActionSelectSkill(skill);
                    AssertShown(details, "textUpgradeName", "textUpgradeDescription");
                }
            }

            // The selected skill card is initialised with each active skill data in turn and must
            // show text every time.
            var card = Screen<UISelectedSkillCard>();
            card.gameObject.SetActive(true);
            foreach (ActiveSkillData skillData in SkillCardController.Instance.GetAllSkillDatas().Values)
            {
                card.InitSkillCard(skillData, true);
                AssertShown(card, "selectedSkillCardText");
            }
            AssertNoExceptions();
        }

        /// <summary>
        /// Fails on the first of the named Text fields of the screen whose text is empty.
        /// </summary>
        static void AssertShown(object screen, params string[] texts)
        {
            foreach (string text in texts) Assert.NotEmpty(Get<Text>(screen, text).text);
        }
    }
}
