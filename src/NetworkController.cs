/*
 * Drives the game's Photon connection and matchmaking on one long-lived object. Scene, save and UI
 * events trigger its connect, create, join, leave and reconnect steps, and most of these run as
 * coroutines with fixed delays. Photon callbacks (OnJoinedLobby, OnJoinedRoom, the join-failure
 * and disconnect handlers) pick up the flags the earlier steps leave behind, such as
 * IsJoinNewRoom, isTryToReconnect and IsActiveLeaveRoom. A JSON array in the room property "Slots"
 * hands out player colour slots, and the master client hands its role to a non-paused player on
 * pause, cancel or poor performance. Static events tell the UI about lobby, room, player and
 * friend changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia;

public class NetworkController : Photon.MonoBehaviour {
    #region Declarations

    /// <summary>
    /// Member names double as scene names: the JoinRoom coroutine loads
    /// CurrentPlayScene.ToString(), and UpdateCurrentPlayScene maps an active scene name back, so
    /// renaming a member changes which scene is loaded.
    /// </summary>
    public enum PlayScene {
        SwarmPrototype_scene,
        Level_01_VolcanoIsland,
        Level_02_MagicForest,
        Level_03_ThunderIsland
    }

    public delegate void OnPrepareToConnectToRoomHandler();
    /// <summary>
    /// Raised before the delay that precedes a join, by StartReconnect and JoinLobbyAndStartBattle,
    /// and by LeaveAndJoinNewRoom only when no room name is passed.
    /// </summary>
    public static event OnPrepareToConnectToRoomHandler OnPrepareToConnectToRoom;

    public delegate void OnConnectToRoomHandler();
    /// <summary>
    /// Raised as soon as a create or join request is issued, before Photon confirms it; the
    /// confirmed join arrives later in OnJoinedRoom.
    /// </summary>
    public static event OnConnectToRoomHandler OnConnectToRoom;

    public delegate void OnConnectToLobbyHandler();
    public static event OnConnectToLobbyHandler OnConnectToLobby;

    public delegate void OnRoomListUpdateHandler();
    public static event OnRoomListUpdateHandler OnRoomListUpdate;

    public delegate void OnFriendListUpdateHandler();
    public static event OnFriendListUpdateHandler OnFriendListUpdate;

    public delegate void OnUpdatePlayersInRoomHandler(PhotonPlayer[] players);
    /// <summary>
    /// Carries PhotonNetwork.playerList when the local player joins or another player connects; a
    /// disconnect does not raise it.
    /// </summary>
    public static event OnUpdatePlayersInRoomHandler OnUpdatePlayersInRoom;

    public delegate void OnPlayerIsOfflineHandler(bool isOffline);
    public static event OnPlayerIsOfflineHandler OnPlayerIsOffline;

    public delegate void OnMatchStatedHandler();
    public static event OnMatchStatedHandler OnMatchStated;

    /// <summary>
    /// Assigned in OnEnable, so the most recently enabled instance wins.
    /// </summary>
    public static NetworkController Instance;

    /// <summary>
    /// True after this client requested a room creation, false after a join by name or a random
    /// join.
    /// </summary>
    public bool IsCreatedNewRoom = false;

    [HideInInspector]
    public int JoinThisRoomIn = 0;

    [SerializeField]
    private bool createOwnRoom = true;

    [SerializeField]
    private bool isPrivateRoom = false;

    /// <summary>
    /// Gates only the hand-over triggered by performance violations; pause, cancel and connection
    /// failure hand over regardless.
    /// </summary>
    public bool UseMasterClientExchange = true;

    [SerializeField]
    private bool debugOfflineMode = false;

    [SerializeField]
    private string overrideJoinThisRoom = "";

    /// <summary>
    /// Test switch: after each match the treasure room starts the next battle by itself, so
    /// matches run one after another unattended.
    /// </summary>
    [SerializeField]
    private bool isAutoLeaveJoinEnabled = false;
    public bool IsAutoLeaveJoinEnabled { get { return isAutoLeaveJoinEnabled; } }

    [SerializeField]
    private bool useOfflineMode = false;

    /// <summary>
    /// Set on the first pause, so only a resume that follows a pause calls ConnectToPhoton.
    /// </summary>
    private bool wasStarted = false;

    /// <summary>
    /// The setter keeps PhotonNetwork.offlineMode in step and raises OnPlayerIsOffline on every
    /// assignment, even when the value does not change.
    /// </summary>
    public bool UseOfflineMode {
        get { return useOfflineMode; }
        private set {
            useOfflineMode = value;
            PhotonNetwork.offlineMode = value;

            if (OnPlayerIsOffline != null)
                OnPlayerIsOffline(useOfflineMode);
        }
    }

    /// <summary>
    /// Stays -1 until SetPlayerPropertiesOnRoomJoined stores the index of the colour slot this
    /// player took.
    /// </summary>
    public int UsedSlot = -1;

    /// <summary>
    /// The three friend lists are cleared and refilled together by FilterFriends; the public
    /// getters return copies.
    /// </summary>
    private List<PlayerData> onlineFriends = new List<PlayerData>();

    private List<PlayerData> offlineFriends = new List<PlayerData>();

    private List<PlayerData> playingFriends = new List<PlayerData>();

    /// <summary>
    /// Null until the first join or create request; GetTimeInGame subtracts it from the current
    /// TotalSeconds value.
    /// </summary>
    public System.Nullable<long> GameJoinedTime;

    /// <summary>
    /// Set by LeaveAndJoinNewRoom so that OnConnectionFail treats the drop as expected;
    /// OnJoinedRoom and OnConnectionFail clear it.
    /// </summary>
    public bool IsActiveLeaveRoom = false;
    /// <summary>
    /// Set by OnConnectionFail and cleared by StartReconnect, OnJoinedLobby and
    /// LoadLevelAndConnectToRoom.
    /// </summary>
    public bool IsConnectionLost = false;

    public bool ShowConnectionIndicators = true;

    [SerializeField]
    private int highPingValue = 200;

    [SerializeField]
    private int lowFpsValue = 20;

    /// <summary>
    /// Stored in SetPlayerPropertiesOnRoomJoined and read by StartReconnect to rejoin the same
    /// room; a cancel clears it.
    /// </summary>
    private string roomName = null;
    public string RoomName { get { return roomName; } set { roomName = value; } }

    public PlayScene CurrentPlayScene;

    /// <summary>
    /// Room that AcceptInvitation joins; DeclineInvitation resets it to null.
    /// </summary>
    private RoomInfo invitedToRoom = null;
    /// <summary>
    /// joinThisNewRoom and IsJoinNewRoom are set by LeaveAndJoinNewRoomAfterDelay and used up by
    /// OnJoinedLobby, which creates or joins that room after the leave.
    /// </summary>
    private string joinThisNewRoom;

    private bool IsJoinNewRoom = false;

    private bool isJoinRoomAfterRespawn = false;

    /// <summary>
    /// Becomes true 10 seconds after the match countdown ends and false on round end, main screen
    /// or cancel; only performance-driven master hand-over checks it.
    /// </summary>
    private bool canChangeMasterClient = false;

    /// <summary>
    /// Stops SetRoomToPrivateAndJoinNewRoomIfInLobby from starting a second leave while one is in
    /// progress.
    /// </summary>
    private bool isSwitchingRoom = false;

    /// <summary>
    /// While true, a failed join by name cancels the game instead of creating a new room.
    /// </summary>
    private bool isTryToReconnect = false;

    #endregion

    #region Public Methods

    /// <summary>
    /// A null invite list becomes an empty one because LoadLevelAndConnectToRoom reads its Count.
    /// The game is restarted before the delayed join begins.
    /// </summary>
    public void JoinLobbyAndStartBattle(RoomInfo roomInfo, List<PlayerData> invitedPlayerDatas) {
        if (invitedPlayerDatas == null)
            invitedPlayerDatas = new List<PlayerData>();

        GameController.Instance.RestartGame();
        StartCoroutine(JoinLobbyAndStartBattle(roomInfo, invitedPlayerDatas, false));
    }

    public void TryToReconnect() {
        GUIController.Instance.DisablePanels();
        StartCoroutine(StartReconnect());
    }

    public void LoadEmptyScene() {
        SceneManager.LoadScene("Empty");
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Clears the switch and creation flags, reconnects to the preferred region, waits 2.5 seconds,
    /// then looks up the stored room name in the room list and joins it.
    /// </summary>
    private IEnumerator StartReconnect() {
        DebugController.Log("############ TryToReconnect - roomName: " + roomName);

        isSwitchingRoom = false;
        IsCreatedNewRoom = false;

        isTryToReconnect = true;
        IsConnectionLost = false;

        // Without internet no reconnect is attempted; the game is cancelled instead.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            LogoAnimationCanvas.Instance.HideClouds();
            GameController.Instance.CancelGame(false);
            yield break;
        }
        if (OnPrepareToConnectToRoom != null)
            OnPrepareToConnectToRoom();

        // Unlike ConnectToPhoton, this always uses the preferred region, even when it is
        // CloudRegionCode.none.
        PhotonNetwork.ConnectToRegion(OptionController.Instance.PreferedRegion, Helpers.GetBundleVersion());
        yield return new WaitForSeconds(2.5f);

        List<PlayerData> invitedPlayerDatas = new List<PlayerData>();
        // If the room is no longer listed, the lookup gives null and LoadLevelAndConnectToRoom
        // creates a room or joins a random one instead.
        JoinOrCreateRoom(GetRoomInfoByName(this.roomName), invitedPlayerDatas, false);
    }

    /// <summary>
    /// Registers the singleton, keeps it across scene loads and sets Photon options before any
    /// connect call can run.
    /// </summary>
    private void OnEnable() {
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Two serialize updates per second, scenes follow the master client's LoadLevel, and up to
        // seven resends are tried before a disconnect.
        PhotonNetwork.sendRateOnSerialize = 2;
        PhotonNetwork.automaticallySyncScene = true;
        PhotonNetwork.MaxResendsBeforeDisconnect = 7;

        // Each subscription here has a matching unsubscribe in OnDisable; a new handler needs
        // both.
        LeaderboardController.OnLeaderboardChanged += HandleOnLeaderboardChanged;

        FacebookController.OnFriendsLoaded += HandleOnFriendsLoaded;
        Player.OnNationChanged += HandleOnNationChanged;
        Nation.OnNationLevelUp += HandleOnNationLevelUp;
        SaveController.OnSaveGameLoaded += HandleOnSavegameLoaded;
        UpgradeController.OnUpgradeFinished += HandleOnUpgradeFinished;
        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
        PerformanceMonitorController.OnPerformanceViolation += HandleOnPerformanceViolation;
        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        GameController.OnPrepareCancelGame += HandleOnPrepareCancelGame;
        GameController.OnCancelGame += HandleOnCancelGame;
    }

    /// <summary>
    /// Stopping coroutines cancels pending delayed joins and leaves before the handlers are
    /// detached.
    /// </summary>
    private void OnDisable() {
        StopAllCoroutines();
        
        LeaderboardController.OnLeaderboardChanged -= HandleOnLeaderboardChanged;

        FacebookController.OnFriendsLoaded -= HandleOnFriendsLoaded;
        Player.OnNationChanged -= HandleOnNationChanged;
        Nation.OnNationLevelUp -= HandleOnNationLevelUp;
        SaveController.OnSaveGameLoaded -= HandleOnSavegameLoaded;
        UpgradeController.OnUpgradeFinished -= HandleOnUpgradeFinished;
        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
        PerformanceMonitorController.OnPerformanceViolation -= HandleOnPerformanceViolation;
        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        GameController.OnPrepareCancelGame -= HandleOnPrepareCancelGame;
        GameController.OnCancelGame -= HandleOnCancelGame;
    }

    /// <summary>
    /// Master hand-over on performance problems is allowed only from 10 seconds after the countdown
    /// ends.
    /// </summary>
    private void HandleOnMatchCountdownEnded(bool afterRespawn) {
        Invoke("ActivateMasterClientCheck", 10f);
    }

    private void ActivateMasterClientCheck() {
        canChangeMasterClient = true;
    }

    /// <summary>
    /// The room is left at 2.5 seconds and the empty scene loads at 3 seconds, so the leave is sent
    /// while the match scene is still loaded.
    /// </summary>
    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon) {
        canChangeMasterClient = false;

        Invoke("LeaveRoom", 2.5f);
        Invoke("LoadEmptyScene", 3f);
    }

    /// <summary>
    /// Reads the "inPause" flag that OnApplicationPause publishes; a player who never set it counts
    /// as not paused.
    /// </summary>
    private bool IsPlayerInPause(PhotonPlayer player) {
        object tmpValue;
        player.customProperties.TryGetValue("inPause", out tmpValue);
        if (tmpValue != null) {
            return (bool)tmpValue;
        }
        return false;
    }

    /// <summary>
    /// Hands the master role away only when exchange is enabled, the 10-second window has opened
    /// and a room exists.
    /// </summary>
    private void HandleOnPerformanceViolation() {
        if (!UseMasterClientExchange) return;
        if (!canChangeMasterClient) return;

        if (PhotonNetwork.room == null)
            return;

        SwitchMasterClient();
    }

    /// <summary>
    /// Returning to the main screen outside the tutorial leaves any room and goes offline without
    /// internet. Offline mode then tries ConnectToPhoton, which checks reachability again.
    /// </summary>
    private void HandleOnGameScreenChanged(GameScreen screen) {
        if (screen == GameScreen.MainScreen) {
            if (TutorialController.Instance != null && !TutorialController.Instance.IsInTutorial) {
                if (PhotonNetwork.inRoom)
                    PhotonNetwork.LeaveRoom();
                if (Application.internetReachability == NetworkReachability.NotReachable)
                    SwitchToOfflineMode();
            }
            if (UseOfflineMode)
                ConnectToPhoton();
            canChangeMasterClient = false;
        }
    }

    /// <summary>
    /// Hands over the master role and flushes commands before leaving, so the hand-over is sent
    /// before the client drops out.
    /// </summary>
    private void HandleOnPrepareCancelGame() {
        SwitchMasterClient();
        PhotonNetwork.SendOutgoingCommands();
        LeaveRoom();
    }

    /// <summary>
    /// Clearing RoomName means a later StartReconnect has no room to look up.
    /// </summary>
    private void HandleOnCancelGame(bool forceCancel) {
        canChangeMasterClient = false;
        RoomName = string.Empty;
        LoadEmptyScene();
    }

    /// <summary>
    /// Publishes the pause state to the room. On pause it hands the master role to a non-paused
    /// player and sends at once, because the app may be suspended before the next regular send. On
    /// resume it reconnects.
    /// </summary>
    private void OnApplicationPause(bool isPause) {
        ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();
        customProperties.Add("inPause", isPause);
        PhotonNetwork.player.SetCustomProperties(customProperties);

        if (!isPause) {
            if (wasStarted)
                ConnectToPhoton();
        } else {
            wasStarted = true;
            // The hand-over also runs in training mode, where the client is offline.
            if ((!PhotonNetwork.offlineMode && PhotonNetwork.room != null)
                || GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training) {
                SwitchMasterClient();
                PhotonNetwork.SendOutgoingCommands();
            }
        }
    }

    /// <summary>
    /// Sets battle mode with one legion, announces the connect, waits 3 seconds, checks the current
    /// mission and only then joins or creates the room.
    /// </summary>
    private IEnumerator JoinLobbyAndStartBattle(RoomInfo roomInfo, List<PlayerData> invitedPlayerDatas, bool afterRespawn) {
        GameState.Instance.CurrentPlayMode = GameState.PlayMode.Battle;
        LegionController.Instance.SetPreSelectedLegions(1);
        LegionController.Instance.SelectedLegionCount = 1;
        
        if (OnPrepareToConnectToRoom != null)
            OnPrepareToConnectToRoom();

        yield return new WaitForSeconds(3);
        MissionController.Instance.CheckCurrentMission();
        JoinOrCreateRoom(roomInfo, invitedPlayerDatas);
    }

    /// <summary>
    /// Does nothing during the tutorial. Goes offline when the internet is unreachable or
    /// debugOfflineMode is set. Otherwise it connects if not connected, using the bundle version as
    /// Photon's game version so that only clients with the same version meet.
    /// </summary>
    [ContextMenu("ConnectToPhoton")]
    public void ConnectToPhoton(bool force = false) {
        if (TutorialController.Instance.IsInTutorial) return;

        UseOfflineMode = Application.internetReachability == NetworkReachability.NotReachable;

        if (debugOfflineMode) UseOfflineMode = debugOfflineMode;

        if (UseOfflineMode) {
            SwitchToOfflineMode();
        } else {
            // force drops the current connection so that a fresh connect follows.
            if (force) PhotonNetwork.Disconnect();
            if (!PhotonNetwork.connected) {
                CloudRegionCode preferedRegion = OptionController.Instance.PreferedRegion;
                // No preferred region picks the best cloud server; otherwise the chosen region is
                // used.
                if (preferedRegion == CloudRegionCode.none)
                    PhotonNetwork.ConnectToBestCloudServer(Helpers.GetBundleVersion());
                else
                    PhotonNetwork.ConnectToRegion(OptionController.Instance.PreferedRegion, Helpers.GetBundleVersion());
            }
        }
    }

    /// <summary>
    /// Photon disconnect callback. Online it first tries to hand the master role away, and then
    /// either treats the drop as an intended leave or shows the lost-connection state.
    /// </summary>
    private void OnConnectionFail(DisconnectCause cause) {
        isSwitchingRoom = false;

        if (!PhotonNetwork.offlineMode)
            SwitchMasterClient();

        // A drop after LeaveAndJoinNewRoom is expected, so only the logo animation is reset.
        if (IsActiveLeaveRoom) {
            DebugController.Log("Is user left room active!");
            IsActiveLeaveRoom = false;
            LogoAnimationCanvas.Instance.GoToIdle();
            return;
        }
        // In battle the lost-connection UI is shown; on any other screen the game returns to the
        // main screen.
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Battle) {
            if (GUIController.Instance != null)
                GUIController.Instance.ShowLostConnectionUI();
        } else {
            LogoAnimationCanvas.Instance.GoToIdle();
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
        }

        TimeController.Instance.StopBattleTimer();
        IsConnectionLost = true;

        SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("YOUR_GOOGLE_PLAY_EVENT_ID");
        // Logs the disconnect cause to analytics.
        AnalyticsController.Instance.LogEvent("ConnectionFail", "Cause", cause.ToString(), true);
    }

    [ContextMenu("SwitchToOfflineMode")]
    public void SwitchToOfflineMode() {
        UseOfflineMode = true;
    }

    /// <summary>
    /// Builds room options that publish user IDs and expose four property keys in the lobby list;
    /// GetRoomInfo and JoinRandomRoom can only filter on keys listed here, such as
    /// "MatchMakingTier".
    /// </summary>
    private static RoomOptions GetNewRoomOptions(byte maxPlayerCount, bool isVisible) {
        return new RoomOptions() {
            isVisible = isVisible,
            maxPlayers = maxPlayerCount,
            publishUserId = true,
            customRoomPropertiesForLobby = new string[] { "Version", 
                "Host",
                "OpenRoomServerTimestamp",
                "MatchMakingTier"
            }
        };
    }
    /// <summary>
    /// Loads friends, syncs offline mode with reachability and announces the lobby. If a room
    /// switch is pending, it creates or joins the stored room name.
    /// </summary>
    private void OnJoinedLobby() {
        FacebookController.Instance.LoadFriendList();

        IsConnectionLost = false;

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            UseOfflineMode = true;
        } else {
            UseOfflineMode = false;
        }

        if (OnConnectToLobby != null)
            OnConnectToLobby();

        // The flag is cleared first, so a repeated lobby join does not repeat the room request.
        if (IsJoinNewRoom) {
            IsJoinNewRoom = false;
            PlayerColors.ResetColorSlots();
            RoomOptions roomOptions = GetNewRoomOptions(Balancing.Instance.MaxPlayersPerRoomCount, true);

            // Players at or below the low-level threshold get the smaller room size.
            if (Player.Instance != null && Player.Instance.CurrentNation != null
                    && Player.Instance.CurrentNation.Level <= Balancing.Instance.LowLevelPlayer)
                roomOptions = GetNewRoomOptions(Balancing.Instance.MaxLowLevelPlayersPerRoomCount, true);

            // The new room starts closed and invisible; the master opens it in the JoinRoom
            // coroutine once the level is loaded, unless isPrivateRoom is set.
            roomOptions.isOpen = false;
            roomOptions.isVisible = false;
            roomOptions.customRoomProperties = GetCustomProperties();

            PhotonNetwork.JoinOrCreateRoom(joinThisNewRoom, roomOptions, TypedLobby.Default);
            if (OnConnectToRoom != null) {
                // current playtime is saved while game runs => load time doesn't matter
                SetGameJoinedTime();
                OnConnectToRoom();
            }
        }
    }

    /// <summary>
    /// Takes the current UTC time in seconds for GetTimeInGame.
    /// </summary>
    private void SetGameJoinedTime() {
        GameJoinedTime = Facebook.Unity.Utilities.TotalSeconds(System.DateTime.UtcNow);
    }

    private void OnReceivedRoomListUpdate() {
        if (OnRoomListUpdate != null)
            OnRoomListUpdate();
    }

    /// <summary>
    /// Photon friend-list callback; FilterFriends rebuilds the three lists.
    /// </summary>
    private void OnUpdatedFriendList() {
        FilterFriends();
    }

    /// <summary>
    /// OnConnectToLobby is raised on the master connection as well as in OnJoinedLobby, so
    /// listeners can see it twice per connect.
    /// </summary>
    private void OnConnectedToMaster() {
        if (OnConnectToLobby != null)
            OnConnectToLobby();
    }

    /// <summary>
    /// The afterRespawn value is stored before the coroutine starts, and the JoinRoom coroutine
    /// clears it again outside the tutorial.
    /// </summary>
    public void JoinOrCreateRoom(RoomInfo roomInfo, List<PlayerData> invitedPlayerDatas, bool afterRespawn = false) {
        this.isJoinRoomAfterRespawn = afterRespawn;

        StartCoroutine(LoadLevelAndConnectToRoom(roomInfo, invitedPlayerDatas));
    }

    /// <summary>
    /// Waits one frame end and falls back to offline mode when not connected. A null roomInfo
    /// creates a room or joins a random one, and a given roomInfo is joined by name.
    /// </summary>
    private IEnumerator LoadLevelAndConnectToRoom(RoomInfo roomInfo, List<PlayerData> invitedPlayerDatas) {
        GameState.Instance.CurrentPlayMode = GameState.PlayMode.Battle;
        PlayerColors.ResetColorSlots();

        IsConnectionLost = false;
        yield return new WaitForEndOfFrame();

        if (!PhotonNetwork.connected)
            SwitchToOfflineMode();

        if (roomInfo == null) {
            // A pending invite forces a new room even when createOwnRoom is false.
            if (createOwnRoom || invitedPlayerDatas.Count > 0) {
                CreateNewRoom(invitedPlayerDatas);
                IsCreatedNewRoom = true;
            } else {
                // The random join filters on the player's matchmaking tier and the room size for
                // their level; if nothing matches, OnPhotonRandomJoinFailed creates a room.
                ExitGames.Client.Photon.Hashtable customRoomProperties = new ExitGames.Client.Photon.Hashtable() { { "MatchMakingTier", Player.Instance.GetMatchMakingTier() } };
                byte maxPlayers = Player.Instance.IsLowLevelPlayer() ? Balancing.Instance.MaxLowLevelPlayersPerRoomCount : Balancing.Instance.MaxPlayersPerRoomCount;
                PhotonNetwork.JoinRandomRoom(customRoomProperties, maxPlayers);
                IsCreatedNewRoom = false;
            }
        } else {
            JoinRoom(roomInfo.name);
            IsCreatedNewRoom = false;
        }

        if (OnConnectToRoom != null) {
            SetGameJoinedTime();
            OnConnectToRoom();
        }
    }

    /// <summary>
    /// Shows the start animation, fixes the prototype scene, restarts, waits 3 seconds, then
    /// creates a closed offline room sized for low-level players.
    /// </summary>
    private IEnumerator LoadLevelAndConnectToTraining() {
        GameState.Instance.CurrentPlayMode = GameState.PlayMode.Training;

        LogoAnimationCanvas.Instance.StartShowGameStart();
        CurrentPlayScene = PlayScene.SwarmPrototype_scene;
        GameController.Instance.RestartGame();
        yield return new WaitForSeconds(3);

        PlayerColors.ResetColorSlots();

        yield return new WaitForEndOfFrame();

        SwitchToOfflineMode();
        isJoinRoomAfterRespawn = true;

        RoomOptions roomOptions = GetNewRoomOptions(Balancing.Instance.MaxLowLevelPlayersPerRoomCount, false);
        roomOptions.isOpen = false;
        roomOptions.isVisible = false;
        roomOptions.customRoomProperties = GetCustomProperties();

        PhotonNetwork.CreateRoom(CreateRoomName(), roomOptions, TypedLobby.Default);
        if (OnConnectToRoom != null)
            OnConnectToRoom();

        IsCreatedNewRoom = true;
    }

    /// <summary>
    /// OnConnectToRoom fires when the request is sent; a failed join lands in
    /// OnPhotonJoinRoomFailed.
    /// </summary>
    private void JoinRoom(string roomName) {
        PhotonNetwork.JoinRoom(roomName);
        if (OnConnectToRoom != null)
            OnConnectToRoom();

        isSwitchingRoom = false;
        IsCreatedNewRoom = false;
    }

    /// <summary>
    /// Produces names such as "Room_" plus an ID, an underscore and the current UTC tick count, so
    /// names made at different ticks differ.
    /// </summary>
    private string CreateRoomName() {
        return "Room_" + Helpers.GetUniqueID() + "_" + System.DateTime.UtcNow.Ticks;
    }

    /// <summary>
    /// Restarts the game and builds the room options. The event pool is generated before
    /// GetCustomProperties, because that method reads the available event IDs into
    /// "AvailableEvents".
    /// </summary>
    [ContextMenu("Create Test Room")]
    private void CreateNewRoom(List<PlayerData> invitedPlayerDatas) {
        GameController.Instance.RestartGame();

        RoomOptions roomOptions = GetNewRoomOptions(Balancing.Instance.MaxPlayersPerRoomCount, true);

        if (Player.Instance != null && Player.Instance.CurrentNation != null
                && Player.Instance.CurrentNation.Level <= Balancing.Instance.LowLevelPlayer)
            roomOptions = GetNewRoomOptions(Balancing.Instance.MaxLowLevelPlayersPerRoomCount, true);

        if (isPrivateRoom) {
            roomOptions.isOpen = false;
            roomOptions.isVisible = false;
        }
        if (EventController.Instance != null)
            EventController.Instance.GenerateEventPoolForMatch();

        roomOptions.customRoomProperties = GetCustomProperties();

        string roomName;
        // The override name uses the same "Room_" prefix that GetRoomInfo searches for.
        if (!string.IsNullOrEmpty(overrideJoinThisRoom)) {
            roomName = "Room_" + overrideJoinThisRoom;
        }
        else {
            roomName = CreateRoomName();
        }

        PhotonNetwork.CreateRoom(roomName, roomOptions, TypedLobby.Default);
        if (OnConnectToRoom != null) {
            // current playtime is saved while game runs => load time doesn't matter
            SetGameJoinedTime();
            OnConnectToRoom();
        }
        IsCreatedNewRoom = true;
    }

    /// <summary>
    /// Only the current master acts. It gives the role to the first other player in playerList
    /// order whose "inPause" flag is not set. When alone or when everyone else is paused, nothing
    /// changes.
    /// </summary>
    private void SwitchMasterClient() {
        if (PhotonNetwork.isMasterClient) {
            foreach (PhotonPlayer player in PhotonNetwork.playerList) {
                if (player.ID == PhotonNetwork.player.ID)
                    continue;

                bool inPause = IsPlayerInPause(player);
                if (!inPause) {
                    PhotonNetwork.SetMasterClient(player);
                    DebugController.Log("######## SwitchMasterClient");
                    break;
                }
            }
        }
    }

    private void OnCreatedRoom() {
        DebugController.Log("New room created");
    }

    /// <summary>
    /// Builds the initial room properties. "Host" holds the player name and "Seed" the creation
    /// ticks. "Slots" is a JSON array with one empty string per colour. "AvailableEvents" is a JSON
    /// array of event IDs, left empty when no EventController exists.
    /// </summary>
    private ExitGames.Client.Photon.Hashtable GetCustomProperties() {
        ExitGames.Client.Photon.Hashtable customRoomProperties = new ExitGames.Client.Photon.Hashtable();
        customRoomProperties.Add("Host", Player.Instance.PlayerName);                                       // set host name

        customRoomProperties.Add("Seed", System.DateTime.UtcNow.Ticks.ToString());           // creation timestamp as color seed

        JSONObject temp = new JSONObject(JSONObject.Type.ARRAY);
        // For example, with four colours "Slots" becomes a JSON array of four empty strings.
        for (int i = 0; i < PlayerColors.Colors.Count; i++) {
            temp.Add(string.Empty);
        }
        customRoomProperties.Add("Slots", temp.ToString());                                             // create new color slot json

        // event pool
        JSONObject eventArray = new JSONObject();
        if (EventController.Instance != null) {
            foreach (int eventId in EventController.Instance.GetAvailableEventIds()) {
                eventArray.Add(eventId);
            }
        }
        customRoomProperties.Add("AvailableEvents", eventArray.ToString());

        return customRoomProperties;
    }

    /// <summary>
    /// Loads the tutorial scene for the given step (step 0 or any other step), then creates a
    /// closed, invisible one-player room. In tutorial mode the JoinRoom coroutine does not load a
    /// level again.
    /// </summary>
    [ContextMenu("Create Tutorial Room")]
    public void CreateTutorialRoom(int currentTutorialStep) {
        GameState.Instance.CurrentPlayMode = GameState.PlayMode.Tutorial;

        PlayerColors.ResetColorSlots();

        if(currentTutorialStep == 0)
        PhotonNetwork.LoadLevel("Tutorial");
        else
            PhotonNetwork.LoadLevel("Tutorial_02");

        RoomOptions roomOptions = GetNewRoomOptions(1, false);
        roomOptions.isOpen = false;
        roomOptions.isVisible = false;
        roomOptions.customRoomProperties = GetCustomProperties();

        PhotonNetwork.CreateRoom(CreateRoomName(), roomOptions, TypedLobby.Default);
        if (OnConnectToRoom != null)
            OnConnectToRoom();

        IsCreatedNewRoom = true;
    }

    [ContextMenu("Create Training Room")]
    public void CreateTrainingRoom() {
        StartCoroutine(LoadLevelAndConnectToTraining());
    }

    /// <summary>
    /// Linear search of the lobby room list with case-sensitive Equals; returns null when the name
    /// is absent or the list is empty.
    /// </summary>
    public RoomInfo GetRoomInfoByName(string roomName) {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();

        if (rooms.Length > 0) {
            foreach (RoomInfo room in rooms) {
                if (room.name.Equals(roomName)) {
                    return room;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Picks a joinable room for countPlayer more players, or null. With an override name, that
    /// room is returned if it is open and has space; if it is missing, null is returned; if it is
    /// full or closed, the general search runs.
    /// </summary>
    public RoomInfo GetRoomInfo(int countPlayer) {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();

        //if a roomname is set, the own room is returned
        if (!string.IsNullOrEmpty(overrideJoinThisRoom)) {
            bool foundRoom = false;
            foreach (RoomInfo room in rooms) {
                if (room.name.Equals("Room_" + overrideJoinThisRoom)) {
                    // Space means the result stays below the maximum: with maxPlayers 8, a room of
                    // 6 accepts one more player (7 < 8) but a room of 7 does not (8 < 8 fails).
                    if (room.open)
                        if (room.playerCount + countPlayer < GetMaxPlayerInRoom())
                            return room;
                        else {
                            foundRoom = true;
                            break;
                        }
                    else {
                        foundRoom = true;
                        break;
                    }
                }
            }
            if (!foundRoom)
                return null;
        }

        if (rooms.Length > 0) {
            foreach (RoomInfo room in rooms) {
                if (!room.open || !room.visible)
                    continue;

                // A room qualifies only if it is open, visible, has space and shows the same
                // "MatchMakingTier" as the player; rooms without a tier are skipped, and the first
                // match in list order wins.
                if (room.playerCount + countPlayer < GetMaxPlayerInRoom()) {
                    bool matchMakingIsOk = false;

                    object tmpValue;
                    room.customProperties.TryGetValue("MatchMakingTier", out tmpValue);
                    if (tmpValue != null) {
                        int roomMatchMakingTierIndex = (int)tmpValue;

                        if (Player.Instance.GetMatchMakingTier() == roomMatchMakingTierIndex) {
                            matchMakingIsOk = true;
                        }
                    }

                    if (matchMakingIsOk)
                        return room;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Publishes the player's upgrade and passive hero skill stats and claims a colour slot in the
    /// room's "Slots" array. It stores the room name and event pool, then adds the colour slot,
    /// nation level and hero level to the player properties.
    /// </summary>
    private void SetPlayerPropertiesOnRoomJoined() {
        ArmyUpgradeEffect upgradeStats = UpgradeController.Instance.GetActiveArmyUpgradEffects();
        Hero currentHero = Player.Instance.CurrentNation.GetCurrentHero();
        ArmyUpgradeEffect heroSkillStats = HeroSkillController.GetAvailableHeroUpgradeEffects(currentHero, Enums.SkillType.Passive);

        // Passive hero skill effects are merged into the upgrade stats before serialising.
        if (heroSkillStats != null)
            upgradeStats.Add(heroSkillStats);

        ExitGames.Client.Photon.Hashtable customProperties = upgradeStats.SerializeToHashtable();

        // add color slot
        int usedColorSlot = 0;
        JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
        object tmpValueColorSlots;
        PhotonNetwork.room.customProperties.TryGetValue("Slots", out tmpValueColorSlots);
        // Without a "Slots" property the array stays empty, no slot is claimed and slot 0 is
        // reported.
        if (tmpValueColorSlots != null) {
            json = new JSONObject((string)tmpValueColorSlots, -2, false, false);
        }
        bool foundEmptySlot = false;
        // Takes the first empty entry and writes this player's ID into it; for example
        // ["3","","7"] gives slot 1.
        for (int i = 0; i < json.list.Count; i++) {
            if (string.IsNullOrEmpty(json.list[i].str)) {
                usedColorSlot = i;
                json.list[i] = JSONObject.StringObject(PhotonNetwork.player.ID.ToString());
                foundEmptySlot = true;
                break;
            }
        }
        // With no empty entry, the slot holding the most negative number is reused:
        // ["3","-5","-2"] gives biggest value 5, which matches "-5" at index 1. If no entry is
        // negative, nothing is rewritten and slot 0 is reported.
        if (!foundEmptySlot) {
            int biggestNegativeValue = int.MinValue;
            for (int i = 0; i < json.list.Count; i++) {
                int tmpValue = int.Parse(json.list[i].str);
                if (tmpValue < 0 && -tmpValue > biggestNegativeValue) {
                    biggestNegativeValue = -tmpValue;
                }
            }

            for (int i = 0; i < json.list.Count; i++) {
                if (json.list[i].str == (-biggestNegativeValue).ToString()) {
                    usedColorSlot = i;
                    json.list[i] = JSONObject.StringObject(PhotonNetwork.player.ID.ToString());
                    break;
                }
            }
        }

        // The updated array is written back to the room so the next joiner sees this slot as
        // taken.
        UsedSlot = usedColorSlot;
        PhotonNetwork.room.customProperties["Slots"] = json.ToString();
        PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);

        RoomName = PhotonNetwork.room.name;

        // available event ids for this match
        if (EventController.Instance != null) {
            // Hands the room's "AvailableEvents" JSON to the EventController for this round.
            EventController.Instance.SetAvailableEventsForRound(new JSONObject(PhotonNetwork.room.customProperties["AvailableEvents"].ToString(), -2, false, false));
        }

        // ColorSlot, NationLevel and HeroLevel (0 without a hero) go out in the same property
        // update as the stats.
        customProperties.Add("ColorSlot", usedColorSlot);

        customProperties.Add("NationLevel", (int)Player.Instance.CurrentNation.Level);
        customProperties.Add("HeroLevel", currentHero != null ? (int)currentHero.Level : 0);

        PhotonNetwork.player.SetCustomProperties(customProperties);
    }

    /// <summary>
    /// During a reconnect a failed join cancels the game. Otherwise a new room is created with no
    /// invites.
    /// </summary>
    private void OnPhotonJoinRoomFailed() {
        if (isTryToReconnect) {
            isTryToReconnect = false;

            LogoAnimationCanvas.Instance.HideClouds();
            GameController.Instance.CancelGame(false);
            return;
        }

        DebugController.Log("No Room found, create new room");
        CreateNewRoom(new List<PlayerData>());
    }

    /// <summary>
    /// When no random room matches the filter, a fresh room is created.
    /// </summary>
    private void OnPhotonRandomJoinFailed() {
        DebugController.Log("No random Room found, create new room");
        CreateNewRoom(new List<PlayerData>());
    }

    /// <summary>
    /// Clears the switching and active-leave flags before the rest of the join runs as a coroutine.
    /// </summary>
    private void OnJoinedRoom() {
        isSwitchingRoom = false;
        IsActiveLeaveRoom = false;

        StartCoroutine(JoinRoom());
    }

    /// <summary>
    /// The master loads the match scene, stamps the tier and opening server time, opens the room
    /// unless it is private, and fills the room with bots. Other clients read the scene that
    /// automaticallySyncScene loaded. Every client then publishes its properties and announces the
    /// player list.
    /// </summary>
    private IEnumerator JoinRoom() {
        DebugController.Log("### OnJoinedRoom - PhotonNetwork.ServerTimestamp: " + PhotonNetwork.ServerTimestamp);

        if (PhotonNetwork.isMasterClient) {
            if (GameState.Instance.CurrentPlayMode != GameState.PlayMode.Tutorial)
                PhotonNetwork.LoadLevel(CurrentPlayScene.ToString());

            ExitGames.Client.Photon.Hashtable roomHashTable = new ExitGames.Client.Photon.Hashtable();
            // Offline rooms get the standard custom properties here as well.
            if (PhotonNetwork.offlineMode)
                PhotonNetwork.room.SetCustomProperties(GetCustomProperties());

            roomHashTable.Add("MatchMakingTier", Player.Instance.GetMatchMakingTier());
            // The round's clock: TimeController counts the round down from the room's opening.
            roomHashTable.Add("OpenRoomServerTimestamp", PhotonNetwork.ServerTimestamp);
            PhotonNetwork.room.SetCustomProperties(roomHashTable);

            // Rooms created closed and invisible become joinable here, after the opening timestamp
            // is set.
            if (!isPrivateRoom) {
                PhotonNetwork.room.open = true;
                PhotonNetwork.room.visible = true;
            }

            // wait until UnitCreator.Instance is initialized
            if (!TutorialController.Instance.IsInTutorial) {
                // Polls every 0.1 seconds until the loaded scene's UnitCreator exists, so bots are
                // only added once the level is up.
                while (UnitCreator.Instance == null) {
                    yield return new WaitForSeconds(0.1f);
                }
                UnitCreator.Instance.FillRoomWithBots();
            }
        } else {
            UpdateCurrentPlayScene(SceneManager.GetActiveScene().name);
        }

        // Outside the tutorial the match countdown starts and the respawn and reconnect flags end.
        // Inside it, only steps before StepYellowBaseStart start the GUI timer.
        if (!TutorialController.Instance.IsInTutorial) {
            LogoAnimationCanvas.Instance.StartLogoAnimationTimer();
            isJoinRoomAfterRespawn = false;
            isTryToReconnect = false;
        } else if (TutorialController.Instance.IsInTutorial && TutorialController.Instance.CurrentTutorialStep < TutorialController.Step.StepYellowBaseStart) {
            GUIController.Instance.StartLogoAnimationTimer(true);
        }

        SetPlayerPropertiesOnRoomJoined();
        UpdatePlayersInRoom();
    }

    /// <summary>
    /// Maps the three level names to PlayScene; any other name, including the prototype scene, is
    /// only logged and leaves CurrentPlayScene unchanged.
    /// </summary>
    private void UpdateCurrentPlayScene(string newScene) {
        switch (newScene) {
            case "Level_01_VolcanoIsland":
                CurrentPlayScene = PlayScene.Level_01_VolcanoIsland;
                break;
            case "Level_02_MagicForest":
                CurrentPlayScene = PlayScene.Level_02_MagicForest;
                break;
            case "Level_03_ThunderIsland":
                CurrentPlayScene = PlayScene.Level_03_ThunderIsland;
                break;
            default:
                DebugController.Log(newScene + " not defined!");
                break;
        }
    }

    /// <summary>
    /// Only the master frees the departed player's colour slot by emptying the entry that holds its
    /// ID, so a later joiner can take it.
    /// </summary>
    private void OnPhotonPlayerDisconnected(PhotonPlayer player) {
        if (!PhotonNetwork.isMasterClient) return;

        DebugController.Log("### disconnected player: " + player.ID + " - user id: " + player.userId);

        // remove color slot
        if (PhotonNetwork.room == null)
            return;

        JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
        object tmpValueColorSlots;
        PhotonNetwork.room.customProperties.TryGetValue("Slots", out tmpValueColorSlots);
        if (tmpValueColorSlots != null) {
            json = new JSONObject((string)tmpValueColorSlots, -2, false, false);
            if (json.list != null) {
                for (int i = 0; i < json.list.Count; i++) {
                    if (json.list[i].str == player.ID.ToString()) {
                        json.list[i] = JSONObject.StringObject(string.Empty);
                        break;
                    }
                }
                PhotonNetwork.room.customProperties["Slots"] = json.ToString();
                PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
            }
        }
        // Passing false skips the player-list event but still sends the current playtimes.
        UpdatePlayersInRoom(false);
    }

    private void OnPhotonPlayerConnected(PhotonPlayer player) {
        UpdatePlayersInRoom();
    }

    /// <summary>
    /// Raises the player-list event if requested. The master then logs the room and sends its
    /// playtimes to the other clients, so new joiners line up their timers.
    /// </summary>
    private void UpdatePlayersInRoom(bool sendDelegate = true) {
        if (OnUpdatePlayersInRoom != null && sendDelegate)
            OnUpdatePlayersInRoom(PhotonNetwork.playerList);

        if (!PhotonNetwork.isMasterClient) return;

        if (PhotonNetwork.room == null)
            return;

        DebugController.Log(PhotonNetwork.room.ToStringFull());

        SendCurrentPlaytimes();
    }

    private void OnApplicationQuit() {
        DisconnectFromServer();
    }

    /// <summary>
    /// Photon callback after leaving; clears the current leaderboard if one exists.
    /// </summary>
    private void OnLeftRoom() {
        if (LeaderboardController.Instance != null)
            LeaderboardController.Instance.ClearCurrentLeaderboard();
    }

    /// <summary>
    /// Leaves only when in a room and always clears the pending new-room and switching flags.
    /// </summary>
    public void LeaveRoom() {
        if (PhotonNetwork.room != null)
            PhotonNetwork.LeaveRoom();

        IsJoinNewRoom = false;
        isSwitchingRoom = false;
    }

    /// <summary>
    /// Marks the leave as intended and picks a path. Offline it recreates a room locally; online it
    /// leaves and lets OnJoinedLobby join the next room.
    /// </summary>
    public void LeaveAndJoinNewRoom(string newRoomName = "") {
        IsActiveLeaveRoom = true;

        if (string.IsNullOrEmpty(newRoomName) && OnPrepareToConnectToRoom != null)
            OnPrepareToConnectToRoom();

        if (UseOfflineMode)
            StartCoroutine(LeaveAndCreateNewRoomAfterDelay());
        else
            StartCoroutine(LeaveAndJoinNewRoomAfterDelay(newRoomName));
    }

    /// <summary>
    /// Waits 1 second and loads the empty scene, then waits 1 second and leaves, then waits 1
    /// second and creates or joins again with afterRespawn set outside the tutorial.
    /// </summary>
    private IEnumerator LeaveAndCreateNewRoomAfterDelay() {
        yield return new WaitForSeconds(1);
        LoadEmptyScene();

        yield return new WaitForSeconds(1);
        if (PhotonNetwork.room != null)
            PhotonNetwork.LeaveRoom();

        yield return new WaitForSeconds(1);
        JoinOrCreateRoom(null, new List<PlayerData>(), !TutorialController.Instance.IsInTutorial);
    }

    /// <summary>
    /// After 2.5 seconds it loads the empty scene, chooses the next room name and sets
    /// IsJoinNewRoom, then leaves. The join happens in OnJoinedLobby.
    /// </summary>
    private IEnumerator LeaveAndJoinNewRoomAfterDelay(string newRoomName = "") {
        yield return new WaitForSeconds(2.5f);
        LoadEmptyScene();

        // Name order: the override wins. Without a passed name, the current room name plus "_" and
        // its hash code is used, or a fresh name when there is no room. A passed name is used as
        // given.
        if (!string.IsNullOrEmpty(overrideJoinThisRoom)) {
            joinThisNewRoom = overrideJoinThisRoom;
        } else if (string.IsNullOrEmpty(newRoomName)) {
            if (PhotonNetwork.room != null) {
                joinThisNewRoom = PhotonNetwork.room.name + "_" + PhotonNetwork.room.name.GetHashCode();
            } else {
                joinThisNewRoom = CreateRoomName();
            }
        } else {
            joinThisNewRoom = newRoomName;
        }
        isJoinRoomAfterRespawn = true;
        IsJoinNewRoom = true;

        DebugController.Log("####### LeaveAndJoinNewRoomAfterDelay");

        if (PhotonNetwork.room != null)
            PhotonNetwork.LeaveRoom();
    }

    public void DisconnectFromServer() {
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// With no room it gives the normal room size. In an offline non-tutorial room it gives the
    /// size for the player's level. In any other room it gives the room's own maximum.
    /// </summary>
    public int GetMaxPlayerInRoom() {
        if (PhotonNetwork.room == null)
            return Balancing.Instance.MaxPlayersPerRoomCount;

        if (PhotonNetwork.offlineMode && !TutorialController.Instance.IsInTutorial) {
            return Player.Instance.IsLowLevelPlayer() ? Balancing.Instance.MaxLowLevelPlayersPerRoomCount : Balancing.Instance.MaxPlayersPerRoomCount;
        }

        return PhotonNetwork.room.maxPlayers;
    }

    /// <summary>
    /// Makes the local player master client; exposed in the inspector context menu.
    /// </summary>
    [ContextMenu("Set to MasterClient")]
    public void GetMasterClient() {
        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
    }

    /// <summary>
    /// Once any score reaches the winning points times the private factor, the room is hidden; for
    /// example with 100 points and factor 0.8, a score of 80 triggers it.
    /// </summary>
    private void HandleOnLeaderboardChanged(Dictionary<PhotonPlayer, PlayerScore> leaderboard) {
        foreach (PlayerScore playerScore in leaderboard.Values) {
            if (playerScore.Score >= (Balancing.Instance.PointsNeededToWinRound * Balancing.Instance.PointsNeededTillRoundIsSetToPrivateFactor)) {
                SetRoomToPrivateAndJoinNewRoomIfInLobby();
                break;
            }
        }
    }

    /// <summary>
    /// On the lobby screen it starts a leave through the GUI, but only once thanks to
    /// isSwitchingRoom. On any screen it hides the room, so GetRoomInfo and friend checks skip it.
    /// </summary>
    public void SetRoomToPrivateAndJoinNewRoomIfInLobby() {
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Lobby) {
            if (isSwitchingRoom) return;
            isSwitchingRoom = true;

            if (GUIController.Instance != null)
                GUIController.Instance.ActionLeaveBattle();
        }
        if (PhotonNetwork.room != null)
            PhotonNetwork.room.visible = false;
    }

    /// <summary>
    /// After a save loads, player properties are published before the first connect.
    /// </summary>
    private void HandleOnSavegameLoaded() {
        UpdatePlayerProperties();
        ConnectToPhoton();
    }

    private void HandleOnUpgradeFinished(int nationID, int upgradeID) {
        UpdatePlayerProperties();
    }

    private void HandleOnNationChanged(Enums.NationType nationType) {
        UpdatePlayerProperties();
    }

    /// <summary>
    /// Level-ups only republish properties outside a room; inside one, NationLevel was set at join
    /// time.
    /// </summary>
    private void HandleOnNationLevelUp(int level) {
        if (!PhotonNetwork.inRoom)
            UpdatePlayerProperties();
    }

    /// <summary>
    /// Rebuilds the friend lists, then republishes properties when not in a room.
    /// </summary>
    private void HandleOnFriendsLoaded() {
        FilterFriends();

        if (!PhotonNetwork.inRoom)
            UpdatePlayerProperties();
    }

    /// <summary>
    /// Publishes level and nation, plus the Facebook ID and square profile picture URL when user
    /// info is loaded.
    /// </summary>
    private void UpdatePlayerProperties() {
        ExitGames.Client.Photon.Hashtable hashTable = new ExitGames.Client.Photon.Hashtable();
        hashTable.Add("level", (int)Player.Instance.CurrentNation.Level);
        hashTable.Add("nation", Player.Instance.CurrentNation.GetNationType());

        if (SA.Pattern.Singleton<SPFacebook>.Instance.userInfo != null) {
            hashTable.Add("id", SA.Pattern.Singleton<SPFacebook>.Instance.userInfo.Id);
            hashTable.Add("url", SA.Pattern.Singleton<SPFacebook>.Instance.userInfo.GetProfileUrl(FB_ProfileImageSize.square));
        }

        PhotonNetwork.player.SetCustomProperties(hashTable);
        DebugController.Log(PhotonNetwork.player.ToStringFull());
    }

    /// <summary>
    /// Joins the invited room; if none is stored, the null goes down the create or random-join
    /// path.
    /// </summary>
    public void AcceptInvitation() {
        List<PlayerData> playerData = new List<PlayerData>();
        JoinOrCreateRoom(invitedToRoom, playerData);
    }

    public void DeclineInvitation() {
        invitedToRoom = null;
    }

    public RoomInfo GetCurrentRoomInvitation() {
        return invitedToRoom;
    }

    /// <summary>
    /// Copies the online list and, when includeLocalPlayer is false, drops entries whose PlayerID
    /// equals the local Photon player ID as text.
    /// </summary>
    public List<PlayerData> GetOnlineFriends(bool includeLocalPlayer = true) {
        List<PlayerData> returnList = new List<PlayerData>();

        foreach (PlayerData playerData in onlineFriends) {
            if (!includeLocalPlayer) {
                if (playerData.PlayerID == PhotonNetwork.player.ID.ToString())
                    continue;
            }

            returnList.Add(playerData);
        }
        return returnList;
    }

    public List<PlayerData> GetOfflineFriends(bool includeLocalPlayer = true) {
        List<PlayerData> returnList = new List<PlayerData>();

        foreach (PlayerData playerData in offlineFriends) {
            if (!includeLocalPlayer) {
                if (playerData.PlayerID == PhotonNetwork.player.ID.ToString())
                    continue;
            }

            returnList.Add(playerData);
        }
        return returnList;
    }

    public List<PlayerData> GetPlayingFriends(bool includeLocalPlayer = true) {
        List<PlayerData> returnList = new List<PlayerData>();

        foreach (PlayerData playerData in playingFriends) {
            if (!includeLocalPlayer) {
                if (playerData.PlayerID == PhotonNetwork.player.ID.ToString())
                    continue;
            }

            returnList.Add(playerData);
        }
        return returnList;
    }

    /// <summary>
    /// Splits Photon's friend list into playing, online and offline lists and raises
    /// OnFriendListUpdate. An online friend in a room the player cannot enter is marked Playing but
    /// added to no list.
    /// </summary>
    public void FilterFriends() {
        playingFriends.Clear();
        offlineFriends.Clear();
        onlineFriends.Clear();

        List<FriendInfo> tmpFriendList = PhotonNetwork.Friends;

        if (tmpFriendList == null)
            return;

        // Iterates over a copy, so the loop works on a fixed snapshot of PhotonNetwork.Friends.
        List<FriendInfo> tmpFriendListCopy = new List<FriendInfo>();
        tmpFriendListCopy.AddRange(tmpFriendList);

        foreach (FriendInfo friend in tmpFriendListCopy) {
            PlayerData playerData = new PlayerData(friend);

            if (friend.IsOnline) {
                if (friend.IsInRoom) {
                    RoomInfo room = GetRoomInfoByName(friend.Room);

                    if (CanEnterRoom(room)) {
                        playingFriends.Add(playerData);
                    }
                    playerData.PlayerStatus = PlayerStatus.Playing;
                } else {
                    playerData.PlayerStatus = PlayerStatus.Online;
                    onlineFriends.Add(playerData);
                }
            } else {
                offlineFriends.Add(playerData);
            }
        }

        if (OnFriendListUpdate != null)
            OnFriendListUpdate();
    }

    /// <summary>
    /// A null room is never enterable. Otherwise the room must be visible and not full: 7 of 8
    /// players passes, 8 of 8 does not.
    /// </summary>
    private bool CanEnterRoom(RoomInfo roomInfo) {
        if (roomInfo == null)
            return false;

        if (roomInfo.visible && roomInfo.playerCount < roomInfo.maxPlayers) {
            return true;
        }
        return false;
    }

    // return spended time in game since it was created
    public int GetTimeInGame() {
        // Gives -1 before any join; otherwise whole seconds since SetGameJoinedTime, for example
        // joined at 1000 and now 1090 gives 90.
        if (!GameJoinedTime.HasValue)
            return -1;

        System.Nullable<long> timestampNow = Facebook.Unity.Utilities.TotalSeconds(System.DateTime.UtcNow);

        return (int)(timestampNow.Value - GameJoinedTime.Value);
    }

    /// <summary>
    /// Reports false offline or without a PhotonView; otherwise it compares the current ping with
    /// highPingValue.
    /// </summary>
    public bool IsConnectionLatencyHigh {
        get {
            if (photonView == null || UseOfflineMode)
                return false;

            return PhotonNetwork.GetPing() >= highPingValue;
        }
    }

    /// <summary>
    /// Inverse of the smoothed frame time; before the first Update the time is 0 and this gives
    /// infinity.
    /// </summary>
    public float Fps {
        get { return 1.0f / FpsDeltaTime; }
    }

    public float FpsDeltaTime { get; private set; }

    /// <summary>
    /// Each frame moves the average 10% toward the latest delta: from 0.02 with a 0.05 frame it
    /// becomes 0.023, about 43 FPS.
    /// </summary>
    private void Update() {
        // a) Weighted average method
        FpsDeltaTime += (Time.deltaTime - FpsDeltaTime) * 0.1f;
    }

    /// <summary>
    /// With the default 20, any smoothed frame time of 0.05 seconds or more counts as low.
    /// </summary>
    public bool IsLowFps() {
        return Fps <= lowFpsValue;
    }

    /// <summary>
    /// Sends to all, so GameStarted also runs on this client.
    /// </summary>
    public void SendGameStartedRpc() {
        if (photonView != null)
            PhotonNetwork.RPC(photonView, "GameStarted", PhotonTargets.All, false);
    }

    /// <summary>
    /// Marks the game as running on each client that receives the RPC and raises OnMatchStated.
    /// </summary>
    [PunRPC]
    void GameStarted() {
        TimeController.Instance.IsGameRunning = true;

        if (OnMatchStated != null)
            OnMatchStated();
    }

    /// <summary>
    /// Sends human, bot and total playtime to the other clients, and only warns when there is no
    /// TimeController.
    /// </summary>
    void SendCurrentPlaytimes()
    {
        if(TimeController.Instance == null) {
            DebugController.LogWarning("Unable to send 'CurrentPlaytimes' after OnRoomJoined() - TimeController.Instance is null!");
            return;
        }

        PhotonNetwork.RPC(photonView, "OnCurrentPlaytimesReceived", PhotonTargets.Others, false, 
            TimeController.Instance.AccumulatedPlaytimeHumans, TimeController.Instance.AccumulatedPlayTimeBots, TimeController.Instance.Playtime);
    }

    /// <summary>
    /// Applies a sender's playtimes to the local TimeController, if one exists.
    /// </summary>
    [PunRPC]
    void OnCurrentPlaytimesReceived(float accPlaytimeHumans, float accPlaytimeBots, float playtime)
    {
        if(TimeController.Instance != null)
            TimeController.Instance.UpdateCurrentPlaytimes(accPlaytimeHumans, accPlaytimeBots, playtime);
    }

    #endregion
}
