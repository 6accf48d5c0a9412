/*
 * Connects the game to the OneSignal push service: Start initializes the SDK, and the event
 * handlers subscribed in OnEnable keep player tags up to date. Those tags cover currency bands,
 * calorie and distance milestones and tutorial completion. When a notification is opened, its
 * result is stored and handled only after the save game has loaded. Handling is scheduled two
 * seconds later through Unity's Invoke, and reads the payload's additionalData to grant gifts and
 * open a game screen. Tag handlers do nothing until StartInit has set IsOneSignalInit, and an
 * opened notification waits for isAppStartFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using JalraRia.UI;
using UnityEngine;

namespace JalraRia
{
    /// <summary>
    /// Handles OneSignal push notifications and player tags
    /// </summary>

    public class OneSignalController : MonoBehaviour

    {
        #region Field Region

        /// <summary>
        /// Assigned in Awake; each Awake overwrites it with the newest component.
        /// </summary>
        public static OneSignalController Instance;

        #endregion Field Region

        #region Fields

        /// <summary>
        /// Set only after EndInit in StartInit; every tag-sending handler returns early while it is
        /// false.
        /// </summary>
        public bool IsOneSignalInit;
        /// <summary>
        /// Becomes true once the save game has loaded; before that, opened notifications are only
        /// stored and not handled.
        /// </summary>
        private bool isAppStartFinished;

        /// <summary>
        /// Screen name read from the current notification's "OpenGameScreen" entry; the gift
        /// methods check it to decide their last argument.
        /// </summary>
        private string doOpen;

        private string openedRewardedPushId;
        private bool isRewardedPushOpenedSendingToServer;

        /// <summary>
        /// Holds the most recent opened notification until OpenScreenOrGiveAGift consumes it; a
        /// newer opening replaces an unhandled one.
        /// </summary>
        private OSNotificationOpenedResult notificationOpenedResult;

        #endregion Fields

        #region Methods

        /// <summary>
        /// App android onesignal api ile bildirim icin kayıtlanır. (OnSaveGameLoaded)
        /// </summary>
        public void RegisterForPushNotifications()
        {
            // Called from HandleOnSaveGameLoaded, because StartInit turns off the SDK's automatic
            // prompt.
            OneSignal.RegisterForPushNotifications();
        }

        #endregion Methods

        #region Unity Lifecycle

        private void OnEnable()
        {
            // These subscriptions are mirrored in OnDisable, so a disabled component receives no
            // game events.
            SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;

            CurrencyGold.OnPlayerGoldChanged += HandleOnPlayerGoldChanged;
            CurrencyGlobe.OnPlayerGlobesChanged += HandleOnPlayerGlobesChanged;
            CurrencyRuby.OnPlayerRubiesChanged += HandleOnPlayerRubiesChanged;

            GameController.OnCancelGame += HandleOnCancelGame;
        }

        private void OnDisable()
        {
            SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;

            CurrencyGold.OnPlayerGoldChanged -= HandleOnPlayerGoldChanged;
            CurrencyGlobe.OnPlayerGlobesChanged -= HandleOnPlayerGlobesChanged;
            CurrencyRuby.OnPlayerRubiesChanged -= HandleOnPlayerRubiesChanged;

            GameController.OnCancelGame -= HandleOnCancelGame;
        }

        private void Awake()
        {
            OneSignalController.Instance = this;
        }

        // Use this for initialization
        private void Start()
        {
            StartInit();
        }

        private void HandleOnCancelGame(bool forceCancel)
        {
            if (!IsOneSignalInit)
                return;

            // Keeps the last threshold in list order that the player has reached; with thresholds
            // 100, 500, 1000 and 700 burned, the value ends at 500 and that is the tag sent.
            int newTagKCalValue = 0;
            foreach (var kCalAchievement in Balancing.Instance.BurnedCaloriesCountsForAchievement)
            {
                if (PlayerStats.Instance.BurnedCalories >= kCalAchievement)
                    newTagKCalValue = kCalAchievement;
            }

            // No tag is sent when no threshold has been reached yet.
            if (newTagKCalValue > 0)
            {
                OneSignal.SendTag("BurnedCalories", newTagKCalValue.ToString());
            }

            // Below 1000 the distance tag is skipped, but the calorie tag above has already been
            // sent.
            if (PlayerStats.Instance.TotalDistanceWalked < 1000u)
                return;

            int newTagDistValue = 0;
            // Divided by 1000 so it can be compared with the km thresholds; 2500 gives 2.5, so
            // thresholds 1, 2, 5 yield the tag value 2.
            var totalDistanceKm = PlayerStats.Instance.TotalDistanceWalked / 1000f;
            foreach (var totalDistanceAchievement in Balancing.Instance.TotalDistanceWalkedKmForAchievement)
            {
                if (totalDistanceKm >= totalDistanceAchievement)
                    newTagDistValue = totalDistanceAchievement;
            }

            if (newTagDistValue > 0)
            {
                OneSignal.SendTag("TotalDistanceWalked", newTagDistValue.ToString());
            }
        }

        private void StartInit()
        {
            OneSignal.UnityBuilder builder = OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", null);

            // With auto prompt off, push registration happens only through
            // RegisterForPushNotifications.
            builder.Settings(new Dictionary<string, bool> { { "kOSSettingsAutoPrompt", false } });

            builder.HandleNotificationOpened(HandleNotificationOpened);
            // Notifications that arrive while the app is in focus are not displayed by the SDK.
            builder.InFocusDisplaying(OneSignal.OSInFocusDisplayOption.None);

            builder.EndInit();

            CheckOnSignalIds();

            // Set after EndInit so the currency and cancel-game handlers begin sending tags only
            // from here.
            IsOneSignalInit = true;

            // A player outside the tutorial at start gets the "Finished" tag; one still in it gets
            // no tag here.
            if (!TutorialController.Instance.IsInTutorial)
            {
                OneSignal.SendTag("Tutorial", "Finished");
            }
        }

        private void CheckOnSignalIds()
        {
            OneSignal.IdsAvailable(IdsAvailable);
        }

        /// <summary>
        /// Diagnostic only: logs the OneSignal user id and push token once the SDK reports them.
        /// </summary>
        private void IdsAvailable(string userID, string pushToken)
        {
            DebugController.Log("#OneSignal UserID:" + userID);
            DebugController.Log("#OneSignal PushToken:" + pushToken);
        }

        /// <summary>
        /// Callback to implement in Unity when a push notification is opened
        /// This will now be called when either a notification is opened or an
        /// action was taken on a notification
        /// </summary>
        /// <param name="result"> OSNotificationOpenedResult</param>
        private void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            notificationOpenedResult = result;

            // When start-up is still running, HandleOnSaveGameLoaded schedules the handling.
            // CancelInvoke keeps at most one pending call, so quick repeated openings lead to one
            // handling of the latest result.
            if (isAppStartFinished)
            {
                CancelInvoke("OpenScreenOrGiveAGift");
                Invoke("OpenScreenOrGiveAGift", 2f);
            }
        }

        #endregion Unity Lifecycle

        #region Event Handling

        private void HandleOnSaveGameLoaded()
        {
            // Registers only when a push token already exists and the player has notifications
            // enabled; either way the outcome is recorded as an analytics user property.
            if (RemoteNotificationController.Instance != null && !string.IsNullOrEmpty(RemoteNotificationController.Instance.PushToken) && OptionController.Instance.IsNotificationActivate)
            {
                RegisterForPushNotifications();
                AnalyticsController.Instance.SetUserProperty("NotificationRegistered", "Yes");
            }
            else
            {
                AnalyticsController.Instance.SetUserProperty("NotificationRegistered", "No");
            }

            isAppStartFinished = true;

            // Picks up a notification opened before the save finished loading.
            if (notificationOpenedResult != null)
            {
                CancelInvoke("OpenScreenOrGiveAGift");
                Invoke("OpenScreenOrGiveAGift", 2f);
            }
        }

        private void OpenScreenOrGiveAGift()
        {
            // In the tutorial the result stays stored, and it is handled only when a later opening
            // or save load schedules this method again.
            if (TutorialController.Instance.IsInTutorial)
                return;

            if (notificationOpenedResult == null || notificationOpenedResult.notification == null ||
                notificationOpenedResult.notification.payload == null ||
                notificationOpenedResult.notification.payload.additionalData == null)
                return;

            // Must be set before the gift calls, because each Give method passes whether doOpen is
            // empty to GiveUserReward.
            doOpen = null;
            if (notificationOpenedResult.notification.payload.additionalData.ContainsKey("OpenGameScreen"))
            {
                doOpen = (string)notificationOpenedResult.notification.payload.additionalData["OpenGameScreen"];
            }

            // Reused for every gift key; a key whose value does not parse as an int grants nothing
            // and the other keys still run.
            int giveAmount = 0;
            if (notificationOpenedResult.notification.payload.additionalData.ContainsKey("GiftSkill") &&
                int.TryParse(notificationOpenedResult.notification.payload.additionalData["GiftSkill"].ToString(),
                    out giveAmount))
            {
                GiveSkillCard(giveAmount);
            }

            if (notificationOpenedResult.notification.payload.additionalData.ContainsKey("GiftGlobes") &&
                int.TryParse(notificationOpenedResult.notification.payload.additionalData["GiftGlobes"].ToString(),
                    out giveAmount))
            {
                GiveGlobes(giveAmount);
            }

            if (notificationOpenedResult.notification.payload.additionalData.ContainsKey("GiftGold") &&
                int.TryParse(notificationOpenedResult.notification.payload.additionalData["GiftGold"].ToString(),
                    out giveAmount))
            {
                GiveGold(giveAmount);
            }

            if (notificationOpenedResult.notification.payload.additionalData.ContainsKey("GiftRubies") &&
                int.TryParse(notificationOpenedResult.notification.payload.additionalData["GiftRubies"].ToString(),
                    out giveAmount))
            {
                GiveRubies(giveAmount);
            }

            // The screen is opened after all gifts have been granted.
            if (!string.IsNullOrEmpty(doOpen))
            {
                OpenScreen(doOpen);
            }

            // Cleared so a later scheduled call cannot grant the same gifts twice.
            notificationOpenedResult = null;
        }

        IEnumerator RewardedPushOpenedServerCallback(string pushId)
        {
            isRewardedPushOpenedSendingToServer = true;

            var wait = new WaitForSeconds(1f);

            while (!isAppStartFinished)
                yield return wait;
        }

        /// <summary>
        /// Matches the payload text against each GameScreen name by exact, case-sensitive string
        /// comparison. A name that matches no enum value opens nothing.
        /// </summary>
        private void OpenScreen(string doOpenScreen)
        {
            foreach (GameScreen screen in Enum.GetValues(typeof(GameScreen)))
            {
                if (screen.ToString() == doOpenScreen)
                {
                    switch (screen)
                    {
                        case GameScreen.Shop:
                            // The shop is opened with the currency shop type.
                            MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Currency);
                            break;

                        case GameScreen.Stats:
                            MainUIController.Instance.OpenScreen(GameScreen.Stats);
                            break;

                        case GameScreen.Potions:
                            // Potions, Hero, SkillCardMenu and TreasureChamber are opened as
                            // sections inside the Upgrades screen.
                            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.Potions);
                            break;

                        case GameScreen.Hero:
                            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.Hero);
                            break;

                        case GameScreen.SkillCardMenu:
                            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.SkillCardMenu);
                            break;

                        case GameScreen.TreasureChamber:
                            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.TreasureChamber);
                            break;

                        case GameScreen.Battle:
                            MainUIController.Instance.CheckAndStartBattle();
                            break;

                        case GameScreen.LeagueJoin:
                            MainUIController.Instance.OpenLeague();
                            break;

                        default:
                            MainUIController.Instance.OpenScreen(screen);
                            break;
                    }

                    // Stops at the first matching enum value.
                    break;
                }
            }
        }

        private void GiveSkillCard(int rewardValue)
        {
            // The last argument is true only when the notification names no screen to open.
            DailyRewardController.GiveUserReward(RewardType.Skill, rewardValue, string.IsNullOrEmpty(doOpen));
        }

        private void GiveGlobes(int rewardValue)
        {
            DailyRewardController.GiveUserReward(RewardType.Globes, rewardValue, string.IsNullOrEmpty(doOpen));
        }

        private void GiveGold(int rewardValue)
        {
            DailyRewardController.GiveUserReward(RewardType.Gold, rewardValue, string.IsNullOrEmpty(doOpen));
        }

        private void GiveRubies(int rewardValue)
        {
            DailyRewardController.GiveUserReward(RewardType.Rubies, rewardValue, string.IsNullOrEmpty(doOpen));
        }

        #region OnPlayerCurrency

        private void HandleOnPlayerGoldChanged(int amount, bool increase)
        {
            if (!IsOneSignalInit)
                return;

            // Only increases are tagged, so spending never moves a player back to a lower band.
            if (!increase || amount <= 0)
                return;

            // With amount above zero, the final else covers 2000 and up; for example, 1500 falls
            // into "1000-1999".
            if (amount >= 1 && amount < 1000)
                OneSignal.SendTag("GoldReached", "1-999");
            else if (amount >= 1000 && amount < 2000)
                OneSignal.SendTag("GoldReached", "1000-1999");
            else
                OneSignal.SendTag("GoldReached", "2000+");
        }

        private void HandleOnPlayerGlobesChanged(int amount, bool increase)
        {
            if (!IsOneSignalInit)
                return;

            if (!increase || amount <= 0)
                return;

            // Same banding as gold with smaller limits: 7 gives "5-9" and anything from 10 gives
            // "10+".
            if (amount >= 1 && amount < 5)
                OneSignal.SendTag("GlobesReached", "1-4");
            else if (amount >= 5 && amount < 10)
                OneSignal.SendTag("GlobesReached", "5-9");
            else
                OneSignal.SendTag("GlobesReached", "10+");
        }

        private void HandleOnPlayerRubiesChanged(int amount, bool increase)
        {
            if (!IsOneSignalInit)
                return;

            if (!increase || amount <= 0)
                return;

            // Bands for rubies: 1-9, 10-49, then 50 and above; for example, 30 gives "10-49".
            if (amount >= 1 && amount < 10)
                OneSignal.SendTag("RubiesReached", "1-9");
            else if (amount >= 10 && amount < 50)
                OneSignal.SendTag("RubiesReached", "10-49");
            else
                OneSignal.SendTag("RubiesReached", "50+");
        }

        #endregion OnPlayerCurrency

        #endregion Event Handling
    }
}
