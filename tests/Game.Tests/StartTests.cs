using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// Job 1: the start and the start panels.
    public class StartTests : GameTest
    {
        /// The rival screen's conquest animation ends with its clip event, which starts the world
        /// map's animation; that runs the start panels only after the app's start and outside the
        /// tutorial; they wait until the player has closed the open feedback screens.
        static void RunStartPanels()
        {
            // The starter pack's sale panel opens when the logo goes idle, about 5 s after the main screen.
            EngineLoop.Run(6f);
            WorldMapTests.RivalScreen().SendMessage("StartHexMapConquerAnimation");
            UIFeedbackController.Instance.CloseAllFeedbackScreens();
            EngineLoop.Run(5f);
        }

        /// A player past the map tutorial (its step 8 saved) starts the game: the main screen's map
        /// plays its start animation, which starts the start panels. They wait until the player has
        /// closed (with the back key) the feedback screens that the start opens: the change log, and
        /// the starter pack's sale over it as the logo goes idle, about 5 s after the main screen.
        static void StartPastTheMapTutorial()
        {
            ObscuredPrefs.SetInt("TutorialStep", 8);
            GameStart.Boot();
            Assert.True(EngineLoop.RunUntil(() => MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen));
            EngineLoop.Run(6f);
            UIFeedbackController.Instance.CloseAllFeedbackScreens();
            EngineLoop.Run(5f);
        }

        [Fact]
        public void StartOpensTheMainScreenAndTheStartPanelsStopAtTheLicenceCheckWhoseOkSavesAndQuits()
        {
            StartPastTheMapTutorial();

            Assert.Equal(FeedbackScreen.RegionLock, UIFeedbackController.Instance.CurrentFeedbackScreen);
            Assert.False(FjordDialogController.Instance.IsFjordDialogOpen);

            // The region lock panel's OK opens the game's page, saves and quits.
            var regionLock = UIFeedbackController.Instance.transform.Find("RegionLock").gameObject.AddComponent<JalraRia.UI.Feedback.UIRegionLock>();
            Player.Instance.AddRubies(7);
            int rubies = Player.Instance.Rubies;
            Application.openedUrls.Clear();
            regionLock.ActionOkay();
            Assert.Single(Application.openedUrls);
            EngineLoop.Reset();
            GameStart.Boot();
            Assert.True(EngineLoop.RunUntil(() => SaveController.Instance.SavegameLoaded));
            Assert.Equal(rubies, (int)Player.Instance.Rubies);
        }

        [Fact]
        public void TheChangeLogOnceClosedIsNotShownAgain()
        {
            GameStart.BootPastTutorial();
            Assert.Equal(FeedbackScreen.ChangeLog, UIFeedbackController.Instance.CurrentFeedbackScreen);
            UIFeedbackController.Instance.transform.Find("ChangeLog").gameObject.AddComponent<JalraRia.UI.Feedback.UIChangeLog>().ActionClose();

            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            Assert.Equal(FeedbackScreen.None, UIFeedbackController.Instance.CurrentFeedbackScreen);
            EngineLoop.Reset();
            GameStart.BootPastTutorial();
            Assert.NotEqual(FeedbackScreen.ChangeLog, UIFeedbackController.Instance.CurrentFeedbackScreen);
        }

        [Fact]
        public void TheStartPanelsRunOnlyAfterAppStartOutsideTheTutorial()
        {
            // A player who left the tutorial at its first menu step starts on the main screen.
            ObscuredPrefs.SetInt("TutorialStep", 1);
            GameStart.Boot();
            Assert.True(EngineLoop.RunUntil(() => MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen));
            RunStartPanels();
            Assert.Equal(FeedbackScreen.None, UIFeedbackController.Instance.CurrentFeedbackScreen);

            // Back from a battle, the map's animation shows the conquest, not the start panels.
            EngineLoop.Reset();
            GameStart.BootPastTutorial();
            MainUIController.Instance.OpenScreen(GameScreen.Battle);
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            RunStartPanels();
            Assert.Equal(FeedbackScreen.None, UIFeedbackController.Instance.CurrentFeedbackScreen);
        }

        [Fact]
        public void AMissingSaveStartsAFreshPlayerInTheTutorialBattle()
        {
            GameStart.Boot();
            Assert.True(EngineLoop.RunUntil(() => SaveController.Instance.SavegameLoaded));

            Assert.Equal(Balancing.Instance.RubiesAtStart, (int)Player.Instance.Rubies);
            Assert.Equal(Balancing.Instance.GoldAtStart, (int)Player.Instance.CurrentNation.Gold);
            Assert.Equal(1, (int)Player.Instance.CurrentNation.Level);
            Assert.Equal(6, Player.Instance.CurrentNation.Heroes.Count);
            Assert.Equal(0, TutorialController.Instance.CurrentTutorialStep);
            Assert.Equal(GameScreen.Battle, MainUIController.Instance.CurrentGameScreen);
        }

        [Fact]
        public void TheAdditionalScenesLoadAtStart()
        {
            bool loaded = false;
            SceneController.OnSceneLoadFinishedHandler handler = () => loaded = true;
            SceneController.OnSceneLoadFinished += handler;
            try
            {
                GameStart.Boot();
                Assert.True(EngineLoop.RunUntil(() => loaded, 30));
            }
            finally
            {
                SceneController.OnSceneLoadFinished -= handler;
            }
        }
    }
}
