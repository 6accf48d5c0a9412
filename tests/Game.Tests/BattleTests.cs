using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.BattlePrefabs;

namespace Game.Tests
{
    /// Job 3: a battle against bots offline (spawn, move, collect, merge, split, fight, score, round end).
    public class BattleTests : GameTest
    {
        /// <summary>
        /// The group's first swarm; after a split the group holds more than one.
        /// </summary>
        static SwarmController PlayerSwarm { get { return SwarmGroupController.Instance.GetSwarms()[0]; } }

        /// <summary>
        /// Summed over all swarms, so a split or a merge keeps the count.
        /// </summary>
        static int Boids(SwarmGroupController group) { return group.GetSwarms().Sum(s => s.GetCurrentBoidCount()); }

        /// <summary>
        /// Each side's collider reports the contact, so both are touched, as the engine does.
        /// </summary>
        static void Fight(SwarmController a, SwarmController b)
        {
            Touch(a.GetComponentInChildren<SwarmCollider>(), b.GetComponentInChildren<SwarmCollider>());
            Touch(b.GetComponentInChildren<SwarmCollider>(), a.GetComponentInChildren<SwarmCollider>());
        }

        [Fact]
        public void BattleAgainstBotsRunsFromThePlayButtonToTheRoundEnd()
        {
            BootReturningPlayer();
            // A short round, so its end comes within the wait below.
            Balancing.Instance.RoundTimeInSeconds = 30;
            PlayFromMainScreen();

            // Playing from the main screen here runs the battle offline, against bots.
            Assert.True(PhotonNetwork.offlineMode);
            List<SwarmGroupController> groups = SwarmsController.Instance.GetAllSwarmGroups();
            // The room is filled to its maximum with bot groups; only one group is the player's.
            Assert.Equal(NetworkController.Instance.GetMaxPlayerInRoom(), groups.Count);
            Assert.Single(groups, g => g.IsPlayerGroup());

            SwarmGroupController me = SwarmGroupController.Instance;
            Vector3 start = me.GetGroupCenter();
            me.MoveToPoint(start + new Vector3(30f, 0f, 0f));
            EngineLoop.Run(1f);
            // Moving 30 to the right, the center moves more than 3 within a second.
            Assert.True(me.GetGroupCenter().x > start.x + 3f);

            int boids = Boids(me);
            Mercenary soldiers = UnitCreator.Instance.Mercenaries.First(m => m.gameObject.activeInHierarchy);
            Touch(soldiers, PlayerSwarm.GetComponentInChildren<CollectSwarmCollider>());
            Assert.True(Boids(me) > boids);
            // Each boid gained is one game point; GamePoints is a uint, hence the cast.
            Assert.Equal((uint)(Boids(me) - boids), GameController.Instance.GamePoints);

            SwarmController bot = BotSwarm();
            // Both swarms must have lost their invincibility, or the fight does nothing.
            UntilVulnerable(PlayerSwarm, bot);
            int myBoids = Boids(me), botBoids = bot.GetCurrentBoidCount();
            Fight(PlayerSwarm, bot);
            Assert.True(bot.GetCurrentBoidCount() < botBoids);
            // The boids the bot loses join the player's army: none are lost or created.
            Assert.Equal(myBoids + botBoids - bot.GetCurrentBoidCount(), Boids(me));

            PhotonPlayer winner = null;
            // The handler is removed in finally, so this static event does not call into later
            // tests.
            LeaderboardController.OnRoundFinishedHandler finished = player => winner = player;
            LeaderboardController.OnRoundFinished += finished;
            try
            {
                Assert.True(EngineLoop.RunUntil(() => winner != null, 2000));
            }
            finally { LeaderboardController.OnRoundFinished -= finished; }
            Assert.Equal(PhotonNetwork.player, winner);
            // After the round the game leaves the room and loads the scene named Empty.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Empty" && !PhotonNetwork.inRoom, 300));
        }

        [Fact]
        public void ASwarmThatLostAFightIsSparedUntilItsInvincibilityEnds()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmController mine = PlayerSwarm, bot = BotSwarm();
            UntilVulnerable(mine, bot);

            Fight(mine, bot);
            int botBoids = bot.GetCurrentBoidCount();
            // The loser turns invincible, so a second fight at once takes nothing from it.
            Assert.True(bot.IsInvincible());
            Fight(mine, bot);
            Assert.Equal(botBoids, bot.GetCurrentBoidCount());

            // When its invincibility ends, the loser's collider shrinks for a moment, so the swarms
            // still touching meet again.
            UntilVulnerable(bot);
            Assert.True(bot.GetComponentInChildren<SwarmCollider>().transform.localScale.x < 0.1f);
            Fight(mine, bot);
            Assert.True(bot.GetCurrentBoidCount() < botBoids);
        }

        [Fact]
        public void TheStrongerSwarmWinsWhicheverSideReportsTheContact()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmController mine = PlayerSwarm, bot = BotSwarm();
            UntilVulnerable(mine, bot);
            int myBoids = mine.GetCurrentBoidCount(), botBoids = bot.GetCurrentBoidCount();
            // The test relies on the player's army starting larger than the bot's.
            Assert.True(myBoids > botBoids);

            // The bot's side reports first; the outcome must match the other order.
            Touch(bot.GetComponentInChildren<SwarmCollider>(), mine.GetComponentInChildren<SwarmCollider>());
            Touch(mine.GetComponentInChildren<SwarmCollider>(), bot.GetComponentInChildren<SwarmCollider>());

            // The damage is rounded up and capped at the bot's boids: a damage of 3.2 takes 4, but
            // a bot with 3 boids loses only 3.
            int damage = Mathf.Min(botBoids, Mathf.CeilToInt(Balancing.Instance.GetSwarmDamage(mine.GetSwarmStrength(myBoids))));
            Assert.Equal(botBoids - damage, bot.GetCurrentBoidCount());
            Assert.Equal(myBoids + damage, mine.GetCurrentBoidCount());
        }

        [Fact]
        public void TheCameraFollowsThePlayersArmyAgainOnceItRespawnsAfterItWasBeaten()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmGroupController me = SwarmGroupController.Instance;
            Transform camera = CameraController.Instance.transform;
            EngineLoop.Run(3f);
            Vector3 offset = camera.position - me.GetGroupCenter();

            SwarmController bot = BotSwarm();
            // 20 extra boids make the bot the stronger side; the loop stops after 20 fights if the
            // army is still alive.
            bot.AddBoids(20);
            for (int fight = 0; fight < 20 && me.IsAlive(); fight++)
            {
                UntilVulnerable(PlayerSwarm, bot);
                SwarmCollider mine = PlayerSwarm.GetComponentInChildren<SwarmCollider>(), his = bot.GetComponentInChildren<SwarmCollider>();
                Touch(his, mine);
                Touch(mine, his);
            }
            Assert.False(me.IsAlive());

            // The killed-by screen leads to the respawn screen, whose continue button respawns.
            EngineLoop.Run(8f);
            GUIController.Instance.ActionRespawn();
            Assert.True(EngineLoop.RunUntil(() => me.IsAlive(), 600));
            EngineLoop.Run(3f);
            // Once respawned, the camera keeps its old offset from the army, within 1 unit.
            Assert.True(Vector3.Distance(offset, camera.position - me.GetGroupCenter()) < 1f);
        }

        [Fact]
        public void TheSplitButtonHalvesTheArmyAndItsSwarmsMergeAtTheGroupCenter()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmGroupController me = SwarmGroupController.Instance;
            int boids = Boids(me);
            Assert.True(boids >= Balancing.Instance.MinSizeForSplit);

            // The split is on cooldown at the start of the battle.
            Assert.True(EngineLoop.RunUntil(() => !me.IsSplitCooldownActive, 600));
            GuiGame.Instance.ActionSplitClick();
            Assert.Equal(2, me.GetSwarms().Count);
            // An odd count splits with the smaller half first: 15 boids give 7 and 8.
            Assert.Equal(new[] { boids / 2, boids - boids / 2 }, me.GetSwarms().Select(s => s.GetCurrentBoidCount()).OrderBy(n => n));

            // Swarms still on their way are not merged; at rest at the group center they are.
            SwarmController first = me.GetSwarms()[0], second = me.GetSwarms()[1];
            // Merging is checked while the colliders stay in contact, hence OnTriggerStay.
            Touch(first.GetComponentInChildren<MergeSwarmCollider>(), second.GetComponentInChildren<MergeSwarmCollider>(), "OnTriggerStay");
            Assert.Equal(2, me.GetSwarms().Count);
            EngineLoop.Run(2f);
            // Both swarms are sent to the group center and must reach it before the merge counts.
            me.MoveToSwarmCenter(me.GetGroupCenter());
            Assert.True(EngineLoop.RunUntil(() => first.SwarmAtTarget && second.SwarmAtTarget, 600));
            Touch(first.GetComponentInChildren<MergeSwarmCollider>(), second.GetComponentInChildren<MergeSwarmCollider>(), "OnTriggerStay");
            EngineLoop.Run(0.5f);
            Assert.Single(me.GetSwarms());
            Assert.Equal(boids, Boids(me));
        }

        [Fact]
        public void ABotArmyBelowTheSplitSizeDoesNotSplit()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            SwarmGroupController bot = BotSwarm().ParentGroup;
            Assert.True(Boids(bot) < Balancing.Instance.MinSizeForSplit);

            // SplitSwarm reports the refusal, and no swarm appears even half a second later.
            Assert.False(bot.SplitSwarm());
            EngineLoop.Run(0.5f);
            Assert.Single(bot.GetSwarms());
        }

        [Fact]
        public async Task OnALevelWithOneSpawnPointThePlayersArmySpawnsBesideTheBots()
        {
            BootReturningPlayer();
            // The battle starts on a thread with a time limit, so a spawn search that never ends fails.
            Task battle = Task.Run(() => PlayFromMainScreen(1));
            Assert.True(await Task.WhenAny(battle, Task.Delay(30000)) == battle, "the player's army never spawned");
            // Awaiting the finished task rethrows any exception the battle start threw.
            await battle;
            // More than one group means the bots spawned beside the player.
            Assert.True(SwarmsController.Instance.GetAllSwarmGroups().Count > 1);
            Assert.True(SwarmGroupController.Instance.IsAlive());
        }

        [Fact]
        public void TheRoundClockCountsDownFromTheRoomsOpeningAndTheFirstToThePointsWins()
        {
            BootReturningPlayer();
            PlayFromMainScreen();
            uint round = Balancing.Instance.RoundTimeInSeconds;
            // The room stores milliseconds: 5000 gives 5 seconds, on the same clock as Time.time.
            float opened = (int)PhotonNetwork.room.customProperties["OpenRoomServerTimestamp"] / 1000f;
            EngineLoop.Run(2f);
            // Left time is the round length less the seconds since the room opened, give or take 1
            // for whole-second rounding.
            Assert.InRange(TimeController.Instance.LeftTimeInSeconds, round - (uint)(Time.time - opened) - 1, round - (uint)(Time.time - opened) + 1);

            PhotonPlayer winner = null;
            LeaderboardController.OnRoundFinishedHandler finished = player => winner = player;
            LeaderboardController.OnRoundFinished += finished;
            try
            {
                // One point above the current score, so the player's next collection wins the
                // round.
                Balancing.Instance.PointsNeededToWinRound = (int)GameController.Instance.GamePoints + 1;
                foreach (Mercenary soldiers in UnitCreator.Instance.Mercenaries.Where(m => m.gameObject.activeInHierarchy).Take(3))
                    Touch(soldiers, PlayerSwarm.GetComponentInChildren<CollectSwarmCollider>());
            }
            finally { LeaderboardController.OnRoundFinished -= finished; }
            Assert.Equal(PhotonNetwork.player, winner);
            Assert.True(LeaderboardController.Instance.HasPlayerWonRound);
        }

        [Fact]
        public void TheAiDirectorMakesTheBotsSmarterWhileThePlayerLeadsByTheServersMargin()
        {
            BootReturningPlayer();
            // The server's margin: a lead of 2 points.
            Balancing.Instance.BestPlayerScoreLeadToBuffAi = 2;
            PlayFromMainScreen();
            SwarmGroupController bots = SwarmsController.Instance.GetAllSwarmGroups().First(g => !g.IsPlayerGroup());
            // The bots' smartness before the director acts, from the difficulty that matches their
            // strength.
            float smartness = Balancing.Instance.BotDifficulties.First(d => d.Strength == bots.AiStrength).SkillSet.Smartness;
            // The bot collects a group of soldiers; the player collects until he leads by the margin.
            List<Mercenary> free = UnitCreator.Instance.Mercenaries.Where(m => m.gameObject.activeInHierarchy).ToList();
            // The bot collects first, so it has points to be led by.
            Touch(free[0], bots.GetSwarms()[0].GetComponentInChildren<CollectSwarmCollider>());
            // The player's points less the sum of all bots' points: 5 against 3 is a lead of 2.
            System.Func<int> lead = () => LeaderboardController.Instance.GetCurrentLeaderboard().Values.Sum(p => p.IsBot ? -(int)p.Score : (int)p.Score);
            // TakeWhile checks the lead before each collection and stops as soon as it reaches 2.
            foreach (Mercenary soldiers in free.Skip(1).TakeWhile(soldiers => lead() < 2))
                Touch(soldiers, PlayerSwarm.GetComponentInChildren<CollectSwarmCollider>());
            Assert.True(lead() >= 2);

            // Runs just past the director's first tick.
            EngineLoop.Run(Balancing.Instance.AiDirectorFirstTickDelay + 1f);

            // One tick adds 0.1, capped at 1: 0.95 becomes 1. Compared to 3 decimals.
            Assert.Equal(Mathf.Min(smartness + 0.1f, 1f), bots.AiVision.BotDifficulty.SkillSet.Smartness, 3);
        }
    }
}
