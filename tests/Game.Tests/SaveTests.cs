/*
 * Checks that rubies, gold, nation level and XP survive a restart. Each test boots past the
 * tutorial, grants rewards and saves, either by pausing the app or by calling Save directly. It
 * then resets the engine loop, boots again and compares the same four-number snapshot. The second
 * test pauses the app right after the new boot, before the save game has loaded, and expects the
 * values stored earlier to be the ones restored.
 */
using JalraRia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// Job 2: the game saves its progress and a later start restores it.
    public class SaveTests : GameTest
    {
        /// <summary>
        /// Snapshot of the progress as rubies, gold, nation level and current XP, in that order, so
        /// index 2 is the level.
        /// </summary>
        static int[] Progress()
        {
            Nation nation = Player.Instance.CurrentNation;
            return new[] { (int)Player.Instance.Rubies, (int)nation.Gold, (int)nation.Level, nation.GetCurrentXp() };
        }

        /// Starts the game again in the same data folder and waits for the save game.
        static void Restart()
        {
            // The reset drops the running game before Boot starts it again. The wait fails the
            // test if the save game never finishes loading.
            EngineLoop.Reset();
            GameStart.Boot();
            Assert.True(EngineLoop.RunUntil(() => SaveController.Instance.SavegameLoaded));
        }

        [Fact]
        public void ProgressSavedWhenTheAppPausesComesBackOnTheNextStart()
        {
            GameStart.BootPastTutorial();
            Player.Instance.AddReward(new Reward(RewardType.Rubies, 25));
            Player.Instance.AddReward(new Reward(RewardType.Gold, 300));
            Player.Instance.AddReward(new Reward(RewardType.XP, 130));
            int[] progress = Progress();
            // The 130 XP reward must have raised the nation to level 2, so the restored level is
            // checked against a value the rewards changed.
            Assert.Equal(2, progress[2]);

            // No explicit Save is called, so only the pause can have stored these rewards.
            EngineLoop.Broadcast("OnApplicationPause", true);
            Restart();

            Assert.Equal(progress, Progress());
            Assert.False(TutorialController.Instance.IsInTutorial);
            Assert.Equal(GameScreen.MainScreen, MainUIController.Instance.CurrentGameScreen);
        }

        [Fact]
        public void ASaveBeforeTheSaveGameIsLoadedKeepsTheStoredProgress()
        {
            GameStart.BootPastTutorial();
            Player.Instance.AddReward(new Reward(RewardType.Rubies, 25));
            int[] progress = Progress();
            SaveController.Instance.Save();

            EngineLoop.Reset();
            GameStart.Boot();
            // One frame lets the new boot begin before the pause arrives. This way the pause lands
            // while the save game is still loading.
            EngineLoop.Frame();
            // The app pauses at once, before the save game is loaded.
            EngineLoop.Broadcast("OnApplicationPause", true);
            Assert.True(EngineLoop.RunUntil(() => SaveController.Instance.SavegameLoaded));

            Assert.Equal(progress, Progress());
        }
    }
}
