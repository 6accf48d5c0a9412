/*
 * Plays short matches to their end and checks the result panels under the GUIController, the rank,
 * the player of the match, the rank gold and the XP reward. PlayShortRound boots a returning
 * player and cuts the round to 20 seconds before play starts, and Collect lets a swarm take active
 * mercenary groups so that it leads. The tests wait for GuiGameResult, close it to reach
 * GuiLeaderboardResult, and from there either leave the battle or continue to the forge. One test
 * gives XP straight as a reward, without a match, to check how level-ups are reported.
 */
using System.Collections.Generic;
using System.Linq;
using JalraRia.SwarmLogic;
using UnityEngine;
using Xunit;
using static Game.Tests.BattlePrefabs;

namespace Game.Tests
{
    /// Job 6: the match result and its rewards.
    public class ResultTests : GameTest
    {
        /// <summary>
        /// Finds a result panel by its child name under the GUIController; Transform.Find returns
        /// null for a missing name, and reading gameObject then throws.
        /// </summary>
        static GameObject Panel(string name) { return GUIController.Instance.transform.Find(name).gameObject; }

        /// A short round; the start scene's gold for the ranks pays 100 for the first, 75 for the second.
        static void PlayShortRound()
        {
            BootReturningPlayer();
            // The round time is set after the boot and before PlayFromMainScreen, so the match
            // started there lasts 20 seconds.
            Balancing.Instance.RoundTimeInSeconds = 20;
            PlayFromMainScreen();
        }

        static void Collect(SwarmController swarm, int soldierGroups)
        {
            // ToList fixes the chosen groups before any touch, so the touches cannot change the
            // Where query while it is enumerated.
            foreach (Mercenary soldiers in UnitCreator.Instance.Mercenaries.Where(m => m.gameObject.activeInHierarchy).Take(soldierGroups).ToList())
                Touch(soldiers, swarm.GetComponentInChildren<CollectSwarmCollider>());
        }

        static int Gold { get { return Player.Instance.CurrentNation.Gold; } }

        [Fact]
        public void AWonMatchShowsItsResultPaysTheRankGoldOnceAndTheXpAndItsOkLeadsToTheMainScreen()
        {
            PlayShortRound();
            Nation nation = Player.Instance.CurrentNation;
            int gold = Gold, level = nation.Level, xp = nation.GetCurrentXp();
            // Two mercenary groups put the player's army ahead, for rank 1 at the end.
            Collect(SwarmGroupController.Instance.GetSwarms()[0], 2);

            Assert.True(EngineLoop.RunUntil(() => Panel("GuiGameResult").activeSelf, 1500));
            Assert.True(Panel("GuiRoundFinished").activeSelf);
            Assert.Equal(1, GameController.Instance.CurrentRank);
            Assert.Equal(PhotonNetwork.player, GameController.Instance.PlayerOfTheMatch);

            Panel("GuiGameResult").GetComponent<GuiGameResult>().ActionClose();
            Assert.True(Panel("GuiLeaderboardResult").activeSelf);
            // The rank gold arrives after the result is closed; 5 more seconds after it first
            // changes show it is paid once: 100 for first place.
            Assert.True(EngineLoop.RunUntil(() => Gold != gold, 600));
            EngineLoop.Run(5f);
            Assert.Equal(gold + 100, Gold);

            // The leaderboard result's OK: its close, and the leave of the battle.
            Panel("GuiLeaderboardResult").GetComponent<GuiLeaderboardResult>().ActionClose();
            // The leaderboard's OK is its close followed by leaving the battle; by then the XP has
            // been given, seen as a higher level or more XP.
            GUIController.Instance.ActionLeaveBattle();
            Assert.True(nation.Level > level || nation.GetCurrentXp() > xp);
            EngineLoop.Run(1f);
            Assert.Equal(GameScreen.MainScreen, MainUIController.Instance.CurrentGameScreen);
            Assert.False(PhotonNetwork.inRoom);
        }

        [Fact]
        public void XpWorthTwoLevelsTellsTheRewardAnimationBothLevelUps()
        {
            BootReturningPlayer();
            Nation nation = Player.Instance.CurrentNation;
            int level = nation.Level;
            // XP left in the current level plus all the XP of the next is exactly two level-ups;
            // with 40 left of this level and 150 for the next, the reward is 190.
            int xp = nation.GetRequiredXp() - nation.GetCurrentXp() + nation.GetRequiredXpForLevel(level + 1);
            var levelUps = new List<int>();
            // Each OnProgressChanged event adds its gained-levels value to the list; the handler
            // is removed in finally.
            JalraRia.Level.OnProgressChangedHandler progress = (fill, gained) => levelUps.Add(gained);
            JalraRia.Level.OnProgressChanged += progress;
            try
            {
                // As the match result's rewards give the match's XP.
                Player.Instance.AddReward(new JalraRia.Reward(RewardType.XP, xp, string.Empty));
            }
            finally
            {
                JalraRia.Level.OnProgressChanged -= progress;
            }
            Assert.Equal(level + 2, (int)nation.Level);
            // One progress event reports both levels at once, rather than two events of one each.
            Assert.Equal(new[] { 2 }, levelUps);
        }

        [Fact]
        public void ContinuingFromTheLeaderboardResultOpensTheForgeInTheResultFlow()
        {
            PlayShortRound();
            // The main UI's forge panel, with its continue button.
            var forge = new GameObject("PanelForgeScreen");
            forge.SetActive(false);
            forge.transform.SetParent(MainUIController.Instance.transform, false);
            GameObject continueButton = Child(forge, "ButtonContinue");
            Set(forge.AddComponent<GuiForgeMenu>(), "buttonContinue", continueButton);
            Set(MainUIController.Instance, "PanelForgeScreen", forge);

            Assert.True(EngineLoop.RunUntil(() => Panel("GuiGameResult").activeSelf, 1500));
            Panel("GuiGameResult").GetComponent<GuiGameResult>().ActionClose();
            // ActionContinueGame, unlike the close, leads on to the forge with its continue button
            // shown.
            Panel("GuiLeaderboardResult").GetComponent<GuiLeaderboardResult>().ActionContinueGame();
            EngineLoop.Run(0.5f);

            Assert.Equal(GameScreen.Forge, MainUIController.Instance.CurrentGameScreen);
            Assert.True(continueButton.activeSelf);
        }

        [Fact]
        public void ThePlayerBehindABotEarnsTheGoldOfTheSecondRank()
        {
            PlayShortRound();
            int gold = Gold;
            // The first group that is not the player's is the bot whose swarm collects.
            SwarmController bot = SwarmsController.Instance.GetAllSwarmGroups().First(g => !g.IsPlayerGroup()).GetSwarms()[0];
            // Three groups to the bot put it ahead, so the player ends second and earns 75.
            Collect(bot, 3);

            Assert.True(EngineLoop.RunUntil(() => Panel("GuiGameResult").activeSelf, 1500));
            Assert.Equal(2, GameController.Instance.CurrentRank);
            Assert.NotEqual(PhotonNetwork.player, GameController.Instance.PlayerOfTheMatch);
            Panel("GuiGameResult").GetComponent<GuiGameResult>().ActionClose();
            Assert.True(EngineLoop.RunUntil(() => Gold != gold, 600));
            Assert.Equal(gold + 75, Gold);
        }
    }
}
