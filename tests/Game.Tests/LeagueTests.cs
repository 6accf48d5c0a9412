/*
 * Plays league seasons, invites, live missions and the match scoreboard end to end against an
 * in-process BackendServer. Each test's constructor replaces that server, so memberships and
 * scores never carry over. League tests set the season times through StartSeason, open the league
 * screens through OpenLeague, and move time either by shifting the server clock or by running the
 * engine loop. Kills are fed in by raising the swarm group's OnPlayerKilled event, and scores are
 * read back from the backend's single membership, the live mission controller or the leaderboard.
 * Match tests either enter an offline room with the needed controllers or play a full match from
 * the main screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using JalraRia;
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using JalraRia.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LeagueTests : SocialTest
    {
        /// <summary>
        /// Two teams open from level 0: team 1 plays the MissionKillerKing league and team 2 plays
        /// KillWithRangeAttack. That is why the mission test joins team 1 and the kill test joins
        /// team 2.
        /// </summary>
        const string Teams = "[{\"TeamId\":1,\"TeamName\":\"Kings\",\"LeagueType\":\"MissionKillerKing\",\"RequiredLevel\":0},"
            + "{\"TeamId\":2,\"TeamName\":\"Archers\",\"LeagueType\":\"KillWithRangeAttack\",\"RequiredLevel\":0}]";

        /// <summary>
        /// Start of the playing phase, set while StartSeason boots. JoinTeamAndPlay later moves the
        /// server clock an hour past it.
        /// </summary>
        DateTime seasonStart;

        public LeagueTests()
        {
            // xUnit builds a new class instance for each test, so every test gets a fresh backend
            // and sees no membership or score from another test.
            BackendServer.Instance = new BackendServer();
        }

        // A registered player in a single-player league season whose join window opened an hour ago
        // and whose playing phase starts in four days.
        void StartSeason(int maxTeamSize = 50)
        {
            // The season values are loaded inside the boot callback, from the server clock at that
            // moment. The join window opened at seasonStart minus 4 days and 1 hour, which is one
            // hour ago. Playing begins at seasonStart, and the league ends 6 days after it.
            BootReturningPlayer(() =>
            {
                seasonStart = TimeController.Instance.CurrentServerUTCTime.AddDays(4);
                Balancing.Instance.LoadValues(new JSONObject("{\"LeagueSeasonId\":1,\"IsSinglePlayerLeagueActive\":true,\"MaxLeagueTeamSize\":" + maxTeamSize
                    + ",\"LeagueTeams\":" + Teams
                    + ",\"LeagueJoinStartedUnixTimestamp\":" + Helpers.UnixTimestampFromDateTime(seasonStart.AddDays(-4).AddHours(-1))
                    + ",\"LeaguePlayingStartUnixTimestamp\":" + Helpers.UnixTimestampFromDateTime(seasonStart)
                    + ",\"LeagueEndedUnixTimestamp\":" + Helpers.UnixTimestampFromDateTime(seasonStart.AddDays(6)) + "}"));
            });
        }

        // The player opens the league from the main screen. Its screens are on their panels with
        // their prefabs, as the scene holds them.
        static UILeagueJoinScreen OpenLeague()
        {
            // Resolves the join and progression screens and their row prefabs before the league
            // opens, then runs the engine loop 0.1 seconds before returning the join screen.
            var join = Panel<UILeagueJoinScreen>("PanelLeagueJoinScreen", "TeamEntryPrefab", typeof(UILeagueTeamEntry), typeof(UISinglePlayerLeagueEntry));
            var progression = Panel<UILeagueProgressionScreen>("PanelLeagueProgressionScreen", "SinglePlayerRewardPrefab", typeof(UISinglePlayerLeagueReward));
            Prefab(progression, "OwnPlayerEntryPrefab", typeof(UILeaguePlayerEntry));
            Prefab(progression, "LeaguePlayerEntryPrefab", typeof(UILeaguePlayerEntry));
            MainUIController.Instance.OpenLeague();
            EngineLoop.Run(0.1f);
            return join;
        }

        /// <summary>
        /// Returns the panel's screen if it already has one, so a second OpenLeague reuses it. Only
        /// a newly added screen gets its wiring filled and its prefab components.
        /// </summary>
        static T Panel<T>(string panelField, string prefabField, params Type[] prefabComponents) where T : MonoBehaviour
        {
            GameObject panel = Part(MainUIController.Instance, panelField);
            T screen = panel.GetComponent<T>();
            if (screen != null) return screen;
            screen = panel.AddComponent<T>();
            SceneWiring.Fill(screen);
            Prefab(screen, prefabField, prefabComponents);
            return screen;
        }

        static void Prefab(Component screen, string field, params Type[] components)
        {
            // Adds and fills only the components the prefab lacks, so repeated calls leave exactly
            // one of each.
            GameObject prefab = Part(screen, field);
            foreach (Type type in components)
                if (prefab.GetComponent(type) == null) SceneWiring.Fill(prefab.AddComponent(type));
        }


        static UISinglePlayerLeagueEntry Entry(UILeagueJoinScreen screen, int teamId)
        {
            // Single throws when no entry, or more than one, has the id, so duplicated rows fail
            // the test here.
            return Part(screen, "TeamContent").GetComponentsInChildren<UISinglePlayerLeagueEntry>().Single(e => e.GetTeamEntryId() == teamId);
        }

        static void Wait(double seconds)
        {
            // No engine frame runs here; only later calls see the new server time.
            TimeController.Instance.CurrentServerUTCTime = TimeController.Instance.CurrentServerUTCTime.AddSeconds(seconds);
        }

        [Fact]
        public void AppliedPlayerJoinsTheLeagueAfterTheVerificationTime()
        {
            StartSeason();
            var verification = FeedbackPanel<UILeagueApplicationVerification>("LeagueApplicationVerification");
            var allow = FeedbackPanel<JalraRia.UI.Feedback.UIAllowNotifications>("AllowNotifications");
            var join = FeedbackPanel<UILeagueJoinTeam>("LeagueJoinTeam");
            // The player declined notifications (the tutorial's last dialog).
            RemoteNotificationController.Instance.ChangedNotificationSettings(false);
            UILeagueJoinScreen screen = OpenLeague();

            // Applying opens the verification panel, and OK on it leads to the allow-notifications
            // panel.
            Entry(screen, 1).ActionOnApplyForTeam();
            Assert.True(verification.gameObject.activeSelf);
            verification.ActionOnOk();
            Assert.False(verification.gameObject.activeSelf);
            Assert.True(allow.gameObject.activeSelf);
            allow.ActionAllow();
            Assert.True(OptionController.Instance.IsNotificationActivate);
            Assert.False(allow.gameObject.activeSelf);
            // Moving the clock past the local join delay and reopening the league turns team 1's
            // entry into one with a Join button.
            Wait(Balancing.Instance.LeagueJoinTeamLocalDelayInSeconds);
            screen = OpenLeague();
            Assert.True(Part(Entry(screen, 1), "joinTeamButton").activeSelf);
            Entry(screen, 1).ActionOnJoinTeam();
            Assert.Equal(FeedbackScreen.LeagueJoinTeam, OpenFeedback);
            Assert.True(join.gameObject.activeSelf);
            // A 0.1 second run takes the backend's reply. After it, the panel is closed and the
            // joined team id is 1, both locally and in the server's only membership.
            join.ActionJoinTeam();
            EngineLoop.Run(0.1f);

            Assert.False(join.gameObject.activeSelf);
            Assert.Equal(1, LeagueController.LeagueJoinedTeamId);
            Assert.Equal(1, BackendServer.Instance.LeagueMemberships.Single().TeamId);
            AssertNoErrors();
        }

        [Fact]
        public void TeamFilledDuringTheVerificationRefusesTheJoinAndShowsFull()
        {
            // A team of one. After the player's verification, Toad fills team 1 on the backend
            // before the player tries to join.
            StartSeason(maxTeamSize: 1);
            var join = FeedbackPanel<UILeagueJoinTeam>("LeagueJoinTeam");
            var failure = FeedbackPanel<UILeagueJoinFailure>("LeagueJoinFailure");
            var verification = FeedbackPanel<UILeagueApplicationVerification>("LeagueApplicationVerification");
            UILeagueJoinScreen screen = OpenLeague();
            Entry(screen, 1).ActionOnApplyForTeam();
            verification.ActionOnOk();
            Wait(Balancing.Instance.LeagueJoinTeamLocalDelayInSeconds);
            screen = OpenLeague();
            BackendServer.Instance.JoinLeagueTeam(OtherPlayer("Toad"), 1, 1);

            Entry(screen, 1).ActionOnJoinTeam();
            join.ActionJoinTeam();
            EngineLoop.Run(0.1f);
            // The server refuses the join and the failure panel opens. After OK, no team is joined
            // or requested, team 1 shows as full, and team 2 can still be applied for.
            Assert.True(failure.gameObject.activeSelf);
            failure.ActionOnOk();
            screen = OpenLeague();

            Assert.Equal(FeedbackScreen.None, OpenFeedback);
            Assert.False(failure.gameObject.activeSelf);
            Assert.Equal(-1, LeagueController.LeagueJoinedTeamId);
            Assert.Equal(-1, LeagueController.LeagueJoinRequestedTeamId);
            Assert.True(Part(Entry(screen, 1), "goLeagueFull").activeSelf);
            Assert.True(Part(Entry(screen, 2), "applyForTeamButton").GetComponent<UnityEngine.UI.Button>().interactable);
            AssertNoErrors();
        }

        [Fact]
        public void AnInviteSharedFromItsCardIsShownAsBeingChecked()
        {
            // No season values are loaded here, unlike StartSeason.
            BootReturningPlayer(null);
            var processing = FeedbackPanel<UILeagueInviteProcessing>("LeagueInviteProcessing");
            // The invite grid with its first card, as the scene holds it.
            UILeagueInviteEntry card = null;
            // The lambda gives the grid one card as its only invite entry.
            Screen<UILeagueInviteGrid>(grid =>
            {
                card = Screen<UILeagueInviteEntry>();
                BattlePrefabs.Set(grid, "inviteEntries", new List<UILeagueInviteEntry> { card });
            });

            // Sharing from the card opens the processing panel within 1.1 seconds. Closing it
            // leaves invite slot 0 in the Checking state.
            card.ActionInvite();
            EngineLoop.Run(1.1f);
            Assert.True(processing.gameObject.activeSelf);
            processing.ActionOnOk();

            Assert.False(processing.gameObject.activeSelf);
            Assert.Equal(FeedbackScreen.None, OpenFeedback);
            Assert.Equal(LeagueController.InviteState.Checking, LeagueController.GetInviteSlotState(0));
            AssertNoErrors();
        }

        [Fact]
        public void TwoPaidInvitesAreRewardedOnTheFirstTwoInviteSlots()
        {
            BootReturningPlayer(null);
            string me = GameState.Instance.UserIdFromServer;
            // The app is paused while the backend accepts two share invites for this user; then
            // the game restarts and must find both.
            EngineLoop.Broadcast("OnApplicationPause", true);
            BackendServer.Instance.AcceptShareInvite(OtherPlayer("Toad"), me, "Share Native");
            BackendServer.Instance.AcceptShareInvite(OtherPlayer("Newt"), me, "Share Native");
            Restart();

            // Two rewarded invites fill slots 0 and 1, and slot 1 being Rewarded shows that the
            // second invite counted too.
            Assert.Equal(2, LeagueController.GetRewardedLeagueInvites());
            Assert.Equal(LeagueController.InviteState.Rewarded, LeagueController.GetInviteSlotState(1));
            AssertNoErrors();
        }

        // Joins the team at the last minute, as the team entry's apply does then, and plays a match in
        // the league's playing phase.
        void JoinTeamAndPlay(int teamId)
        {
            // The join is sent and its reply taken while the clock is still in the join window.
            // Only then is the clock set an hour past seasonStart, inside the playing phase, and a
            // match started.
            LeagueController.StartJoinTeamPeriode(teamId);
            ServerCommunicationController.Instance.UpdateLeagueTeam();
            EngineLoop.Run(0.1f);
            TimeController.Instance.CurrentServerUTCTime = seasonStart.AddHours(1);
            StartMatch();
        }

        [Fact]
        public void PlayingLeagueShowsThePlayersRankAmongTheBestOfHisLeague()
        {
            StartSeason();
            string toad = OtherPlayer("Toad");
            // Toad is on team 1 with 5 points, and the player joins the same team and reports 3.
            BackendServer.Instance.JoinLeagueTeam(toad, 1, 1);
            BackendServer.Instance.AddLeagueScore(toad, 1, 5);
            JoinTeamAndPlay(1);
            ServerCommunicationController.Instance.UpdateSinglePlayerLeagueScore(3);
            EngineLoop.Run(0.1f);

            OpenLeague();
            Transform content = Part(Part(MainUIController.Instance, "PanelLeagueProgressionScreen").GetComponent<UILeagueProgressionScreen>(), "Content").transform;
            string[] rows = content.GetComponentsInChildren<UILeaguePlayerEntry>()
                .Select(row => Part(row, "playerRankText").GetComponent<UnityEngine.UI.Text>().text + " " + Part(row, "playerNameText").GetComponent<UnityEngine.UI.Text>().text).ToArray();

            // The first row is the player's own entry, then comes the ranked list. Toad's 5 beats
            // the player's 3, so Frog is 2nd in both places, and one reward row shows.
            Assert.Equal(new[] { "2. Frog", "1. Toad", "2. Frog" }, rows);
            Assert.Single(content.GetComponentsInChildren<UISinglePlayerLeagueReward>());
            AssertNoErrors();
        }

        /// Reopening the league progression, or a second reply while it is open, shows the same rows again, not more.
        [Fact]
        public void ReopenedLeagueProgressionShowsItsRowsOnce()
        {
            StartSeason();
            JoinTeamAndPlay(1);
            OpenLeague();
            Transform content = Part(Part(MainUIController.Instance, "PanelLeagueProgressionScreen").GetComponent<UILeagueProgressionScreen>(), "Content").transform;
            // Row names in child order. Comparing them after a reopen and after a second
            // GetLeagueTeams reply catches rows that are added again instead of replaced.
            Func<string[]> rows = () => content.Cast<Transform>().Select(row => row.name).ToArray();
            string[] first = rows();

            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            OpenLeague();
            Assert.Equal(first, rows());
            ServerCommunicationController.Instance.GetLeagueTeams();
            EngineLoop.Run(0.1f);

            Assert.Equal(first, rows());
            Assert.Equal(3, first.Length);
            AssertNoErrors();
        }

        static int ServerScore()
        {
            // Single: in these tests the player's membership is the only one on the backend.
            return BackendServer.Instance.LeagueMemberships.Single().Score;
        }

        static void Kill(int victim, int killer, SwarmController.HitByType hitBy)
        {
            // Raises the swarm group's static OnPlayerKilled event as a fight would, with the
            // victim's and the killer's ids. It then runs the loop 0.1 seconds so the kill's
            // effects are handled.
            Raise(typeof(SwarmGroupController), "OnPlayerKilled", victim, killer, true, hitBy);
            EngineLoop.Run(0.1f);
        }

        [Fact]
        public void MissionLeagueScoresTheLiveMissionsOfItsTypeThatThePlayerWins()
        {
            StartSeason();
            JoinTeamAndPlay(1);
            // The player's Photon id is the killer or victim below; ids 7, 8 and from 20 up stand
            // for other armies.
            int me = PhotonNetwork.player.ID;

            LiveMissionController.Instance.TriggerLiveMission(LiveMissionType.KillerKing);
            // Reaching the mission's target first wins it and scores 1 in the player's mission
            // league.
            Kills(me, Target());
            Assert.Equal(1, ServerScore());
            LiveMissionController.Instance.TriggerLiveMission(LiveMissionType.KillerKing);
            // In the second mission the player is killed and army 7 reaches the target, so the
            // score stays at 1.
            Kill(me, 7, SwarmController.HitByType.Bomb);
            Kills(7, Target());

            Assert.Equal(1, ServerScore());
            AssertNoErrors();
        }

        [Fact]
        public void KillLeagueScoresOnlyThePlayersKillsOfItsAttack()
        {
            StartSeason();
            JoinTeamAndPlay(2);
            int me = PhotonNetwork.player.ID;

            // Only the first kill scores, a range attack kill by the player. A bomb kill, killing
            // himself and being killed by a range attack add nothing.
            Kill(7, me, SwarmController.HitByType.RangeAttack);
            Kill(8, me, SwarmController.HitByType.Bomb);
            Kill(me, me, SwarmController.HitByType.RangeAttack);
            Kill(me, 7, SwarmController.HitByType.RangeAttack);

            Assert.Equal(1, ServerScore());
            AssertNoErrors();
        }

        // A match against bots, with the scene's live missions (killer king: 10 kills in 2 minutes),
        // and the level's leaderboard and swarms that they read.
        static LiveMissionController StartMatch()
        {
            // An offline Photon room with the leaderboard controller, its PhotonView and the
            // swarms controller that the live missions read.
            EnterOfflineRoom();
            Need(typeof(LeaderboardController), typeof(PhotonView));
            Need<SwarmsController>();
            return LiveMissionController.Instance;
        }

        /// <summary>
        /// Kills needed to win the current live mission, from its data.
        /// </summary>
        static int Target() { return LiveMissionController.Instance.GetCurrentLiveMission().LiveMissionData.TargetValue; }

        /// <summary>
        /// Time between one live mission's end and the next one's start, from Balancing.
        /// </summary>
        static float Delay { get { return Balancing.Instance.LiveMissionDelayBetweenMissions; } }

        // The killer's kills of other armies, alternating the kind of hit.
        static void Kills(int killer, int count)
        {
            // Victims are 20, 21, 22 and on, clear of ids 7 to 9. Even kills are bomb hits and odd
            // ones dragon hits, so a count of 3 gives Bomb, Dragon, Bomb.
            for (int kill = 0; kill < count; kill++)
                Kill(20 + kill, killer, kill % 2 == 0 ? SwarmController.HitByType.Bomb : SwarmController.HitByType.Dragon);
        }

        [Fact]
        public void FirstAtTheTargetWinsTheMissionAndTheNextStartsAfterTheDelay()
        {
            BootReturningPlayer(null);
            LiveMissionController missions = StartMatch();
            // The battle screen's live mission panel and countdown.
            UILiveMission panel = Screen<UILiveMission>();
            Screen<UILiveMissionTimerWidget>();

            missions.TriggerLiveMission(LiveMissionType.KillerKing);
            // Army 4 takes one kill first, then army 3 reaches the target and wins. That empties
            // the pot and names a winner on the panel.
            Kill(7, 4, SwarmController.HitByType.RangeAttack);
            Kills(3, Target());
            Assert.Equal(LiveMissionType.None, missions.GetCurrentLiveMissionType());
            Assert.Equal(0, missions.GetCurrentScorePot());
            Assert.StartsWith("Winner: ", Part(panel, "textCurrentLeader").GetComponent<TMPro.TextMeshProUGUI>().text);
            // Half a second before the delay ends no mission runs. A further second passes the
            // delay, and the next mission starts with a pot of 100.
            EngineLoop.Run(Delay - 0.5f);
            Assert.Equal(LiveMissionType.None, missions.GetCurrentLiveMissionType());
            EngineLoop.Run(1f);

            Assert.NotEqual(LiveMissionType.None, missions.GetCurrentLiveMissionType());
            Assert.Equal(100, missions.GetCurrentScorePot());
            AssertNoErrors();
        }

        [Fact]
        public void AtTheEndOfItsTimeTheLeaderWinsAndAMissionWithoutScoreLeavesThePot()
        {
            BootReturningPlayer(null);
            LiveMissionController missions = StartMatch();
            var winners = new List<int>();
            // Records each finished mission's winner id. The handler is removed in finally because
            // the event is static and would otherwise still fire in later tests.
            LiveMissionController.OnLiveMissionFinishedHandler finished = (name, id) => winners.Add(id);
            LiveMissionController.OnLiveMissionFinished += finished;
            try
            {
                missions.TriggerLiveMission(LiveMissionType.KillerKing);
                float duration = missions.GetCurrentLiveMission().LiveMissionData.DurationInSeconds;
                // The first mission runs out with no kills and finishes with winner -1.
                EngineLoop.Run(duration + 1f);
                missions.TriggerLiveMission(LiveMissionType.KillerKing);
                // Army 3 has one kill and army 4 has two, so 4 leads when time runs out and wins.
                // The pot read during this mission is 200, the unwon mission's 100 plus this
                // one's.
                Kill(7, 3, SwarmController.HitByType.Bomb);
                Kill(8, 4, SwarmController.HitByType.Bomb);
                Kill(9, 4, SwarmController.HitByType.Bomb);
                int pot = missions.GetCurrentScorePot();
                EngineLoop.Run(duration + 1f);

                Assert.Equal(new[] { -1, 4 }, winners);
                Assert.Equal(200, pot);
            }
            finally
            {
                LiveMissionController.OnLiveMissionFinished -= finished;
            }
            AssertNoErrors();
        }

        [Fact]
        public void TheNextMatchWaitsTheDelayBeforeItsFirstLiveMission()
        {
            BootReturningPlayer(null);
            LiveMissionController missions = StartMatch();
            missions.TriggerLiveMission(LiveMissionType.KillerKing);
            Kills(3, Target());
            // The match is left right after a won mission, and ten seconds pass outside any room.
            PhotonNetwork.LeaveRoom();
            EngineLoop.Run(10f);

            EnterOfflineRoom();
            // One second into the next match no mission runs; one full delay later there is one.
            EngineLoop.Run(1f);
            Assert.Equal(LiveMissionType.None, missions.GetCurrentLiveMissionType());
            EngineLoop.Run(Delay);
            Assert.NotEqual(LiveMissionType.None, missions.GetCurrentLiveMissionType());
            AssertNoErrors();
        }

        [Fact]
        public void ALiveMissionStartsByItselfWithinAMatch()
        {
            BattlePrefabs.BootReturningPlayer();
            BattlePrefabs.PlayFromMainScreen();
            LiveMissionController missions = LiveMissionController.Instance;

            // Stops when a mission starts or the game stops running; the second assert tells the
            // two apart.
            EngineLoop.RunUntil(() => missions.GetCurrentLiveMissionType() != LiveMissionType.None || !TimeController.Instance.IsGameRunning);

            Assert.NotEqual(LiveMissionType.None, missions.GetCurrentLiveMissionType());
            Assert.True(TimeController.Instance.IsGameRunning);
            AssertNoErrors();
        }

        [Fact]
        public void ALiveMissionRunningWhenItsMatchEndsEndsWithItAndItsPot()
        {
            BattlePrefabs.BootReturningPlayer();
            // A 20 second round makes the match end soon. RunUntil must report that the room was
            // left within its limit.
            Balancing.Instance.RoundTimeInSeconds = 20;
            BattlePrefabs.PlayFromMainScreen();
            LiveMissionController missions = LiveMissionController.Instance;
            missions.TriggerLiveMission(LiveMissionType.GoldenGoat);
            Assert.True(EngineLoop.RunUntil(() => !PhotonNetwork.inRoom, 1500));
            GUIController.Instance.ActionLeaveBattle();
            EngineLoop.Run(1f);

            // The next match must start without the old mission and with an empty pot.
            BattlePrefabs.PlayFromMainScreen();

            Assert.Equal(LiveMissionType.None, missions.GetCurrentLiveMissionType());
            Assert.Equal(0, missions.GetCurrentScorePot());
            AssertNoErrors();
        }

        [Fact]
        public void ABotThatWinsALiveMissionGetsThePotAsPoints()
        {
            BattlePrefabs.BootReturningPlayer();
            BattlePrefabs.PlayFromMainScreen();
            SwarmController bot = BattlePrefabs.BotSwarm();
            int botId = bot.GetGroupId();
            // Sums every leaderboard entry whose swarm group is the bot's, read before and after
            // the mission.
            Func<int> botScore = () => LeaderboardController.Instance.GetCurrentLeaderboard().Where(e => e.Value.SwarmGroupID == botId).Sum(e => e.Value.Score);
            int score = botScore();
            LiveMissionController missions = LiveMissionController.Instance;
            missions.TriggerLiveMission(LiveMissionType.GoldRush);
            int pot = missions.GetCurrentScorePot();
            string winner = null;
            LiveMissionController.OnLiveMissionFinishedHandler finished = (name, id) => winner = name;
            LiveMissionController.OnLiveMissionFinished += finished;
            // The bot picks up gold worth the mission's target.
            var gold = BattlePrefabs.Place<JalraRia.Pickups.Gold>(bot.GetSwarmPosition(), typeof(SphereCollider));
            BattlePrefabs.Set(gold, "amount", missions.GetCurrentLiveMission().LiveMissionData.TargetValue);
            try { BattlePrefabs.Touch(gold, bot.GetComponentInChildren<SwarmCollider>()); }
            finally { LiveMissionController.OnLiveMissionFinished -= finished; }

            Assert.Equal(LiveMissionType.None, missions.GetCurrentLiveMissionType());
            // The bot's score grows by exactly the pot read when the mission began.
            Assert.Equal(score + pot, botScore());
            // Announced by name, though the bot had no points before.
            Assert.Equal(bot.ParentGroup.GetComponent<SwarmGroupAIController>().BotPlayer, winner);
            AssertNoErrors();
        }

        [Fact]
        public void ThePlayersArrowsThatFellAnArmyScoreInTheArrowFestival()
        {
            BattlePrefabs.BootReturningPlayer();
            BattlePrefabs.PlayFromMainScreen();
            LiveMissionController missions = LiveMissionController.Instance;
            SwarmController bot = BattlePrefabs.BotSwarm();
            missions.TriggerLiveMission(LiveMissionType.ArrowFestival);
            // A kill by a bomb counts nothing.
            Kill(7, bot.GetGroupId(), SwarmController.HitByType.Bomb);
            // Waits until the bot can be hit before aiming at it.
            BattlePrefabs.UntilVulnerable(bot);
            // The festival's bow: aimed, then shot at the bot.
            JalraRia.ActiveSkills.ActiveSkill bow = BattlePrefabs.Me.GetActiveSkill(JalraRia.ActiveSkills.ActiveSkillType.RangeAttack);
            // The first use, with null, aims and the second shoots at the bot's position. The
            // target zone is then touched to the bot's whole-swarm collider, and the loop runs
            // until the zone is destroyed.
            bow.UseSkill(null);
            bow.UseSkill(bot.GetSwarmPosition());
            RangeAttackTargetZone zone = UnityEngine.Object.FindObjectOfType<RangeAttackTargetZone>();
            BattlePrefabs.Touch(zone, bot.GetComponentInChildren<WholeSwarmCollider>());
            EngineLoop.RunUntil(() => zone == null, 600);

            Dictionary<int, int> score = missions.GetCurrentLiveMissionScore();
            // The player's arrow kill scores 1, and the bot, with only a bomb kill, has no
            // positive score.
            Assert.Equal(1, score[BattlePrefabs.Me.GetGroupId()]);
            Assert.False(score.ContainsKey(bot.GetGroupId()) && score[bot.GetGroupId()] > 0);
            AssertNoErrors();
        }

        /// In last man standing, with no swarm followed yet, the spectator camera follows a living bot, both when the
        /// player's respawn countdown ends and when his army falls with no swarm group credited.
        [Fact]
        public void LastManStandingSpectatorFollowsALivingBotWhenNoSwarmWasFollowed()
        {
            BattlePrefabs.BootReturningPlayer();
            BattlePrefabs.PlayFromMainScreen();
            LiveMissionController missions = LiveMissionController.Instance;
            // The player's army falls to no one (no fight has named a winner).
            Action fall = () => { foreach (SwarmController swarm in BattlePrefabs.Me.GetSwarms().ToList()) BattlePrefabs.Me.DeactivateSwarm(swarm, false); };
            // True only while the camera follows a swarm that is alive and is not the player's
            // group.
            Func<bool> followsALivingBot = () => CameraController.Instance.FollowSwarmTarget != null
                && CameraController.Instance.FollowSwarmTarget.IsAlive() && !CameraController.Instance.FollowSwarmTarget.IsPlayerGroup();
            fall();
            missions.TriggerLiveMission(LiveMissionType.LastManStanding);
            // With the player's army already down, the mission starts, respawn is pressed and 6
            // seconds run. The camera must then be on a living bot.
            GUIController.Instance.ActionRespawn();
            EngineLoop.Run(6f);
            Assert.True(followsALivingBot());

            // The next one starts with the player back in the battle.
            missions.TriggerLiveMission(LiveMissionType.LastManStanding);
            // The new mission puts the camera back on the player's swarm. His army falling to no
            // one must move it straight to a living bot.
            Assert.Equal(BattlePrefabs.Me, CameraController.Instance.FollowSwarmTarget);
            fall();
            Assert.True(followsALivingBot());
            AssertNoErrors();
        }

        // A training match against bots with the live scoreboard on screen.
        static LeaderboardUI StartMatchWithScoreboard()
        {
            // The scoreboard's row template gets a CanvasGroup and a LeaderboardItemData, and its
            // signText is moved under a new signToggle object on the board.
            StartMatch();
            return Screen<LeaderboardUI>(board =>
            {
                GameObject row = Part(board, "leaderboardItemData");
                row.AddComponent<CanvasGroup>();
                SceneWiring.Fill(row.AddComponent<LeaderboardItemData>());
                var toggle = new GameObject("signToggle");
                toggle.transform.SetParent(board.transform);
                Part(board, "signText").transform.SetParent(toggle.transform);
            });
        }

        static string[] Rows(LeaderboardUI board)
        {
            // Rows in on-screen order by sibling index, each written as name and score.
            return Part(board, "content").GetComponentsInChildren<LeaderboardItemData>()
                .OrderBy(row => row.transform.GetSiblingIndex()).Select(row => row.Name + " " + row.Score).ToArray();
        }

        [Fact]
        public void ScoreboardListsTheScoresBestFirst()
        {
            BootReturningPlayer(null);
            LeaderboardUI board = StartMatchWithScoreboard();
            LeaderboardController scores = LeaderboardController.Instance;

            // Rookie's two scores add up to 70, above Recruit's 50 and Squire's 10. The board
            // therefore lists Rookie, Recruit, Squire, and Recruit ranks 2nd.
            scores.AddScoreToBot(11, "Rookie", 30);
            scores.AddScoreToBot(12, "Recruit", 50);
            scores.AddScoreToBot(13, "Squire", 10);
            scores.AddScoreToBot(11, "Rookie", 40);

            Assert.Equal(new[] { "Rookie 70", "Recruit 50", "Squire 10" }, Rows(board));
            Assert.Equal(2, scores.CalcCurrentPlayerRank("Recruit", true));
            Assert.Equal("Recruit", scores.GetPlayerName(12));
            AssertNoErrors();
        }

        [Fact]
        public void FirstToThePointsNeededWinsTheRoundAndLaterPointsDoNotCount()
        {
            BootReturningPlayer(null);
            StartMatchWithScoreboard();
            LeaderboardController scores = LeaderboardController.Instance;

            scores.AddScoreToBot(11, "Rookie", 60);
            // Recruit reaches the points needed first and becomes player of the match. Rookie's
            // later 90 is not counted, leaving him at 60, and the player has not won the round.
            scores.AddScoreToBot(12, "Recruit", Balancing.Instance.PointsNeededToWinRound);
            scores.AddScoreToBot(11, "Rookie", 90);

            Assert.Equal("Recruit", GameController.Instance.PlayerOfTheMatch.name);
            Assert.False(scores.HasPlayerWonRound);
            Assert.Equal(60, scores.GetCurrentLeaderboard().Single(entry => entry.Key.name == "Rookie").Value.Score);
            AssertNoErrors();
        }
    }
}
