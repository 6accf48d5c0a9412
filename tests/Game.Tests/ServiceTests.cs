/*
 * Tests the game's outside services: local reminders scheduled on pause, analytics sent on quit,
 * opened pushes, attribution events and networks, share invites, influencer friends and Facebook
 * login. The constructor gives every test a fresh backend and empty static lists of tracked events
 * and opened URLs. Each test boots a returning player, drives the engine loop or broadcasts pause
 * events, and usually ends with AssertNoErrors. Tests that switch to a release build through an
 * environment variable unset it again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.adjust.sdk;
using GameServer;
using JalraRia;
using JalraRia.Inapp_Billing;
using SA.Pattern;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ServiceTests : SocialTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this clears the static lists that earlier
        /// tests filled. Without it, assertions such as the exact Adjust token sequence would also
        /// see other tests' entries.
        /// </summary>
        public ServiceTests()
        {
            BackendServer.Instance = new BackendServer();
            Adjust.trackedEvents.Clear();
            Application.openedUrls.Clear();
        }

        static List<LocalNotificationTemplate> Reminders()
        {
            return Singleton<AndroidNotificationManager>.Instance.LoadPendingNotifications(true);
        }

        [Fact]
        public void LeavingTheAppSchedulesADailyReminderEveryOtherDayAndComingBackClearsThem()
        {
            BootReturningPlayer(null);

            EngineLoop.Broadcast("OnApplicationPause", true);
            // Exactly 25 reminders are expected, each on its own date.
            List<LocalNotificationTemplate> reminders = Reminders();
            Assert.Equal(25, reminders.Count);
            Assert.Equal(25, reminders.Select(r => r.fireDate.Date).Distinct().Count());
            Assert.All(reminders, r =>
            {
                bool weekend = r.fireDate.DayOfWeek == DayOfWeek.Saturday || r.fireDate.DayOfWeek == DayOfWeek.Sunday;
                Assert.Equal(weekend ? "Weekend battle" : "Ready for battle?", r.title);
                // Adding one minute tolerates a fire time just before the hour, so 17:59:30
                // becomes 18:00:30 and counts as hour 18. Weekend reminders must land on 11 and
                // weekday ones on 18.
                Assert.Equal(weekend ? 11 : 18, r.fireDate.AddMinutes(1).Hour);
            });
            // Resuming the app must cancel every pending reminder.
            EngineLoop.Broadcast("OnApplicationPause", false);

            Assert.Empty(Reminders());
            AssertNoErrors();
        }

        [Fact]
        public void NoRemindersWhenThePlayerTurnedNotificationsOff()
        {
            BootReturningPlayer(null);
            // Notifications are switched off before the pause, so the pause must schedule nothing.
            RemoteNotificationController.Instance.ChangedNotificationSettings(false);

            EngineLoop.Broadcast("OnApplicationPause", true);

            Assert.Empty(Reminders());
            AssertNoErrors();
        }

        [Fact]
        public void InAReleaseBuildQuittingTheAppSendsTheSessionsRubiesAndGold()
        {
            // The variable makes the boot run as a release build. It is set to null in the finally
            // block so later tests are not affected.
            Environment.SetEnvironmentVariable("GAME_DEVELOPMENT_BUILD", "false");
            try
            {
                BootReturningPlayer(null);
                // Each pass of the loop below adds exactly the XP still missing for the next
                // level, so the nation climbs one level at a time until it reaches 5.
                Nation nation = Player.Instance.CurrentNation;
                while (nation.Level < 5) nation.AddNationXp(nation.GetRequiredXp() - nation.GetCurrentXp());

                // Quitting must have logged both session totals as Flurry events.
                Application.Quit();

                var logged = Analytics.MonoSingleton<Analytics.Flurry>.Instance.loggedEvents;
                Assert.Contains(logged, e => e.Key == "RubiesAfterSession");
                Assert.Contains(logged, e => e.Key == "GoldAfterSession");
                AssertNoErrors();
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_DEVELOPMENT_BUILD", null);
            }
        }

        [Fact]
        public void OpenedPushGivesItsGiftAndOpensItsScreen()
        {
            BootReturningPlayer(null);
            int gold = Player.Instance.CurrentNation.Gold;

            // Push payload values arrive as strings: a gift of "100" gold and the name of the
            // screen to open.
            OneSignal.TestOpenNotification(new Dictionary<string, object> { { "GiftGold", "100" }, { "OpenGameScreen", "Shop" } });
            // The assertions run only after 2.5 of loop time, which gives the game's handling of
            // the opened push time to finish.
            EngineLoop.Run(2.5f);

            Assert.Equal(gold + 100, (int)Player.Instance.CurrentNation.Gold);
            Assert.Equal(GameScreen.Shop, MainUIController.Instance.CurrentGameScreen);
            AssertNoErrors();
        }

        [Fact]
        public void NationLevelUpsReachTheAttributionService()
        {
            BootReturningPlayer(null);
            Nation nation = Player.Instance.CurrentNation;

            while (nation.Level < 3) nation.AddNationXp(nation.GetRequiredXp() - nation.GetCurrentXp());

            // Levelling up to 3 must produce exactly these two events in this order: one with an
            // empty token, then the level 3 token.
            Assert.Equal(new[] { "", "ADJUST_EVENT_TOKEN_LEVEL_3" }, Adjust.trackedEvents.Select(e => e.eventToken));
            AssertNoErrors();
        }

        [Fact]
        public void InstallThroughAFriendsShareLinkRewardsTheFriendAndKeepsTheFirstNetwork()
        {
            string friend = OtherPlayer("Toad");
            BootReturningPlayer(null);

            // The first attribution carries a share network and the friend's ID as the click
            // label, and the second reports organic. The friend must end up with a single pending
            // "invite" offer. The current network and tracker must stay those of the first
            // attribution.
            Adjust.startedConfig.attributionChangedDelegate(new AdjustAttribution { network = "Share WhatsApp", clickLabel = friend, trackerToken = "t1" });
            EngineLoop.Run(0.2f);
            Adjust.startedConfig.attributionChangedDelegate(new AdjustAttribution { network = "Organic", trackerToken = "t2" });
            EngineLoop.Run(0.2f);

            FinishedOffer reward = BackendServer.Instance.FindUser(friend).PendingOffers.Single();
            Assert.Equal("invite", reward.Type);
            Assert.Equal("Share WhatsApp", AdjustIoController.Instance.CurrentNetwork);
            Assert.Equal("t1", AdjustIoController.Instance.CurrentTracker);
            AssertNoErrors();
        }

        [Fact]
        public void APlayerFromAnInfluencersTrackerGetsTheInfluencersFriendsListedOffline()
        {
            BootReturningPlayer(null);
            // The attribution's tracker is t1, so only the t1 entry in the balancing below
            // applies.
            Adjust.startedConfig.attributionChangedDelegate(new AdjustAttribution { network = "Influencer", creative = "astrid", trackerToken = "t1" });
            EngineLoop.Run(0.2f);

            // The server's balancing names the friends of each influencer's tracker.
            Balancing.Instance.LoadValues(new JSONObject("{\"TrackerFriends\": [{\"InfluencerTracker\": \"t2\", \"Friends\": [{\"PlayerID\": \"41\", \"PlayerName\": \"Sven\"}]},"
                + " {\"InfluencerTracker\": \"t1\", \"Friends\": [{\"PlayerID\": \"42\", \"PlayerName\": \"Astrid\"}, {\"PlayerID\": \"43\", \"PlayerName\": \"Bjorn\"}]}]}"));

            // Only t1's friends are listed, in the balancing's order, and t2's friend Sven is left
            // out.
            Assert.Equal(new[] { "Astrid", "Bjorn" }, NetworkController.Instance.GetOfflineFriends().ConvertAll(friend => friend.PlayerName));
            AssertNoErrors();
        }

        [Fact]
        public void ARegisteredPlayersNextStartStartsTheAttributionServiceAgain()
        {
            BootReturningPlayer(null);
            EngineLoop.Broadcast("OnApplicationPause", true);
            Restart();

            // The callback is raised on the config that the second boot started, so the tracker
            // update shows the service was started again after the restart.
            Adjust.startedConfig.attributionChangedDelegate(new AdjustAttribution { network = "Organic", trackerToken = "t1" });
            EngineLoop.Run(0.2f);

            Assert.Equal("t1", AdjustIoController.Instance.CurrentTracker);
            AssertNoErrors();
        }

        [Fact]
        public void ShareMakesAnInvitePendingAndTheFriendsInstallRewardsItAtTheNextStart()
        {
            BootReturningPlayer(null);
            string me = GameState.Instance.UserIdFromServer;
            var topBar = Screen<GuiTopBar>();
            int gold = Player.Instance.CurrentNation.Gold;

            // Sharing opens a mailto URL and marks a reward as pending. The friend accepts the
            // invite on the backend while the app is paused. After the restart that single invite
            // counts once, clears the pending flag and adds the first league invite reward's gold.
            topBar.ActionShare();
            Assert.True(ShareController.Instance.IsShareRewardPending);
            Assert.StartsWith("mailto:", Application.openedUrls.Single());
            EngineLoop.Broadcast("OnApplicationPause", true);
            BackendServer.Instance.AcceptShareInvite(OtherPlayer("Toad"), me, "Share Native");
            Restart();

            Assert.Equal(1, ShareController.Instance.RewardCount);
            Assert.False(ShareController.Instance.IsShareRewardPending);
            Assert.Equal(1, LeagueController.GetRewardedLeagueInvites());
            Assert.Equal(gold + Balancing.Instance.LeagueInviteRewards[0].GetRewardValue(), (int)Player.Instance.CurrentNation.Gold);
            AssertNoErrors();
        }

        [Fact]
        public void FacebookLoginAnswersCancelledAndGivesNoRewardThatThePanelOffers()
        {
            BootReturningPlayer(null);
            // The not-connected panel offers the scene's reward for connecting.
            var notConnected = Screen<JalraRia.UI.Feedback.UINotConnectedToFacebook>();
            EngineLoop.Frame();
            // After one frame the not-connected panel shows the connect reward as "+50".
            Assert.Equal("+50", Part(notConnected, "rewardValueText").GetComponent<UnityEngine.UI.Text>().text);
            GameObject panel = Part(MainUIController.Instance, "PanelOptionScreen");
            // The panel's existing option menu is reused if it has one; otherwise one is added.
            // Either way it is wired from the scene before the options screen opens.
            var menu = panel.GetComponent<GuiOptionMenu>() ?? panel.AddComponent<GuiOptionMenu>();
            SceneWiring.Fill(menu);
            MainUIController.Instance.OpenScreen(GameScreen.Options);
            int gold = Player.Instance.CurrentNation.Gold;

            // The login answers cancelled, so the player must not be logged in or still
            // connecting. No login or pre-offerwall reward may be given, and gold must stay
            // unchanged.
            menu.ActionFacebookConnect();

            Assert.False(FacebookController.Instance.IsLoggedInFacebook());
            Assert.False(FacebookController.Instance.IsTryingToConnectToFacebook());
            Assert.False(FacebookController.Instance.HasReceiveLoginReward());
            Assert.False(PreOfferwallController.Instance.IsRewarded(PreOfferwallType.FacebookConnect));
            Assert.Equal(gold, (int)Player.Instance.CurrentNation.Gold);
            AssertNoErrors();
        }
    }
}
