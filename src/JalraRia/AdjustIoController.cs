/*
 * Starts the Adjust SDK once per component after the player is registered on the server, then
 * turns the attribution it reports into a network group and a tracker token. Both are saved in
 * ObscuredPrefs and kept only the first time. The attribution callback only stores the value and
 * sets a flag, and the next Update does the processing. The stored tracker selects influencer
 * friends from balancing data. A player flagged through the attribution network gets one tracked
 * event once their level reaches a balancing target.
 */
using UnityEngine;
using com.adjust.sdk;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia.SwarmLogic;

using JalraRia.Tutorial;

namespace JalraRia
{
    public class AdjustIoController : MonoBehaviour
    {
        private const string AdjustIoAppToken = "ADJUST_APP_TOKEN";
        private const string AdjustEventTutorialStarted = "ADJUST_EVENT_TUTORIAL_STARTED";
        private const string adjustIoEventLovooUserSession = "ADJUST_EVENT_LOVOO_USER_SESSION";

        /// <summary>
        /// Set in Awake with no check, so the last component to wake is the one other code reaches.
        /// </summary>
        public static AdjustIoController Instance;

        public string CurrentNetwork = string.Empty;
        public string CurrentTracker = string.Empty;
        public bool IsPlayerLovooUser;
        public bool IsLovooUserRewarded;

        public delegate void OnAdjustIoStartedHandler();
        public static event OnAdjustIoStartedHandler OnAdjustIoStarted;

        /// <summary>
        /// Guards StartAdjustIo, because three different event handlers can each try to start the
        /// SDK.
        /// </summary>
        private bool adjustIoStarted;

        /// <summary>
        /// Hand-off between the callback and Update; if two attributions arrive before one Update,
        /// only the later one is processed.
        /// </summary>
        private bool isAttributionChanged;
        private AdjustAttribution currentAttribution;

        public void AttributionChangedDelegate(AdjustAttribution attribution) {
            currentAttribution = attribution;
            isAttributionChanged = true;
        }

        /// <summary>
        /// The first stored token wins: once the key exists, later tokens change neither the prefs
        /// nor CurrentTracker.
        /// </summary>
        private void SetAttributionTracker(string trackerToken) {
            if (ObscuredPrefs.HasKey("AdjustTracker")) {
                return;
            }

            CurrentTracker = trackerToken;
            ObscuredPrefs.SetString("AdjustTracker", CurrentTracker);
        }

        /// <summary>
        /// Restores saved values; with no saved group, CurrentNetwork stays empty rather than
        /// taking the "unknown" default.
        /// </summary>
        void Awake() {
            Instance = this;

            if (ObscuredPrefs.HasKey("CurrentNetworkGroup")) {
                CurrentNetwork = ObscuredPrefs.GetString("CurrentNetworkGroup", "unknown");
            }

            if (ObscuredPrefs.HasKey("AdjustTracker")) {
                CurrentTracker = ObscuredPrefs.GetString("AdjustTracker", string.Empty);
            }

            IsPlayerLovooUser = ObscuredPrefs.GetInt("IsPlayerLovooUser", 0) == 1;
            IsLovooUserRewarded = ObscuredPrefs.GetInt("IsLovooUserRewarded", 0) == 1;
        }

        void Update() {
            if (isAttributionChanged) {
                isAttributionChanged = false;
                StartAttribution(currentAttribution);
            }
        }

        /// <summary>
        /// Calls the balancing handler at once so data loaded before enabling is still applied;
        /// this needs Balancing.Instance to already exist.
        /// </summary>
        void OnEnable() {
            ServerCommunicationController.OnPlayerRegistered += HandleOnPlayerRegistered;
            GameState.OnDeviceIdFetched += HandleOnDeviceIdFetched;
            GameState.OnSavedDeviceIdLoaded += HandleOnSavedDeviceIdLoaded;
            Level.OnLevelUp += HandleOnNationLevelUp;
            Balancing.OnBalancingUpdated += HandleOnBalancingUpdated;
            HandleOnBalancingUpdated();
        }

        void OnDisable() {
            ServerCommunicationController.OnPlayerRegistered -= HandleOnPlayerRegistered;
            GameState.OnDeviceIdFetched -= HandleOnDeviceIdFetched;
            GameState.OnSavedDeviceIdLoaded -= HandleOnSavedDeviceIdLoaded;
            Level.OnLevelUp -= HandleOnNationLevelUp;
            Balancing.OnBalancingUpdated -= HandleOnBalancingUpdated;
        }

        /// <summary>
        /// Branch order matters and Contains is case-sensitive. A network holding both "Lovoo" and
        /// "Install" takes the first branch. "Install Twitter" matches no inner case, so nothing is
        /// stored and no user property is set. "organic" in lower case misses "Organic" and is
        /// stored as it stands.
        /// </summary>
        void StartAttribution(AdjustAttribution attribution) {

            if (attribution != null && !string.IsNullOrEmpty(attribution.trackerToken)) {
                SetAttributionTracker(attribution.trackerToken);
            }

            if (attribution != null && !string.IsNullOrEmpty(attribution.network)) {
                if (attribution.network.Contains("Lovoo")) {

                    // The NonIncentive variant sets the group only; it is not marked for the level
                    // reward.
                    if (attribution.network.Contains("NonIncentive")) {
                        SetCurrentCurrentNetworkAndSetUser("lovoo_nonIncentive");
                    } else {
                        SetCurrentCurrentNetworkAndSetUser("lovoo");
                        SetPlayerAsLovooUser();
                    }

                } else if (attribution.network.Contains("Install")) {

                    if (attribution.network.Contains("Facebook")) {
                        SetCurrentCurrentNetworkAndSetUser("install_facebook");
                    } else if (attribution.network.Contains("Instagram")) {
                        SetCurrentCurrentNetworkAndSetUser("install_instagram");
                    }

                } else if (attribution.network.Contains("Share")) {

                    // The raw share network name becomes the group.
                    SetCurrentCurrentNetworkAndSetUser(attribution.network);

                    // accept share invite with referrer code which is located in clicklabel
                    if (!string.IsNullOrEmpty(attribution.clickLabel) && !attribution.clickLabel.Equals("unknown")) {
                        ServerCommunicationController.Instance.AcceptShareInvite(attribution.clickLabel,CurrentNetwork);
                        if (OneSignalController.Instance != null && OneSignalController.Instance.IsOneSignalInit) {
                            OneSignal.SendTag("InstallFrom", attribution.network);
                        }
                    }
                } else if (attribution.network.Contains("Organic")) {
                    SetCurrentCurrentNetworkAndSetUser("organic");
                } else if (attribution.network.Contains("Google")) {
                    SetCurrentCurrentNetworkAndSetUser("adwords");
                }
                else if (attribution.network.Contains("Influencer") && !string.IsNullOrEmpty(attribution.creative))
                {
                    SetCurrentCurrentNetworkAndSetUser(attribution.creative);
                }
                else {
                    SetCurrentCurrentNetworkAndSetUser(attribution.network);
                }
            } else {
                // A null attribution or an empty network is stored as "unknown".
                SetCurrentCurrentNetworkAndSetUser("unknown");
            }
        }

        /// <summary>
        /// For each influencer entry whose tracker equals CurrentTracker, adds all its friends and
        /// then searches. Nothing happens until a tracker is known, so a tracker set later by
        /// attribution only takes effect on the next balancing update.
        /// </summary>
        void HandleOnBalancingUpdated() {

            List<InfluencerFriend> influencerAsFriendList = Balancing.Instance.TrackerFriends;

            if (influencerAsFriendList == null || string.IsNullOrEmpty(CurrentTracker)) {
                return;
            }

            if (FriendsController.Instance == null) {
                return;
            }

            foreach (InfluencerFriend influencerFriend in influencerAsFriendList) {
                if (influencerFriend.InfluencerTracker != CurrentTracker) {
                    continue;
                }

                foreach (PlayerData influencerFriendPlayerData in influencerFriend.Friends) {
                    FriendsController.Instance.AddFriend(influencerFriendPlayerData);
                }

                FriendsController.Instance.SearchFriends(true);
            }

        }

        /// <summary>
        /// If the device is not yet registered, HandleOnPlayerRegistered starts the SDK later
        /// instead.
        /// </summary>
        void HandleOnDeviceIdFetched(string deviceId) {
            if (ServerCommunicationController.Instance.IsRegisteredOnServer) {
                StartAdjustIo();
            }
        }

        void HandleOnSavedDeviceIdLoaded(string deviceId) {
            if (ServerCommunicationController.Instance.IsRegisteredOnServer) {
                StartAdjustIo();
            }
        }

        void HandleOnPlayerRegistered(string playerId) {
            StartAdjustIo();
        }

        /// <summary>
        /// Fires the reward at most once: the player must be flagged, not yet rewarded, and at or
        /// above the balancing target, for example level 10 against a target of 10.
        /// </summary>
        void HandleOnNationLevelUp(int level) {
            if (!IsPlayerLovooUser) {
                return;
            }

            if (IsLovooUserRewarded) {
                return;
            }

            if (level >= Balancing.Instance.TargetNationLevelForLovooUser) {
                SendLovooRewardRequest();
            }
        }

        void StartAdjustIo() {
            if (adjustIoStarted) {
                return;
            }

            // Production is the default. Debug builds and device ids in the test list replace it
            // with Sandbox.
            AdjustConfig adjustConfig = new AdjustConfig(AdjustIoAppToken, AdjustEnvironment.Production);
            adjustConfig.setLogLevel(AdjustLogLevel.Info);

            if (Debug.isDebugBuild || AnalyticsController.Instance.TestDeviceIds.Contains(GameState.Instance.DeviceId)) {
                adjustConfig = new AdjustConfig(AdjustIoAppToken, AdjustEnvironment.Sandbox);
                adjustConfig.setLogLevel(AdjustLogLevel.Info);
            }

            // The delegate is registered before start so the first attribution reaches this
            // component.
            adjustConfig.setAttributionChangedDelegate(AttributionChangedDelegate, "AnalyticsController");
            Adjust.start(adjustConfig);

            adjustIoStarted = true;

            // Raised only on the first successful start, because later calls return early.
            if (OnAdjustIoStarted != null) {
                OnAdjustIoStarted();
            }


            // Sent only when the tutorial sits at step 0 and no key exists yet. The key is saved
            // before tracking, so the event goes out at most once per install.
            if (TutorialController.Instance.IsInTutorial && TutorialController.Instance.CurrentTutorialStep == 0 &&
                !ObscuredPrefs.HasKey("TutorialStarted")) {
                ObscuredPrefs.SetInt("TutorialStarted", 1);
                ObscuredPrefs.Save();
                AdjustEvent tutorialStarted = new AdjustEvent(AdjustEventTutorialStarted);
                Adjust.trackEvent(tutorialStarted);
            }
        }

        /// <summary>
        /// Only the first group is persisted, but the user property is sent with this call's
        /// argument, which can differ from CurrentNetwork.
        /// </summary>
        void SetCurrentCurrentNetworkAndSetUser(string currentNetwork) {
            if (!ObscuredPrefs.HasKey("CurrentNetworkGroup")) {
                DebugController.Log("AdjustIoController - SetCurrentCurrentNetworkAndSetUser with currentNetwork: "+currentNetwork);
                CurrentNetwork = currentNetwork;
                ObscuredPrefs.SetString("CurrentNetworkGroup", CurrentNetwork);
            }

            AnalyticsController.Instance.SetOnceUserProperty("AdjustIoTracker", currentNetwork);
        }

        void SetPlayerAsLovooUser() {
            IsPlayerLovooUser = true;
            ObscuredPrefs.SetInt("IsPlayerLovooUser", 1);
        }

        /// <summary>
        /// When offline it returns without setting the flag, so the next qualifying level-up tries
        /// again.
        /// </summary>
        void SendLovooRewardRequest() {
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                return;
            }

            AdjustEvent lovooUserSession = new AdjustEvent(adjustIoEventLovooUserSession);
            Adjust.trackEvent(lovooUserSession);

            IsLovooUserRewarded = true;
            ObscuredPrefs.SetInt("IsLovooUserRewarded", 1);
        }
        /// <summary>
        /// Editor test that goes through the delegate, so it runs on the next Update. Its network
        /// matches only "Influencer", and the creative is empty, so the raw network string is
        /// stored as the group.
        /// </summary>
        [ContextMenu("Test Influencer InfluencerTracker ")]
        private void TestInfluencerAsFriendTracker()
        {
            AdjustAttribution attr = new AdjustAttribution();
            attr.clickLabel = "samplecreator";
            attr.network = "You Tube Influencer Samplecreator";

            AttributionChangedDelegate(attr);
        }
    }
}
