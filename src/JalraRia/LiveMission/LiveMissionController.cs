using System;
using System.Collections.Generic;
using JalraRia.ConquerObject;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.LiveMission
{
    /// <summary>
    /// Runs the live missions of a match: after Balancing's delay between missions the master
    /// client starts one of LiveMissions at random on every client; it ends when a group reaches
    /// its target or its time runs out. Each mission adds scorePotPerMission to a pot that the next
    /// winner gets as match points (a mission without winner leaves it for the next). A player who
    /// joins gets the running mission's state. Ticks once a second with the time left in the
    /// mission or till the next one.
    /// </summary>
    public class LiveMissionController : Photon.MonoBehaviour
    {
        public delegate void OnLiveMissionStartedHandler(LiveMissionData liveMissionData);
        public delegate void OnLiveMissionFinishedHandler(string winnerName, int winnerId);
        public delegate void OnLiveMissionTimerTickedHandler(TimeSpan timeSpan, bool cooldown);

        public static event OnLiveMissionStartedHandler OnLiveMissionStarted;
        /// <summary>
        /// The mission ended: the winner's name and group id, empty and -1 without a winner.
        /// </summary>
        public static event OnLiveMissionFinishedHandler OnLiveMissionFinished;
        /// <summary>
        /// Once a second: time left in the running mission, or (cooldown) till the next one.
        /// </summary>
        public static event OnLiveMissionTimerTickedHandler OnLiveMissionTimerTicked;

        public static LiveMissionController Instance;

        /// <summary>
        /// The missions that can run, one entry per type.
        /// </summary>
        public List<LiveMissionData> LiveMissions = new List<LiveMissionData>();

        [SerializeField]
        private int scorePotPerMission = 100;

        private string lastWinner = string.Empty;
        private int scorePot;
        private int nextMissionTimeStamp;
        private float tickTimer;

        /// <summary>
        /// The running mission; one of type None while none runs.
        /// </summary>
        public LiveMission CurrentLiveMission { get; private set; }

        void Awake()
        {
            Instance = this;
            CurrentLiveMission = CreateNoMission();
        }

        void OnEnable()
        {
            MercenaryCamp.OnMercenaryCampConquered += HandleOnMercenaryCampConquered;
            Pickups.Gold.OnGoldCollected += HandleOnGoldCollected;
            GameController.OnCancelGame += HandleOnCancelGame;
            SwarmGroupController.OnPlayerKilled += HandleOnPlayerKilled;
            ScheduleNextMission();
        }

        void OnDisable()
        {
            MercenaryCamp.OnMercenaryCampConquered -= HandleOnMercenaryCampConquered;
            Pickups.Gold.OnGoldCollected -= HandleOnGoldCollected;
            GameController.OnCancelGame -= HandleOnCancelGame;
            SwarmGroupController.OnPlayerKilled -= HandleOnPlayerKilled;
            StopMission();
        }

        void Update()
        {
            if (!PhotonNetwork.inRoom)
            {
                return;
            }

            if (CurrentLiveMission.IsRunning)
            {
                CurrentLiveMission.CheckTimeUp();
            }
            else if (PhotonNetwork.isMasterClient && LiveMissions.Count > 0 && PhotonNetwork.ServerTimestamp - nextMissionTimeStamp >= 0)
            {
                LiveMissionData next = LiveMissions[UnityEngine.Random.Range(0, LiveMissions.Count)];
                SendToAll("RequestStartLiveMission", (byte)next.LiveMissionType);
            }

            tickTimer += Time.deltaTime;
            if (tickTimer >= 1f)
            {
                tickTimer = 0f;
                if (OnLiveMissionTimerTicked != null)
                {
                    bool running = CurrentLiveMission.IsRunning;
                    OnLiveMissionTimerTicked(running ? GetTimeLeftInMission() : GetTimeTillNextLiveMission(), !running);
                }
            }
        }

        public LiveMission GetCurrentLiveMission()
        {
            return CurrentLiveMission;
        }

        /// <summary>
        /// None while no mission runs; while OnLiveMissionFinished is raised, the finished one's.
        /// </summary>
        public LiveMissionType GetCurrentLiveMissionType()
        {
            return CurrentLiveMission.LiveMissionType;
        }

        /// <summary>
        /// Score per group of the running mission; null while none runs.
        /// </summary>
        public Dictionary<int, int> GetCurrentLiveMissionScore()
        {
            return CurrentLiveMission.IsRunning ? CurrentLiveMission.GetLiveMissionScore() : null;
        }

        public string GetLastWinner()
        {
            return lastWinner;
        }

        public int GetCurrentScorePot()
        {
            return scorePot;
        }

        public TimeSpan GetTimeLeftInMission()
        {
            return CurrentLiveMission.GetTimeLeft();
        }

        public TimeSpan GetTimeTillNextLiveMission()
        {
            if (CurrentLiveMission.IsRunning)
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.FromMilliseconds(Math.Max(0, nextMissionTimeStamp - PhotonNetwork.ServerTimestamp));
        }

        /// <summary>
        /// Starts a mission of this type now on every client (the running one ends without result).
        /// </summary>
        public void TriggerLiveMission(LiveMissionType type)
        {
            SendToAll("RequestStartLiveMission", (byte)type);
        }

        public void SendAnounceNewGoldenGoatPlayer(int playerId)
        {
            SendToAll("RequestAnounceNewGoldenGoatPlayer", playerId);
        }

        /// <summary>
        /// Called by a mission when it ends: the winner gets the pot, the next mission is due after
        /// the delay, and OnLiveMissionFinished is raised while the finished mission is still the
        /// current one (SinglePlayerLeagueController scores by its type), then it is stopped.
        /// </summary>
        public void OnMissionFinished(LiveMission mission, int winnerId)
        {
            if (mission != CurrentLiveMission)
            {
                return;
            }

            string winnerName = string.Empty;
            if (winnerId >= 0)
            {
                AwardScorePot(winnerId);
                winnerName = LeaderboardController.Instance != null ? LeaderboardController.Instance.GetPlayerName(winnerId) : winnerId.ToString();
                scorePot = 0;
            }
            lastWinner = winnerName;
            ScheduleNextMission();

            if (OnLiveMissionFinished != null)
            {
                OnLiveMissionFinished(winnerName, winnerId);
            }

            if (mission == CurrentLiveMission)
            {
                StopMission();
            }
        }

        [PunRPC]
        private void RequestStartLiveMission(byte type)
        {
            StopMission();
            LiveMission mission = CreateMission((LiveMissionType)type);
            CurrentLiveMission = mission;
            scorePot += scorePotPerMission;
            mission.StartLiveMission(true);

            if (OnLiveMissionStarted != null)
            {
                OnLiveMissionStarted(mission.LiveMissionData);
            }
        }

        [PunRPC]
        private void RequestAnounceNewGoldenGoatPlayer(int playerId)
        {
            LiveMissionGoldenGoat goldenGoat = CurrentLiveMission as LiveMissionGoldenGoat;
            if (goldenGoat != null && goldenGoat.IsRunning)
            {
                goldenGoat.NewGoldenGoatPlayerAnounced(playerId);
            }
        }

        /// <summary>
        /// A joining player takes over the running mission: its kind, its state and the pot.
        /// </summary>
        [PunRPC]
        private void RequestSyncLiveMission(byte type, byte[] state, int pot)
        {
            if (CurrentLiveMission.IsRunning)
            {
                return;
            }

            LiveMission mission = CreateMission((LiveMissionType)type);
            CurrentLiveMission = mission;
            scorePot = pot;
            mission.StartLiveMission(false);
            mission.DeserializeLiveMission(state);

            if (OnLiveMissionStarted != null)
            {
                OnLiveMissionStarted(mission.LiveMissionData);
            }
        }

        /// <summary>
        /// Each match starts with the delay before its first mission.
        /// </summary>
        private void OnJoinedRoom()
        {
            ScheduleNextMission();
        }

        /// <summary>
        /// The running mission and its pot end with their match, as when the game is cancelled.
        /// </summary>
        private void OnLeftRoom()
        {
            HandleOnCancelGame(false);
        }

        private void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            if (PhotonNetwork.isMasterClient && CurrentLiveMission.IsRunning && photonView != null)
            {
                photonView.RPC("RequestSyncLiveMission", PhotonTargets.Others, (byte)CurrentLiveMission.LiveMissionType, CurrentLiveMission.SerializeLiveMission(), scorePot);
            }
        }

        private void HandleOnMercenaryCampConquered(MercenaryCamp camp, int groupId)
        {
            if (CurrentLiveMission.IsRunning && CurrentLiveMission.LiveMissionType == LiveMissionType.CampRace)
            {
                CurrentLiveMission.AddScore(groupId, 1);
            }
        }

        private void HandleOnGoldCollected(int groupId, int amount)
        {
            if (CurrentLiveMission.IsRunning && CurrentLiveMission.LiveMissionType == LiveMissionType.GoldRush)
            {
                CurrentLiveMission.AddScore(groupId, amount);
            }
        }

        /// <summary>
        /// An arrow festival counts the kills by arrows (a self-kill scores nothing).
        /// </summary>
        private void HandleOnPlayerKilled(int victimId, int killerId, bool victimWasPlayer, SwarmController.HitByType hitByType)
        {
            if (CurrentLiveMission.IsRunning && CurrentLiveMission.LiveMissionType == LiveMissionType.ArrowFestival
                && hitByType == SwarmController.HitByType.RangeAttack && victimId != killerId)
            {
                CurrentLiveMission.AddScore(killerId, 1);
            }
        }

        private void HandleOnCancelGame(bool forceCancel)
        {
            StopMission();
            scorePot = 0;
            lastWinner = string.Empty;
        }

        /// <summary>
        /// Only the master gives out the pot, as points through the leaderboard.
        /// </summary>
        private void AwardScorePot(int winnerId)
        {
            if (!PhotonNetwork.isMasterClient || scorePot <= 0 || LeaderboardController.Instance == null || SwarmsController.Instance == null)
            {
                return;
            }

            SwarmGroupController winner = SwarmsController.Instance.GetSwarmGroupByID(winnerId);
            // A bot's group is a scene object, without an owner.
            if (winner == null || winner.photonView == null || (winner.IsPlayerGroup() && winner.photonView.owner == null))
            {
                return;
            }

            if (winner.IsPlayerGroup())
            {
                LeaderboardController.Instance.AddScoreToPlayer(winnerId, winner.photonView.owner.UserId, scorePot, 0, 0, 0, LeaderboardController.PointIncreaseSource.LiveMission);
            }
            else
            {
                LeaderboardController.Instance.AddScoreToBot(winnerId, winner.GetComponent<SwarmGroupAIController>().BotPlayer, scorePot, 0, 0, 0, LeaderboardController.PointIncreaseSource.LiveMission);
            }
        }

        private void StopMission()
        {
            if (CurrentLiveMission != null && CurrentLiveMission.LiveMissionType != LiveMissionType.None)
            {
                CurrentLiveMission.Destroy();
            }
            CurrentLiveMission = CreateNoMission();
        }

        private void ScheduleNextMission()
        {
            int delaySeconds = Balancing.Instance != null ? Balancing.Instance.LiveMissionDelayBetweenMissions : 0;
            nextMissionTimeStamp = PhotonNetwork.ServerTimestamp + delaySeconds * 1000;
        }

        /// <summary>
        /// The mission of the type: golden goat, killer king, last man standing; others (the arrow
        /// festival among them) score through the controller.
        /// </summary>
        private LiveMission CreateMission(LiveMissionType type)
        {
            LiveMission mission;
            switch (type)
            {
                case LiveMissionType.GoldenGoat:
                    mission = new LiveMissionGoldenGoat();
                    break;
                case LiveMissionType.KillerKing:
                    mission = new LiveMissionKillerKing();
                    break;
                case LiveMissionType.LastManStanding:
                    mission = new LiveMissionLastManStanding();
                    break;
                default:
                    mission = new LiveMission();
                    break;
            }

            LiveMissionData data = LiveMissions.Find(aData => aData.LiveMissionType == type);
            mission.Init(this, data ?? new LiveMissionData { LiveMissionType = type });
            return mission;
        }

        private LiveMission CreateNoMission()
        {
            LiveMission mission = new LiveMission();
            mission.Init(this, new LiveMissionData { LiveMissionType = LiveMissionType.None, TargetValue = 0, DurationInSeconds = 0 });
            return mission;
        }

        private void SendToAll(string methodName, params object[] parameters)
        {
            if (photonView != null)
            {
                photonView.RPC(methodName, PhotonTargets.All, parameters);
                return;
            }

            if (methodName == "RequestStartLiveMission")
            {
                RequestStartLiveMission((byte)parameters[0]);
            }
            else if (methodName == "RequestAnounceNewGoldenGoatPlayer")
            {
                RequestAnounceNewGoldenGoatPlayer((int)parameters[0]);
            }
        }
    }
}
