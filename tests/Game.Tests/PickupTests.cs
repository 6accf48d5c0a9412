/*
 * Plays a match from the main screen and checks pickups and hazards on the map: power-ups, bombs,
 * poison clouds, gold, mercenaries, trees, rocks and barrels. Contacts are made with Touch, given
 * a pickup's component and one of a swarm's colliders, with OnTriggerExit as third argument for
 * leaving. PlacePowerUp and Conquer put a power-up of a given type under a swarm and wait for the
 * zone's cool-down state, which marks the conquest; DropBomb builds on both to leave a
 * BombImpactZone on the map, and EnterBomb touches both of its zones. Trees, rocks and barrels are
 * built in code inside inactive GameObjects and woken only once they are wired.
 */
using System.Linq;
using JalraRia.ConquerObject;
using JalraRia.Pickups;
using JalraRia.SwarmLogic;
using UnityEngine;
using Xunit;
using static Game.Tests.BattlePrefabs;

namespace Game.Tests
{
    /// Job 5: pickups and hazards (power-ups, bombs, poison clouds, barrels, trees, rocks, mercenaries).
    public class PickupTests : GameTest
    {
        static PowerUp PlacePowerUp(PowerUp.PowerUpType type, Vector3 position)
        {
            // The power-up gets a sphere collider for swarms to touch, and its type is set into
            // its powerUpType field.
            PowerUp powerUp = Place<PowerUp>(position, typeof(SphereCollider));
            Set(powerUp, "powerUpType", type);
            return powerUp;
        }

        /// The swarm stays in the power-up's zone until it is conquered.
        static void Conquer(PowerUp powerUp, SwarmController swarm)
        {
            Touch(powerUp, swarm.GetComponentInChildren<SwarmCollider>());
            // The zone counts as conquered once its state reaches CoolDown; the wait is bounded by
            // 600.
            Assert.True(EngineLoop.RunUntil(() => powerUp.ConquerState == ConquerState.CoolDown, 600));
        }

        [Fact]
        public void APowerStarConqueredOnTheMapIsUsedFromItsButtonAndWinsAnyFight()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmController mine = Me.GetSwarms()[0], bot = BotSwarm();
            PowerUp star = PlacePowerUp(PowerUp.PowerUpType.PowerStar, mine.GetSwarmPosition());

            Conquer(star, mine);
            Assert.Equal(PowerUp.PowerUpType.PowerStar, Me.CurrentPowerUpManager.CurrentPowerUpType);

            // Using the held power-up empties the slot and puts the swarm into the PowerStar
            // sub-state.
            GuiGame.Instance.ActionUsePowerUp();
            Assert.Equal(PowerUp.PowerUpType.None, Me.CurrentPowerUpManager.CurrentPowerUpType);
            Assert.Equal(SwarmController.SubSwarmState.PowerStar, mine.CurrentSubSwarmState);

            // Against a bot three times its size, the star still wins.
            bot.AddBoids(mine.GetCurrentBoidCount() * 3);
            UntilVulnerable(bot);
            // With the bot three times larger, a drop in its boid count after the contact shows
            // the star decided the fight, not the sizes.
            int botBoids = bot.GetCurrentBoidCount();
            Touch(mine.GetComponentInChildren<SwarmCollider>(), bot.GetComponentInChildren<SwarmCollider>());
            Assert.True(bot.GetCurrentBoidCount() < botBoids);
        }

        [Fact]
        public void AConquestIsHeldUpWhileAnotherArmyStandsInTheZone()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmController mine = Me.GetSwarms()[0], bot = BotSwarm();
            PowerUp bomb = PlacePowerUp(PowerUp.PowerUpType.Bomb, mine.GetSwarmPosition());
            // Both armies stand in the bomb's zone, so after 5 seconds it is still Conquering and
            // the player holds nothing.
            Touch(bomb, mine.GetComponentInChildren<SwarmCollider>());
            Touch(bomb, bot.GetComponentInChildren<SwarmCollider>());

            EngineLoop.Run(5f);
            Assert.Equal(ConquerState.Conquering, bomb.ConquerState);
            Assert.Equal(PowerUp.PowerUpType.None, Me.CurrentPowerUpManager.CurrentPowerUpType);

            // Once the bot leaves, the conquest goes on to CoolDown and the bomb is the player's.
            Touch(bomb, bot.GetComponentInChildren<SwarmCollider>(), "OnTriggerExit");
            Assert.True(EngineLoop.RunUntil(() => bomb.ConquerState == ConquerState.CoolDown, 600));
            Assert.Equal(PowerUp.PowerUpType.Bomb, Me.CurrentPowerUpManager.CurrentPowerUpType);
        }

        /// The player's army conquers a bomb and drops it where it stands.
        static BombImpactZone DropBomb()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            // The bomb is placed at the group's center and conquered by the first swarm; using it
            // drops a BombImpactZone, found in the scene afterwards.
            Conquer(PlacePowerUp(PowerUp.PowerUpType.Bomb, Me.GetGroupCenter()), Me.GetSwarms()[0]);
            GuiGame.Instance.ActionUsePowerUp();
            return Object.FindObjectOfType<BombImpactZone>();
        }

        /// The swarm walks into the bomb's area and trigger.
        static void EnterBomb(BombImpactZone bomb, SwarmController swarm)
        {
            // The area and the trigger are separate components, and both are touched so the swarm
            // counts as inside.
            Touch(bomb.GetComponentInChildren<BombEnterImpactZone>(), swarm.GetComponentInChildren<WholeSwarmCollider>());
            Touch(bomb.GetComponentInChildren<BombTrigger>(), swarm.GetComponentInChildren<WholeSwarmCollider>());
        }

        [Fact]
        public void ADroppedBombBlowsUpTheSwarmsInItsAreaOnceArmed()
        {
            BombImpactZone bomb = DropBomb();
            Assert.NotNull(bomb);

            SwarmController bot = BotSwarm();
            // The bot gets twice the bomb's damage in extra boids, so one blast leaves it alive
            // and its count can be compared.
            bot.AddBoids(Balancing.Instance.PowerUpBombDamage * 2);
            UntilVulnerable(bot);
            int botBoids = bot.GetCurrentBoidCount();
            EnterBomb(bomb, bot);
            // Before the bomb is armed, entering its area costs nothing.
            Assert.Equal(botBoids, bot.GetCurrentBoidCount());

            // Waiting the arming time plus half a second lets the blast happen; the bot then has
            // exactly PowerUpBombDamage boids fewer.
            EngineLoop.Run(Balancing.Instance.PowerUpBombTimeTillArmed + 0.5f);
            Assert.Equal(botBoids - Balancing.Instance.PowerUpBombDamage, bot.GetCurrentBoidCount());
        }

        [Fact]
        public void ABombsKillCountsAsABombKillOfTheArmyThatDroppedIt()
        {
            BombImpactZone bomb = DropBomb();
            SwarmController bot = BotSwarm();
            UntilVulnerable(bot);
            var kills = new System.Collections.Generic.List<SwarmController.HitByType>();
            // Records the hit type of each kill credited to the player's group; the handler is
            // removed in finally so it does not outlive the test.
            SwarmGroupController.OnPlayerKilledHandler onKill = (victim, killer, victimWasPlayer, hitBy) => { if (killer == Me.GetGroupId()) kills.Add(hitBy); };
            SwarmGroupController.OnPlayerKilled += onKill;
            try
            {
                EnterBomb(bomb, bot);
                EngineLoop.Run(Balancing.Instance.PowerUpBombTimeTillArmed + 0.5f);
            }
            finally { SwarmGroupController.OnPlayerKilled -= onKill; }

            // Exactly one kill, of type Bomb, is credited to the player.
            Assert.Equal(new[] { SwarmController.HitByType.Bomb }, kills);
        }

        [Fact]
        public void APoisonCloudWearsDownEverySwarmInsideEachSecondAndItsCasterScoresTheOthersLosses()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmController mine = Me.GetSwarms()[0], bot = BotSwarm();
            bot.AddBoids(30);
            UntilVulnerable(mine, bot);
            // The cloud is cast at the player's swarm for the player's group, and both swarms are
            // then touched into it.
            UnitCreator.Instance.CreatePoisonCloudZone(mine.GetSwarmPosition(), 2, 0, 10f, 10f, 0f, Me.GetGroupId());
            PoisonCloudEnterZone cloud = Object.FindObjectOfType<PoisonCloudEnterZone>();
            int myBoids = mine.GetCurrentBoidCount(), botBoids = bot.GetCurrentBoidCount(), points = (int)GameController.Instance.GamePoints;
            Touch(cloud, mine.GetComponentInChildren<WholeSwarmCollider>());
            Touch(cloud, bot.GetComponentInChildren<WholeSwarmCollider>());

            // After 3.5 seconds each swarm has lost 6 boids, yet the points rise by only 6: the
            // caster scores the bot's losses, not its own.
            EngineLoop.Run(3.5f);
            Assert.Equal(botBoids - 6, bot.GetCurrentBoidCount());
            Assert.Equal(myBoids - 6, mine.GetCurrentBoidCount());
            Assert.Equal(points + 6, (int)GameController.Instance.GamePoints);
        }

        [Fact]
        public void GoldPickedUpCountsForTheMatchOnce()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmController mine = Me.GetSwarms()[0];
            Gold gold = Place<Gold>(mine.GetSwarmPosition(), typeof(SphereCollider));
            Set(gold, "amount", 5);

            Touch(gold, mine.GetComponentInChildren<SwarmCollider>());
            // The second touch must not count again: the pickup is inactive after the first, and
            // the session's gold stays 5.
            Touch(gold, mine.GetComponentInChildren<SwarmCollider>());

            Assert.False(gold.gameObject.activeSelf);
            Assert.Equal(5, GameController.Instance.GoldCollectedInSession);
        }

        [Fact]
        public void AMercenaryGroupJoinsOnlyTheFirstArmyAndComesBackLater()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmController mine = Me.GetSwarms()[0], bot = BotSwarm();
            // The first active mercenary group of the level is the one both armies go for.
            Mercenary soldiers = UnitCreator.Instance.Mercenaries.First(m => m.gameObject.activeInHierarchy);
            int myBoids = mine.GetCurrentBoidCount(), botBoids = bot.GetCurrentBoidCount();

            Touch(soldiers, mine.GetComponentInChildren<CollectSwarmCollider>());
            // The bot touches the same group right after the player took it and gains nothing.
            Touch(soldiers, bot.GetComponentInChildren<CollectSwarmCollider>());
            Assert.True(mine.GetCurrentBoidCount() > myBoids);
            Assert.Equal(botBoids, bot.GetCurrentBoidCount());

            // After 11 seconds the group is back, and the bot's touch now adds boids.
            EngineLoop.Run(11f);
            int before = bot.GetCurrentBoidCount();
            Touch(soldiers, bot.GetComponentInChildren<CollectSwarmCollider>());
            Assert.True(bot.GetCurrentBoidCount() > before);
        }

        /// A tree of the level: its sprite, and the zone under it where swarms hide, which the
        /// physics engine checks while the tree is on screen.
        static HideSwarmInTree PlaceTree(Vector3 position)
        {
            var tree = new GameObject("Tree", typeof(SpriteRenderer));
            // The tree is built inactive so its hide zone is in place before Wake activates it;
            // OnBecameVisible is then sent by hand, as when the tree comes on screen.
            tree.SetActive(false);
            tree.transform.position = position;
            Child(tree, "HideZone", typeof(SphereCollider), typeof(Rigidbody), typeof(HideSwarmInTree));
            Wake(tree);
            HideSwarmInTree zone = tree.GetComponentInChildren<HideSwarmInTree>();
            zone.SendMessage("OnBecameVisible");
            return zone;
        }

        [Fact]
        public void ASmallArmyHidesUnderATreeAndShowsAgainWhenItLeaves()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmController bot = BotSwarm();
            Assert.True(bot.GetSwarmStrength() <= Balancing.Instance.MaxSwarmStrengthToHideInForest);
            WholeSwarmCollider swarm = bot.GetComponentInChildren<WholeSwarmCollider>();

            // Up to three trees are placed at the bot until it hides; its strength was checked
            // above to be within the limit for hiding.
            for (int i = 0; i < 3 && !bot.IsHiddenInTrees; i++)
                Touch(PlaceTree(bot.GetSwarmPosition()), swarm);
            Assert.True(bot.IsHiddenInTrees);

            // Leaving every tree zone and waiting half a second brings the bot out of hiding.
            foreach (HideSwarmInTree zone in Object.FindObjectsOfType<HideSwarmInTree>()) Touch(zone, swarm, "OnTriggerExit");
            EngineLoop.Run(0.5f);
            Assert.False(bot.IsHiddenInTrees);
        }

        [Fact]
        public void TheLevelsRocksAndBarrelsAreLaidOutFromTheRoomsSeedAndTheArmiesKeepAwayFromTheRocks()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            var rocks = new GameObject("Rocks");
            rocks.SetActive(false);
            // The rock prefab carries an Obstacle and the Obstacle tag, and each controller is
            // woken only after its prefab is set.
            var rock = Prefab("Rock", typeof(JalraRia.Environment.Obstacle));
            rock.tag = "Obstacle";
            Set(rocks.AddComponent<RockController>(), "rockPrefab", rock);
            Wake(rocks);
            var barrels = new GameObject("Barrels");
            barrels.SetActive(false);
            Set(barrels.AddComponent<BarrelController>(), "barrelPrefab", Prefab("Barrel"));
            Wake(barrels);

            // The first layout holds 100 rocks and 49 barrels.
            EnvironmentController.Instance.InitEnvironment();
            Vector3[] laidOut = rocks.GetComponentsInChildren<JalraRia.Environment.Obstacle>().Select(o => o.transform.position).ToArray();
            Assert.Equal(100, laidOut.Length);
            Assert.Equal(49, barrels.transform.childCount);
            // All rocks are destroyed and laid out again; equal positions show the layout follows
            // the room's seed and not a fresh draw.
            foreach (Transform child in rocks.transform.Cast<Transform>().ToList()) Object.DestroyImmediate(child.gameObject);
            EnvironmentController.Instance.InitEnvironment();
            Assert.Equal(laidOut, rocks.GetComponentsInChildren<JalraRia.Environment.Obstacle>().Select(o => o.transform.position).ToArray());

            // An army that comes into the battle after the rocks keeps away from each of them.
            Me.Respawn(NetworkController.Instance.UsedSlot, false);
            Assert.True(EngineLoop.RunUntil(() => Me.GetSwarms().Count > 0, 300));
            // The new swarm keeps one stay-away entry for each of the 100 rocks.
            Assert.Equal(100, Me.GetSwarms()[0].StayAwayFromThisObstacles.Count);
        }
    }
}
