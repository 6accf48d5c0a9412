using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Gamelogic.Grids2;
using JalraRia.ActiveSkills;
using JalraRia.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// The world hex map and the missions (job 11): a world picked on the main screen shows its
    /// fields, a won battle takes the selected field if it borders the player's, and the player's
    /// rank follows the fields; the mission counts the game's events, and a done one opens the chest.
    public class WorldMapTests : MenuTest
    {
        static WorldMapController Worlds { get { return WorldMapController.Instance; } }

        /// The start's hex grid; each world's map (the start's data) is a hex of radius 1 around
        /// (1,1): (1,1) and its six neighbours.
        static HexGridBehaviour Grid { get { return Worlds.GetHexGridBehaviour(); } }

        /// The main screen's button of a world that opens at the given nation level.
        internal static GuiWorld WorldButton(WorldMapController.World world, int requiredLevel)
        {
            var button = Screen<GuiWorld>();
            // The unlock animation fades the world's image.
            Get<Animator>(button, "animator").gameObject.AddComponent<UnityEngine.UI.Image>();
            Set(button, "currentWorld", world);
            Set(button, "requiredNationLevel", requiredLevel);
            button.gameObject.SetActive(true);
            return button;
        }

        static HexMapTile Field(int x, int y)
        {
            return Grid.GetHexMapTile(new GridPoint2(x, y));
        }

        /// The main UI's rival screen, with a portrait and background per hero.
        internal static GuiRivalScreen RivalScreen()
        {
            var rival = Screen<GuiRivalScreen>(null, MainUIController.Instance.transform);
            Get<GameObject>(rival, "nextPlayerObject").AddComponent<FacebookAvatarImage>();
            Get<GameObject>(rival, "nextPlayerTweenObject").AddComponent<FacebookAvatarImage>();
            Set(rival, "heroSprites", HeroSprites());
            Set(rival, "heroBackgroundSprites", HeroSprites());
            rival.gameObject.SetActive(true);
            return rival;
        }

        /// The map's progression panel on the main UI's world map: the player's fields and the rival
        /// to overtake.
        internal static UiHexMapProgression ProgressionPanel()
        {
            var panel = Screen<UiHexMapProgression>(null, Get<GameObject>(MainUIController.Instance, "PanelWorldMap").transform);
            Set(panel, "heroBackgroundSprites", HeroSprites());
            Set(panel, "heroFaceSprites", HeroSprites());
            Get<GameObject>(panel, "ownPlayerObject").AddComponent<UnityEngine.UI.Button>();
            Get<GameObject>(panel, "fillProgressBarFx").AddComponent<RectTransform>().gameObject.SetActive(false);
            panel.gameObject.SetActive(true);
            return panel;
        }

        static Sprite[] HeroSprites()
        {
            return new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        }

        /// The end of the rival screen's animation: the animator sends its clip event, if an Init
        /// started one.
        internal static void EndRivalAnimation(GuiRivalScreen rival)
        {
            if (Get<GuiRivalScreen.ConquerAnimationType>(rival, "currentConquerAnimationType") != GuiRivalScreen.ConquerAnimationType.None)
                rival.SendMessage("StartHexMapConquerAnimation");
        }

        GuiRivalScreen rival;
        GuiMapResult mapResult;

        /// The field tapped, then the battle's end with the player first (won) or second: the map's
        /// result screen opens, the rival screen's animation ends, and the progression panel ends
        /// the map's animation.
        void Battle(int x, int y, bool won)
        {
            rival = rival ?? RivalScreen();
            mapResult = mapResult ?? Screen<GuiMapResult>();
            Field(x, y).ActionSelectTile();
            GameController.Instance.SetPlayerRank(won ? 1 : 2);
            mapResult.gameObject.SetActive(true);
            mapResult.gameObject.SetActive(false);
            EndRivalAnimation(rival);
            Worlds.IsWorldMapAnimationActive = false;
        }

        [Fact]
        public void APickedWorldShowsItsFieldsAndAWonMatchTakesTheSelectedOneThroughTheMapsResult()
        {
            BattlePrefabs.BootReturningPlayer();
            GuiRivalScreen rivalScreen = RivalScreen();
            // The leaderboard result shows the world map: the map's result screen.
            GUIController.Instance.transform.Find("GuiLeaderboardResult").gameObject.AddComponent<GuiMapResult>();
            WorldButton(WorldMapController.World.Nurgrim, 1).ActionSelectWorld();
            Assert.Equal(WorldMapController.World.Nurgrim, Worlds.CurrentWorld);
            Assert.Equal(7, Grid.GetHexMapTiles().Count);
            Field(1, 1).ActionSelectTile();

            WinBattle(rivalScreen);

            Assert.True(Field(1, 1).IsOwnedByPlayer());
            Assert.Equal(1, Worlds.GetOwnPlayerScore());
            // The map's camera has moved in for the conquest.
            EngineLoop.Run(1.5f);
            Assert.Equal(45f, HexMapCamera.Instance.GetComponent<Camera>().fieldOfView);
        }

        /// A battle from the main screen, won by the player alone in it (the bots collect nothing):
        /// its game result, then the leaderboard result with the map's result; the rival screen's
        /// animation ends.
        static void WinBattle(GuiRivalScreen rivalScreen)
        {
            Balancing.Instance.RoundTimeInSeconds = 20;
            BattlePrefabs.PlayFromMainScreen();
            foreach (Mercenary soldiers in UnitCreator.Instance.Mercenaries.FindAll(m => m.gameObject.activeInHierarchy).GetRange(0, 2))
                BattlePrefabs.Touch(soldiers, BattlePrefabs.Me.GetSwarms()[0].GetComponentInChildren<CollectSwarmCollider>());
            GameObject gameResult = GUIController.Instance.transform.Find("GuiGameResult").gameObject;
            Assert.True(EngineLoop.RunUntil(() => gameResult.activeSelf, 1500));
            gameResult.GetComponent<GuiGameResult>().ActionClose();
            Assert.True(GUIController.Instance.transform.Find("GuiLeaderboardResult").gameObject.activeSelf);
            EndRivalAnimation(rivalScreen);
        }

        /// A returning player after the tutorial, on the map's UI as the scene holds it, picks the
        /// world Nurgrim and plays the map tutorial: dialog 163 read and tapped away (the tutorial's
        /// rival appears), the tutorial's field tapped, and its battle won (step 8 saved).
        HexMapTile PlayMapTutorial(out GuiRivalScreen rivalScreen, out UiHexMapProgression progression)
        {
            BattlePrefabs.BootReturningPlayer();
            Assert.Equal(163, FjordUIDialog.Instance.CurrentDialogIndex);
            Assert.True(FjordUIDialog.Instance.IsDialogOpen());
            rivalScreen = RivalScreen();
            progression = ProgressionPanel();
            GUIController.Instance.transform.Find("GuiLeaderboardResult").gameObject.AddComponent<GuiMapResult>();
            WorldButton(WorldMapController.World.Nurgrim, 1).ActionSelectWorld();

            // The player reads the dialog and taps it away: the tutorial's rival appears.
            EngineLoop.Run(3f);
            FjordUIDialog.Instance.ActionCloseDialog();
            EngineLoop.Run(1.5f);
            Assert.False(FjordUIDialog.Instance.IsDialogOpen());
            Assert.Equal("Badboy", Get<UnityEngine.UI.Text>(progression, "nextPlayerText").text);
            Assert.Equal(Vector3.one, Get<Transform>(progression, "nextPlayerImages").localScale);

            var tileButton = Screen<TutorialHexMapTileButton>();
            tileButton.gameObject.SetActive(true);
            tileButton.ActionClicked();
            HexMapTile enemyTile = Worlds.GetSelectedHexMapTile();
            Assert.NotNull(enemyTile);
            Assert.Same(TutorialController.Instance.TutorialEnemyTile, enemyTile);
            Assert.Equal(7, TutorialController.Instance.CurrentTutorialStep);

            WinBattle(rivalScreen);
            Assert.True(enemyTile.IsOwnedByPlayer());
            Assert.Equal(8, ObscuredPrefs.GetInt("TutorialStep"));
            return enemyTile;
        }

        [Fact]
        public void AfterTheTutorialTheMapTutorialLeadsToTheFirstConquestAndTheMapGoesOnAfterIt()
        {
            GuiRivalScreen rivalScreen;
            UiHexMapProgression progression;
            PlayMapTutorial(out rivalScreen, out progression);

            // The map's animation ends; a field next to the first is taken in the next battle.
            Assert.True(EngineLoop.RunUntil(() => !Worlds.IsWorldMapAnimationActive, 1200));
            GUIController.Instance.ActionLeaveBattle();
            HexMapTile nextTile = Grid.GetHexMapTiles().Find(Grid.IsAttackable);
            nextTile.ActionSelectTile();
            Assert.Same(nextTile, Worlds.GetSelectedHexMapTile());
            UnityEngine.UI.Text fieldCount = Get<UnityEngine.UI.Text>(progression, "ownPlayerFieldCountText");
            int fields = int.Parse(fieldCount.text);
            WinBattle(rivalScreen);
            Assert.True(nextTile.IsOwnedByPlayer());
            // The progression panel counts the field and ends the map's animation.
            Assert.True(EngineLoop.RunUntil(() => !Worlds.IsWorldMapAnimationActive, 1200));
            Assert.Equal((fields + 1).ToString(), fieldCount.text);
            AssertNoExceptions();
        }

        [Fact]
        public void AStartPastTheMapTutorialShowsThePlayersWorldWhoseStartAnimationRunsTheStartPanelsToTheRefusedLicence()
        {
            HexMapTile tutorialField = PlayMapTutorial(out _, out _);
            Assert.True(EngineLoop.RunUntil(() => !Worlds.IsWorldMapAnimationActive, 1200));
            GUIController.Instance.ActionLeaveBattle();

            // The player sends the game to the background and starts it again, on the same map UI.
            EngineLoop.Broadcast("OnApplicationPause", true);
            Application.Quit();
            EngineLoop.Reset();
            GameStart.Boot();
            RivalScreen();
            UiHexMapProgression progression = ProgressionPanel();
            var changeLog = FeedbackPanel<JalraRia.UI.Feedback.UIChangeLog>("ChangeLog");
            var sale = FeedbackPanel<GuiPanelInappSale>("InappSale");
            var licences = new List<AN_LicenseStatusCode>();
            Action<AN_LicenseRequestResult> onLicence = result => licences.Add(result.Status);
            AN_LicenseManager.OnLicenseRequestResult += onLicence;
            try
            {
                Assert.True(EngineLoop.RunUntil(() => MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen, 600));

                // No world tapped: the main screen shows the player's world and field, and the map's
                // start animation runs the start panels.
                Assert.Equal(WorldMapController.World.Nurgrim, Worlds.CurrentWorld);
                HexMapTile ownField = Grid.GetHexMapTile(tutorialField.ID);
                Assert.True(ownField.IsOwnedByPlayer());
                Assert.Equal("1", Get<UnityEngine.UI.Text>(progression, "ownPlayerFieldCountText").text);
                Assert.True(Worlds.IsWorldMapAnimationActive);
                Assert.NotNull(Get<Coroutine>(JalraRia.AppStartPanelsController.Instance, "checkStartPopupsTask"));

                // The panels wait while the change log is open, and the starter pack's sale over it
                // as the logo goes idle; the player closes both.
                EngineLoop.Run(3f);
                Assert.True(Worlds.IsWorldMapAnimationActive);
                Assert.Equal(FeedbackScreen.ChangeLog, OpenFeedback);
                // Taps on the map wait for the animation.
                ownField.ActionSelectTile();
                Assert.NotSame(ownField, Worlds.GetSelectedHexMapTile());
                Assert.True(EngineLoop.RunUntil(() => OpenFeedback == FeedbackScreen.IABSalePackage, 300));
                Assert.Empty(licences);
                sale.ActionClose();
                changeLog.ActionClose();
                Assert.True(EngineLoop.RunUntil(() => OpenFeedback == FeedbackScreen.RegionLock, 300));
                Assert.Equal(new[] { AN_LicenseStatusCode.NOT_LICENSED }, licences);

                // The map's camera has zoomed back: the animation ends and the map takes taps.
                Assert.True(EngineLoop.RunUntil(() => !Worlds.IsWorldMapAnimationActive, 300));
                ownField.ActionSelectTile();
                Assert.Same(ownField, Worlds.GetSelectedHexMapTile());
            }
            finally
            {
                AN_LicenseManager.OnLicenseRequestResult -= onLicence;
            }
            AssertNoExceptions();
        }

        [Fact]
        public void TheRivalTheProgressionPanelFindsIsTheOneTheRivalScreenShows()
        {
            // The progression panel follows the map's data past the map's tutorial steps (6 and 7).
            ObscuredPrefs.SetInt("TutorialStep", 8);
            GameStart.Boot();
            Assert.True(EngineLoop.RunUntil(() => MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen, 600));
            GuiRivalScreen rivalScreen = RivalScreen();
            ProgressionPanel();

            // The map's data as the server sends it: Astrid holds a field of the training world.
            Worlds.UpdateWorldData(new JSONObject("{\"Players\":[{\"playerId\":\"a\",\"name\":\"Astrid\"}],\"Tiles\":[{\"x\":2,\"y\":0,\"owner\":\"a\"}]}"));

            Assert.Equal("Astrid", Get<UnityEngine.UI.Text>(rivalScreen, "rivalText").text);
        }

        [Fact]
        public void AWorldAboveTheNationsLevelStaysLockedAndShowsNoMap()
        {
            BootReturningPlayer();
            bool lockedTapped = false;
            GuiWorld.OnLockedWorldTappedHandler onLocked = () => lockedTapped = true;
            GuiWorld.OnLockedWorldTapped += onLocked;
            try
            {
                WorldButton(WorldMapController.World.Nurgrim, Nation.Level + 1).ActionSelectWorld();
            }
            finally
            {
                GuiWorld.OnLockedWorldTapped -= onLocked;
            }
            Assert.True(lockedTapped);
            Assert.Equal(WorldMapController.World.Training, Worlds.CurrentWorld);
            Assert.Empty(Grid.GetHexMapTiles());
        }

        [Fact]
        public void OnlyAFieldNextToTheFirstConqueredOneCanBeTakenAndAFieldPaysItsRubiesOnce()
        {
            BootReturningPlayer();
            Worlds.UnlockWorld(WorldMapController.World.Nurgrim);
            Worlds.LoadWorld(WorldMapController.World.Nurgrim);
            Field(1, 0).RubyReward = 15;
            int rubies = Player.Instance.Rubies;

            Battle(1, 0, false);
            Assert.False(Field(1, 0).IsOwnedByPlayer());
            Battle(1, 0, true);
            Assert.Equal(rubies + 15, (int)Player.Instance.Rubies);

            // (1,2) is two steps from (1,0); (0,1) borders it.
            Battle(1, 2, true);
            Assert.False(Field(1, 2).IsOwnedByPlayer());
            Battle(0, 1, true);
            Assert.True(Field(0, 1).IsOwnedByPlayer());

            Battle(1, 0, true);
            Assert.Equal(rubies + 15, (int)Player.Instance.Rubies);
            Assert.Equal(2, Worlds.GetOwnPlayerScore());
        }

        [Fact]
        public void TheRankCountsThePlayersWithMoreFieldsAndTheRivalIsTheClosestOfThem()
        {
            BootReturningPlayer();
            Worlds.UnlockWorld(WorldMapController.World.Nurgrim);
            Worlds.LoadWorld(WorldMapController.World.Nurgrim);
            Worlds.UpdateWorldData(new JSONObject(
                "{\"World\":\"Nurgrim\",\"Players\":[{\"playerId\":\"a\",\"name\":\"Astrid\"},{\"playerId\":\"b\",\"name\":\"Bo\"}]," +
                "\"Tiles\":[{\"x\":2,\"y\":0,\"owner\":\"a\"},{\"x\":2,\"y\":1,\"owner\":\"a\"},{\"x\":1,\"y\":2,\"owner\":\"a\"},{\"x\":0,\"y\":2,\"owner\":\"b\"}]}"));
            Assert.Equal(3, Worlds.GetCurrentHighscoreRank());
            Assert.Equal("Bo", Worlds.CalcNextPlayer().PlayerName);

            Field(1, 0).ActionSelectTile();
            Assert.Equal(2, Worlds.GetVirtualHighscoreRank());
            Battle(1, 0, true);
            Battle(1, 1, true);

            Assert.Equal(2, Worlds.GetCurrentHighscoreRank());
            Assert.Equal("Astrid", Worlds.CalcNextPlayer().PlayerName);
            Assert.Equal(3, Worlds.GetNextPlayerScore());
        }

        [Fact]
        public void TheRankAConquestPromisesCountsTheFieldItsHolderLoses()
        {
            BootReturningPlayer();
            Worlds.UnlockWorld(WorldMapController.World.Nurgrim);
            Worlds.LoadWorld(WorldMapController.World.Nurgrim);
            Worlds.UpdateWorldData(new JSONObject("{\"World\":\"Nurgrim\",\"Tiles\":[{\"x\":2,\"y\":0,\"owner\":\"a\"}," +
                "{\"x\":2,\"y\":1,\"owner\":\"a\"},{\"x\":1,\"y\":2,\"owner\":\"a\"},{\"x\":0,\"y\":2,\"owner\":\"a\"}]}"));
            Battle(1, 1, true);
            Battle(1, 0, true);

            // 2 fields against a's 4: taking one of a's makes it 3 against 3.
            Field(2, 1).ActionSelectTile();
            Assert.Equal(1, Worlds.GetVirtualHighscoreRank());
            Battle(2, 1, true);
            Assert.Equal(1, Worlds.GetCurrentHighscoreRank());
            // The rival screen showed the climb.
            Assert.Equal("1 position up", Get<UnityEngine.UI.Text>(rival, "rankUpPositionText").text);
        }

        static MissionController Missions { get { return MissionController.Instance; } }

        /// A player past the tutorial in a battle (the play mode the battle's start sets), whose
        /// mission is the potion mission of the shipped missions (the 9th: one respawn with a
        /// potion). The player owns two potions and has picked one for the next respawn.
        static void BattleWithPotionMission()
        {
            GameStart.BootPastTutorial();
            GameState.Instance.CurrentPlayMode = GameState.PlayMode.Battle;
            MainUIController.Instance.OpenScreen(GameScreen.Battle);
            Missions.GenerateBattleQuest(8);
            Assert.Equal("109", Missions.GetCurrentMission().MissionID);
            // The scene's attack potion.
            BuffController.Instance.AddPotionToInventory(4, 2);
            BuffController.Instance.SelectedPotionId = 4;
        }

        [Fact]
        public void AMissionDoneInBattleOpensTheChestAtTheNextBattlesStart()
        {
            BattleWithPotionMission();
            Screen<GuiMission>().gameObject.SetActive(true);
            int skillCards = SkillCardController.Instance.GetSkillDataById(1).Amount;

            BuffController.Instance.UseSelectedPotion();
            Assert.True(Missions.GetCurrentMission().IsDone());
            Assert.Equal(skillCards, SkillCardController.Instance.GetSkillDataById(1).Amount);

            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            Missions.CheckCurrentMission();
            // The first mystery chest holds a skill card; the mission banner hands it out.
            Assert.Equal(skillCards + 1, SkillCardController.Instance.GetSkillDataById(1).Amount);
            Assert.NotEqual("109", Missions.GetCurrentMission().MissionID);
            Assert.False(Missions.GetCurrentMission().IsDone());
        }

        [Fact]
        public void EachDoneMissionPaysOneChestAlsoOnceEveryMissionWasDrawnAndDone()
        {
            BattleWithPotionMission();
            int chests = 0;
            MissionController.OnBattleQuestCompletedHandler onChest = content => chests++;
            MissionController.OnBattleQuestCompleted += onChest;
            try
            {
                // More missions than the scene's nine, so done ones are drawn again.
                for (int done = 1; done <= 12; done++)
                {
                    Mission mission = Missions.GetCurrentMission();
                    Missions.CheckMission(mission.MissionType, mission.MissionTarget, mission.TargetValue);
                    Missions.CheckCurrentMission();
                    Assert.Equal(done, chests);
                    Assert.False(Missions.GetCurrentMission().IsDone());
                }
            }
            finally
            {
                MissionController.OnBattleQuestCompleted -= onChest;
            }
        }

        [Fact]
        public void NothingCountsTowardTheMissionInTraining()
        {
            BattleWithPotionMission();
            GameState.Instance.CurrentPlayMode = GameState.PlayMode.Training;

            BuffController.Instance.UseSelectedPotion();

            Assert.Equal(0, Missions.GetCurrentMission().CurrentValue);
        }

        [Fact]
        public void AMissionsProgressComesBackAfterARestart()
        {
            BattleWithPotionMission();
            Missions.GenerateBattleQuest(1);
            Missions.CheckMission(MissionType.Battle, MissionTarget.Move, 4);

            // The player sends the game to the background (which saves) and starts it again.
            EngineLoop.Broadcast("OnApplicationPause", true);
            Application.Quit();
            EngineLoop.Reset();
            GameStart.Boot();
            Assert.True(EngineLoop.RunUntil(() => JalraRia.SaveController.Instance.SavegameLoaded, 300));

            Assert.Equal("102", Missions.GetCurrentMission().MissionID);
            Assert.Equal(4, Missions.GetCurrentMission().CurrentValue);
        }
    }
}
