/*
 * Tests the active skill cards and hero skills in a battle. Each test boots a returning player and
 * selects cards or levels a hero, then plays from the main screen. It drives the skills through
 * UseSkill, the battle buttons or quick equip, advancing the engine with EngineLoop and making
 * colliders meet with Touch. The state it checks lives in the singletons
 * SkillCardController.Instance, Player.Instance and GameController.Instance. Handlers put on
 * static events are removed in finally blocks, so they do not outlive their test.
 */
using System.Linq;
using JalraRia.ActiveSkills;
using JalraRia.SwarmLogic;
using UnityEngine;
using Xunit;
using static Game.Tests.BattlePrefabs;

namespace Game.Tests
{
    /// Job 4: active skills (dragon, shield, sword, speed, split, range attack, terror goat).
    public class SkillTests : GameTest
    {
        /// The player owns and selects the cards in the skill card menu, then plays.
        static void PlayWithCards(params ActiveSkillType[] types)
        {
            BootReturningPlayer();
            SkillCardController cards = SkillCardController.Instance;
            foreach (ActiveSkillType type in types)
            {
                // First throws if the skill data holds no card of this type, so a missing type
                // fails the test during setup.
                int id = cards.GetAllSkillDatas().Values.First(d => d.SkillType == type).ID;
                cards.AddSkillCardToInventory(id, 1, false);
                // Selection can refuse a card, for example when the selection is full; the assert
                // stops setup there instead of in a later step.
                Assert.True(cards.AddSkillToSelection(id));
            }
            // Played only after every card is selected, so all of them are in the battle's skills.
            PlayFromMainScreen();
        }

        /// The player's nation uses the hero, unlocked and levelled up to its active skill.
        static Hero UseHeroWithItsActiveSkill(Hero.HeroIds id)
        {
            BootReturningPlayer();
            Nation nation = Player.Instance.CurrentNation;
            Hero hero = nation.GetHeroByID((int)id);
            hero.UnlockHero();
            HeroSkill skill = hero.GetHighestActiveHeroSkill();
            // Adds the XP needed for the skill's unlock level, times that level: with a required
            // XP of 100 and an unlock level of 3, this adds 300.
            hero.AddXp(hero.GetRequiredXpForLevel(skill.UnlockLevel) * skill.UnlockLevel);
            hero.FinishSkillUpgrade(skill.ID, true);
            // Made the nation's current hero, so the next battle uses it and Me.UseHeroSkill can
            // reach its skill.
            nation.SetCurrentHero(hero);
            return hero;
        }

        /// <summary>
        /// Same lookup as in PlayWithCards, for tests that change cards after the battle has
        /// started.
        /// </summary>
        static int CardId(ActiveSkillType type)
        {
            return SkillCardController.Instance.GetAllSkillDatas().Values.First(d => d.SkillType == type).ID;
        }

        [Fact]
        public void TheSelectedCardsGoIntoBattleAndTheShieldAndSwordWork()
        {
            PlayWithCards(ActiveSkillType.Schild, ActiveSkillType.Sword);
            ActiveSkill shield = Me.GetActiveSkill(ActiveSkillType.Schild), sword = Me.GetActiveSkill(ActiveSkillType.Sword);
            Assert.NotNull(shield);
            Assert.NotNull(sword);

            Assert.True(shield.UseSkill());
            // Every swarm of the player gets as many shields as the card has stars.
            Assert.All(Me.GetSwarms(), s => Assert.Equal(shield.GetActiveSkillData().Stars, s.ShieldCount));
            Assert.Equal(ActiveSkillState.CoolDown, shield.GetActiveSkillState());
            // A second use during the cooldown is refused.
            Assert.False(shield.UseSkill());

            SwarmController bot = BotSwarm();
            int botBoids = bot.GetCurrentBoidCount();
            // A null target is passed, unlike the range attack's aimed second use.
            Assert.True(sword.UseSkill(null));
            // Lets 0.3 s pass after the strike starts, before the sword's collider meets the bot.
            EngineLoop.Run(0.3f);
            Touch(Me.GetSwarms()[0].GetComponentInChildren<ActiveSkillSwordAttackCollider>(), bot.GetComponentInChildren<SwarmCollider>());
            // The loss is capped at the bot's count: 10 boids against a damage of 15 leaves 0, and
            // 30 against 15 leaves 15.
            Assert.Equal(botBoids - Mathf.Min(botBoids, sword.GetActiveSkillData().Damage), bot.GetCurrentBoidCount());
        }

        [Fact]
        public void ATapOnACardsButtonUsesTheCard()
        {
            PlayWithCards(ActiveSkillType.Schild);
            ActiveSkill shield = Me.GetActiveSkill(ActiveSkillType.Schild);
            var press = SkillButton(ActiveSkillType.Schild);

            // Down and up with no time between count as a tap; the long press below needs 0.7 s
            // held down.
            press.OnPointerDown(null);
            press.OnPointerUp(null);

            Assert.All(Me.GetSwarms(), s => Assert.Equal(shield.GetActiveSkillData().Stars, s.ShieldCount));
            Assert.Equal(ActiveSkillState.CoolDown, shield.GetActiveSkillState());
        }

        /// The battle screen's button of the card's type with its press handler, as the scene holds it.
        static JalraRia.UI.UILongPressButton SkillButton(ActiveSkillType type)
        {
            // Kept inactive while its components are added, so the button type is set before Wake
            // starts them.
            var go = new GameObject("Skill" + type + "Button");
            go.SetActive(false);
            Set(go.AddComponent<JalraRia.UI.UISkillButton>(), "SkillButtonType", type);
            var press = go.AddComponent<JalraRia.UI.UILongPressButton>();
            Wake(go);
            return press;
        }

        [Fact]
        public void ALongPressOnACardsButtonOpensTheQuickEquipWhoseCardTakesItsPlace()
        {
            // The speed card is the only one selected, so it is the one the long press replaces.
            PlayWithCards(ActiveSkillType.Speed);
            // The player owns a shield card too, not selected.
            SkillCardController.Instance.AddSkillCardToInventory(CardId(ActiveSkillType.Schild), 1, false);
            // The feedback controller's quick equip panel, with its card prefab.
            var quickEquip = FeedbackPanel<JalraRia.UI.UIQuickEquipActiveSkill>("QuickEquipSkillCard");
            // Whether the panel is open is read from this object's activeSelf.
            GameObject panel = quickEquip.gameObject;
            GameObject card = Prefab("QuickEquipCard", typeof(JalraRia.UI.UISkillCard));
            SceneWiring.Fill(card.GetComponent<JalraRia.UI.UISkillCard>());
            // Without an entry prefab, the panel would have no card objects to list.
            Set(quickEquip, "skillEntryPref", card);

            // Only the press down is sent; holding it over the next 0.7 s counts as the long
            // press.
            SkillButton(ActiveSkillType.Speed).OnPointerDown(null);
            EngineLoop.Run(0.7f);
            Assert.True(panel.activeSelf);
            // First throws if the panel listed no shield card, which fails the test.
            JalraRia.UI.UISkillCard shieldCard = panel.GetComponentsInChildren<JalraRia.UI.UISkillCard>()
                .First(c => c.GetActiveSkillData().SkillType == ActiveSkillType.Schild);
            quickEquip.ActionQuickEquipSkill(shieldCard.GetActiveSkillData());
            EngineLoop.Run(0.1f);

            Assert.False(panel.activeSelf);
            Assert.Null(Me.GetActiveSkill(ActiveSkillType.Speed));
            Assert.NotNull(Me.GetActiveSkill(ActiveSkillType.Schild));
            // The selection now holds exactly the shield's id, so the speed card was removed from
            // it and not just hidden.
            Assert.Equal(new[] { CardId(ActiveSkillType.Schild) }, SkillCardController.Instance.GetCurrentSelectedSkillCards().Select(d => d.ID));
        }

        [Fact]
        public void AShieldTakesTheLossOfAFightInsteadOfTheSoldiers()
        {
            PlayWithCards(ActiveSkillType.Schild);
            SwarmController mine = Me.GetSwarms()[0], bot = BotSwarm();
            // Twice the player's boids, so the bot would win a plain fight.
            bot.AddBoids(mine.GetCurrentBoidCount() * 2);
            Me.GetActiveSkill(ActiveSkillType.Schild).UseSkill();
            int shields = mine.ShieldCount, myBoids = mine.GetCurrentBoidCount();
            UntilVulnerable(mine, bot);

            // The lost fight costs one shield, the boid count stays the same and the swarm turns
            // invincible.
            Touch(mine.GetComponentInChildren<SwarmCollider>(), bot.GetComponentInChildren<SwarmCollider>());

            Assert.Equal(shields - 1, mine.ShieldCount);
            Assert.Equal(myBoids, mine.GetCurrentBoidCount());
            Assert.True(mine.IsInvincible());
        }

        [Fact]
        public void TheSpeedCardsBoostEndsWhenTheCardIsPutAway()
        {
            PlayWithCards(ActiveSkillType.Speed);
            float boosted = Me.SwarmUpgrades.Speed;
            // The boost shows as a speed factor above 1 while the card is equipped.
            Assert.True(boosted > 1f);

            Me.QuickEquipActiveSkill(CardId(ActiveSkillType.Schild), ActiveSkillType.Speed);
            EngineLoop.Run(0.1f);

            Assert.Null(Me.GetActiveSkill(ActiveSkillType.Speed));
            // Compared to 3 decimal places, so float rounding does not fail the test.
            Assert.Equal(1f, Me.SwarmUpgrades.Speed, 3);
        }

        [Fact]
        public void TheSplitCardSplitsTheArmyAndItsShockWaveSlowsTheEnemiesItHits()
        {
            PlayWithCards(ActiveSkillType.Split);
            ActiveSkill split = Me.GetActiveSkill(ActiveSkillType.Split);
            SwarmController mine = Me.GetSwarms()[0], bot = BotSwarm();
            bool slowed = false;
            // The flag is set only for the bot's swarm being slowed; |= keeps it true once set.
            SwarmController.OnSlowDownSwarmHandler onSlowDown = (swarm, isSlowedDown) => slowed |= swarm == bot && isSlowedDown;
            SwarmController.OnSlowDown += onSlowDown;
            try
            {
                Assert.True(split.UseSkill(null));
                // The split leaves the player with two swarms.
                Assert.Equal(2, Me.GetSwarms().Count);
                Touch(mine.GetComponentInChildren<SwarmSplitShockWaveCollider>(), bot.GetComponentInChildren<WholeSwarmCollider>());
                // Gives the shock wave 0.6 s to report its slowdown through the event.
                EngineLoop.Run(0.6f);
            }
            finally { SwarmController.OnSlowDown -= onSlowDown; }
            Assert.True(slowed);
        }

        [Fact]
        public void TheDragonsFireBurnsTheEnemySwarmsOnItsWay()
        {
            PlayWithCards(ActiveSkillType.Dragon);
            ActiveSkill dragon = Me.GetActiveSkill(ActiveSkillType.Dragon);
            SwarmController bot = BotSwarm();
            // The points are read before the attack, as the base for the expected total.
            int botBoids = bot.GetCurrentBoidCount(), points = (int)GameController.Instance.GamePoints;
            SwarmGroupController army = bot.ParentGroup;
            UntilVulnerable(bot);

            Assert.True(dragon.UseSkill(null));
            DragonAttackTargetZone fire = Object.FindObjectOfType<DragonAttackTargetZone>();
            Assert.NotNull(fire);
            Touch(fire, bot.GetComponentInChildren<WholeSwarmCollider>());
            // Runs until the fire zone is destroyed, which ends the attack.
            EngineLoop.RunUntil(() => fire == null, 600);

            // Its damage is above the bot's soldiers: the bot's army burns, and its soldiers and the
            // kill count as the player's points.
            Assert.True(dragon.GetActiveSkillData().Damage >= botBoids);
            Assert.DoesNotContain(bot, army.GetSwarms());
            // The points rise by the bot's boids plus one kill: 50 points, 12 boids and 5 per kill
            // give 67.
            Assert.Equal(points + botBoids + Balancing.Instance.PointsPerKill, (int)GameController.Instance.GamePoints);
        }

        [Fact]
        public void ACardUsedUpInAMatchCannotBeUsedAgain()
        {
            PlayWithCards(ActiveSkillType.Dragon);
            ActiveSkill dragon = Me.GetActiveSkill(ActiveSkillType.Dragon);
            ActiveSkillData card = dragon.GetActiveSkillData();
            // Uses the card until its amount runs out, waiting for each cooldown plus 1 s so no
            // use is refused for cooling down. If the amount starts at 0, the loop does not run.
            while (card.Amount > 0)
            {
                Assert.True(dragon.UseSkill(null));
                EngineLoop.Run(card.CoolDown + 1f);
            }

            Assert.Equal(ActiveSkillState.NotUsable, dragon.GetActiveSkillState());
            Assert.False(dragon.UseSkill(null));
        }

        [Fact]
        public void TheRangeAttackCardAimsThenItsArrowsHitTheSwarmsInTheTargetZone()
        {
            PlayWithCards(ActiveSkillType.RangeAttack);
            ActiveSkill rangeAttack = Me.GetActiveSkill(ActiveSkillType.RangeAttack);
            SwarmController bot = BotSwarm();
            SwarmGroupController army = bot.ParentGroup;
            UntilVulnerable(bot);

            // The first use only starts aiming: the swarm enters its range attack state.
            Assert.True(rangeAttack.UseSkill(null));
            Assert.Equal(SwarmController.SwarmState.RangeAttack, Me.GetCurrentSwarmState());
            // The second use, with a target position, fires the arrows and returns the swarm to
            // the normal state.
            Assert.True(rangeAttack.UseSkill(bot.GetSwarmPosition()));
            Assert.Equal(SwarmController.SwarmState.Normal, Me.GetCurrentSwarmState());
            RangeAttackTargetZone zone = Object.FindObjectOfType<RangeAttackTargetZone>();
            Touch(zone, bot.GetComponentInChildren<WholeSwarmCollider>());
            EngineLoop.RunUntil(() => zone == null, 600);

            // The arrows' damage is above the bot's soldiers: its swarm falls.
            Assert.True(rangeAttack.GetActiveSkillData().Damage >= bot.BoidCount);
            Assert.DoesNotContain(bot, army.GetSwarms());
            // After firing, the skill cools down instead of staying in its aiming state.
            Assert.Equal(ActiveSkillState.CoolDown, rangeAttack.GetActiveSkillState());
        }

        [Fact]
        public void AnotherArmysSpeedCardWearsItsOwnCopyNotThePlayersCard()
        {
            PlayWithCards(ActiveSkillType.Speed);
            ActiveSkillData card = SkillCardController.Instance.GetSkillDataById(CardId(ActiveSkillType.Speed));
            // Only the armies that are not the player's are changed.
            foreach (SwarmGroupController bot in SwarmsController.Instance.GetAllSwarmGroups().Where(g => !g.IsPlayerGroup()))
            {
                // If the bot has no skill equipped, FirstOrDefault gives the enum's default value,
                // which is then the one swapped.
                ActiveSkillType equipped = System.Enum.GetValues(typeof(ActiveSkillType)).Cast<ActiveSkillType>().FirstOrDefault(t => bot.GetActiveSkill(t) != null);
                // Each bot is given the same card id the player holds.
                bot.QuickEquipActiveSkill(card.ID, equipped);
                Assert.NotNull(bot.GetActiveSkill(ActiveSkillType.Speed));
            }
            int health = card.Health, ticks = 0;
            TimeController.TickAction tick = () => ticks++;
            TimeController.OnTickAction += tick;
            // Counts the time ticks over 3 s, so the expected wear matches what passed.
            try { EngineLoop.Run(3f); }
            finally { TimeController.OnTickAction -= tick; }

            // The player's card loses its usage cost once per tick whatever the bots do: 100
            // health, 3 ticks and a cost of 2 give 94.
            Assert.Equal(health - ticks * card.UsageCost, card.Health);
        }

        [Fact]
        public void ASkillPutAsideForAnArrowFestivalCoolsDownMeanwhile()
        {
            PlayWithCards(ActiveSkillType.Schild);
            ActiveSkill shield = Me.GetActiveSkill(ActiveSkillType.Schild);
            var missions = JalraRia.LiveMission.LiveMissionController.Instance;
            Assert.True(shield.UseSkill());
            missions.TriggerLiveMission(JalraRia.LiveMission.LiveMissionType.ArrowFestival);
            // The festival takes the shield out of the player's skills.
            Assert.Null(Me.GetActiveSkill(ActiveSkillType.Schild));

            // Waits for whichever is longer, the cooldown or the festival, plus 1 s.
            EngineLoop.Run(Mathf.Max(shield.GetActiveSkillData().CoolDown, missions.GetCurrentLiveMission().LiveMissionData.DurationInSeconds) + 1f);

            // The same instance comes back, not a new one, and its cooldown ran while it was away.
            Assert.Same(shield, Me.GetActiveSkill(ActiveSkillType.Schild));
            Assert.Equal(ActiveSkillState.CanUse, shield.GetActiveSkillState());
        }

        [Fact]
        public void AHeroSummonedWithThreeStarsStrikesBackWithItsThreeStarProtectiveShield()
        {
            Hero hero = UseHeroWithItsActiveSkill(Hero.HeroIds.Vikings_Bjoern);
            // The summon panel, on the current hero: three stars.
            var summon = new GameObject("HeroSummon").AddComponent<JalraRia.UI.UIHeroSkillSummonDetails>();
            // A star is picked before the summon, so the hero is summoned with three stars.
            summon.ActionSelectStar(3);
            summon.ActionSummonHero();
            PlayFromMainScreen();
            SwarmController mine = Me.GetSwarms()[0], bot = BotSwarm();
            // The extra 100 boids keep the bot alive, so the exact loss can be checked.
            bot.AddBoids(100);
            UntilVulnerable(mine, bot);

            Assert.True(Me.UseHeroSkill());
            int botBoids = bot.GetCurrentBoidCount();
            Touch(mine.GetComponentInChildren<SwarmCollider>(), bot.GetComponentInChildren<SwarmCollider>());

            // The bot loses exactly the damage of the hero's three-star skill data.
            Assert.Equal(botBoids - SkillCardController.Instance.GetHeroSkillDataByHeroId(hero.Id, 3).Damage, bot.GetCurrentBoidCount());
        }

        [Fact]
        public void TheTerrorGoatRunsIntoSwarmsButSparesAnInvincibleOne()
        {
            UseHeroWithItsActiveSkill(Hero.HeroIds.Vikings_TerrorGoat);
            PlayFromMainScreen();
            SwarmController mine = Me.GetSwarms()[0], bot = BotSwarm();
            UntilVulnerable(mine, bot);

            Assert.True(Me.UseHeroSkill());
            TerrorGoatCollider goat = Me.GroupTerrorGoat.GetComponentInChildren<TerrorGoatCollider>();
            // Using the skill turns on the goat's collider in the player's group.
            Assert.True(goat.gameObject.activeInHierarchy);
            // The army hides from the goat, invincible, while it runs.
            Assert.True(mine.IsInvincible());
            Touch(goat, mine.GetComponentInChildren<WholeSwarmCollider>());
            Assert.Equal(20, mine.GetCurrentBoidCount());

            int botBoids = bot.GetCurrentBoidCount();
            Touch(goat, bot.GetComponentInChildren<WholeSwarmCollider>());
            // The bot either loses boids or is deactivated when the goat wipes it out.
            Assert.True(bot.GetCurrentBoidCount() < botBoids || !bot.gameObject.activeInHierarchy);
        }
    }
}
