using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using GameServer;
using JalraRia;
using JalraRia.SwarmLogic;
using UnityEngine;

/// <summary>
/// The game's client of its backend server: registers the player, updates his data, and sends
/// and fetches league, competition, share invite and finished offer data. Every answer arrives
/// one frame after the request, as a reply over the network would, and is handed on to the
/// events below or to the controller it belongs to (LeagueController, OfferController). Nothing
/// is sent while Balancing switches the backend off.
/// </summary>
public class ServerCommunicationController : MonoBehaviour
{
    public delegate void OnPlayerRegisteredHandler(string playerId);
    public delegate void OnPlayerRegisteredFailedHandler(bool isBackendServerOnline);
    public delegate void OnPlayerUpdatedHandler();
    public delegate void OnPlayerUpdateFailedHandler();

    public static event OnPlayerRegisteredHandler OnPlayerRegistered;
    /// <summary>
    /// isBackendServerOnline is false when the server could not be reached (or is switched off),
    /// true when it refused the registration, e.g. for a name already taken.
    /// </summary>
    public static event OnPlayerRegisteredFailedHandler OnPlayerRegisteredFailed;
    public static event OnPlayerUpdatedHandler OnPlayerUpdated;
    public static event OnPlayerUpdateFailedHandler OnPlayerUpdateFailed;

    /// <summary>
    /// Set in Awake; the last instance to wake wins.
    /// </summary>
    public static ServerCommunicationController Instance;

    private bool isRegisteredOnServer;
    private string email = string.Empty;

    public bool IsRegisteredOnServer
    {
        get { return isRegisteredOnServer; }
    }

    #region Save / Load

    /// <summary>
    /// Writes the registration state to ObscuredPrefs and returns it as JSON.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject json = new JSONObject();

        ObscuredPrefs.SetInt("IsRegisteredOnServer", isRegisteredOnServer ? 1 : 0);
        json.AddField("IsRegisteredOnServer", isRegisteredOnServer);

        ObscuredPrefs.SetString("ServerEmail", email);
        json.AddField("Email", email);

        return json;
    }

    /// <summary>
    /// With no JSON the values come from ObscuredPrefs; missing fields keep the current values.
    /// </summary>
    public void LoadValues(JSONObject json = null)
    {
        if (json == null)
        {
            isRegisteredOnServer = ObscuredPrefs.GetInt("IsRegisteredOnServer", isRegisteredOnServer ? 1 : 0) != 0;
            email = ObscuredPrefs.GetString("ServerEmail", email);
            return;
        }

        json.GetField(out isRegisteredOnServer, "IsRegisteredOnServer", isRegisteredOnServer);
        json.GetField(out email, "Email", email);
    }

    #endregion

    #region Player

    /// <summary>
    /// Registers the player under this name; on success the server's id becomes
    /// GameState.UserIdFromServer and the name the player's name.
    /// </summary>
    public void Register(string playerName)
    {
        string deviceId = GameState.Instance != null ? GameState.Instance.DeviceId : string.Empty;
        string language = GetLanguage();
        int level = GetPlayerLevel();
        int prestigeLevel = GetPrestigeLevel();
        string facebookId = GetFacebookId();

        SendRequest("Register",
            server => server.Register(deviceId, playerName, language, level, prestigeLevel, facebookId),
            json =>
            {
                string playerId;
                json.GetField(out playerId, "id", string.Empty);
                isRegisteredOnServer = true;
                GameState.Instance.UserIdFromServer = playerId;
                Player.Instance.PlayerName = playerName;
                SaveValues();

                if (OnPlayerRegistered != null)
                {
                    OnPlayerRegistered(playerId);
                }
            },
            response =>
            {
                if (OnPlayerRegisteredFailed != null)
                {
                    OnPlayerRegisteredFailed(response.IsReachable);
                }
            });
    }

    /// <summary>
    /// Sends the player's data (language, level ...) again; a non-empty name renames the player.
    /// A player not yet registered is registered under the name instead; without a name there is
    /// nothing to send for him.
    /// </summary>
    public void UpdateUser(string playerName)
    {
        if (!isRegisteredOnServer)
        {
            if (!string.IsNullOrEmpty(playerName))
            {
                Register(playerName);
            }
            return;
        }

        string userId = GetUserId();
        string language = GetLanguage();
        int level = GetPlayerLevel();
        int prestigeLevel = GetPrestigeLevel();
        string facebookId = GetFacebookId();

        SendRequest("UpdateUser",
            server => server.UpdateUser(userId, playerName, language, level, prestigeLevel, facebookId),
            json =>
            {
                if (!string.IsNullOrEmpty(playerName))
                {
                    Player.Instance.PlayerName = playerName;
                }

                if (OnPlayerUpdated != null)
                {
                    OnPlayerUpdated();
                }
            },
            response =>
            {
                if (OnPlayerUpdateFailed != null)
                {
                    OnPlayerUpdateFailed();
                }
            });
    }

    public void UpdateUserEmail(string newEmail)
    {
        if (!CheckRegistered("UpdateUserEmail"))
        {
            return;
        }

        string userId = GetUserId();
        SendRequest("UpdateUserEmail",
            server => server.UpdateUserEmail(userId, newEmail),
            json =>
            {
                email = newEmail;
            },
            null);
    }

    #endregion

    #region League

    /// <summary>
    /// The teams' member counts and scores go to LeagueController.ParseTeams. When the server
    /// cannot answer, the listeners are told with no changes, so they show the teams they have.
    /// </summary>
    public void GetLeagueTeams()
    {
        int seasonId = GetLeagueSeasonId();
        SendRequest("GetLeagueTeams",
            server => server.GetLeagueTeams(seasonId),
            json => LeagueController.ParseTeams(json),
            response => LeagueController.ParseTeams(new JSONObject("{\"teams\":[]}")));
    }

    /// <summary>
    /// The best players of the player's team, with his own score and rank, go to
    /// LeagueController.ParseLeagueTeamTopPlayers.
    /// </summary>
    public void GetLeagueTeamTopPlayer()
    {
        if (!CheckRegistered("GetLeagueTeamTopPlayer"))
        {
            return;
        }

        string userId = GetUserId();
        int seasonId = GetLeagueSeasonId();
        SendRequest("GetLeagueTeamTopPlayer",
            server => server.GetLeagueTeamTopPlayers(userId, seasonId),
            json => LeagueController.ParseLeagueTeamTopPlayers(json),
            null);
    }

    /// <summary>
    /// Asks to join the team of LeagueController.LeagueJoinRequestedTeamId and reports the
    /// result to LeagueController.ReportTeamJoinResult: the team's id when joined, -1 when the
    /// server refused (e.g. a full team) or could not be reached.
    /// </summary>
    public void UpdateLeagueTeam()
    {
        int teamId = LeagueController.LeagueJoinRequestedTeamId;
        if (teamId == -1)
        {
            DebugController.LogWarning("ServerCommunicationController.UpdateLeagueTeam: no team requested");
            return;
        }

        string userId = isRegisteredOnServer ? GetUserId() : string.Empty;
        int seasonId = GetLeagueSeasonId();
        SendRequest("UpdateLeagueTeam",
            server => server.JoinLeagueTeam(userId, seasonId, teamId),
            json =>
            {
                int joinedTeamId;
                json.GetField(out joinedTeamId, "team_id", -1);
                LeagueController.ReportTeamJoinResult(joinedTeamId);
            },
            response => LeagueController.ReportTeamJoinResult(-1));
    }

    /// <summary>
    /// After a match of the playing league, the match's points are added to the player's score
    /// in his team; his new total goes to LeagueController.ParseScoreResponse.
    /// </summary>
    public void UpdateUserLeagueScore()
    {
        if (!LeagueController.CanShowLeagueObjects())
        {
            return;
        }

        SendLeagueScore("UpdateUserLeagueScore", (int)GameController.Instance.GamePoints);
    }

    /// <summary>
    /// Adds the single player league's points (a delta) to the player's score in his team.
    /// </summary>
    public void UpdateSinglePlayerLeagueScore(int scoreToAdd)
    {
        SendLeagueScore("UpdateSinglePlayerLeagueScore", scoreToAdd);
    }

    private void SendLeagueScore(string requestName, int points)
    {
        if (!CheckRegistered(requestName))
        {
            return;
        }

        string userId = GetUserId();
        int seasonId = GetLeagueSeasonId();
        SendRequest(requestName,
            server => server.AddLeagueScore(userId, seasonId, points),
            json => LeagueController.ParseScoreResponse(json),
            null);
    }

    #endregion

    #region Competition, share invites, offers

    /// <summary>
    /// Enters the competition under the hashtag with the score reached and the minutes it took.
    /// </summary>
    public void EnterCompetition(string hashtag, int score, int minutes)
    {
        if (!CheckRegistered("EnterCompetition"))
        {
            return;
        }

        string userId = GetUserId();
        SendRequest("EnterCompetition",
            server => server.EnterCompetition(userId, hashtag, score, minutes),
            json => DebugController.Log("Entered competition " + hashtag + " with score " + score),
            null);
    }

    /// <summary>
    /// The player came in through a share link: referrerCode is the inviting player's id (the
    /// link ends with it). The server rewards the inviting player with a finished offer.
    /// </summary>
    public void AcceptShareInvite(string referrerCode, string network)
    {
        if (!CheckRegistered("AcceptShareInvite"))
        {
            return;
        }

        string userId = GetUserId();
        SendRequest("AcceptShareInvite",
            server => server.AcceptShareInvite(userId, referrerCode, network),
            json => DebugController.Log("Accepted share invite of " + referrerCode + " (" + network + ")"),
            null);
    }

    /// <summary>
    /// The offers finished on the server side (rewarded invites ...) go to
    /// OfferController.ReceivedFinishedOffers, which pays them out.
    /// </summary>
    public void GetFinishedOffers()
    {
        if (!CheckRegistered("GetFinishedOffers"))
        {
            return;
        }

        string userId = GetUserId();
        SendRequest("GetFinishedOffers",
            server => server.GetFinishedOffers(userId),
            json =>
            {
                if (OfferController.Instance != null)
                {
                    OfferController.Instance.ReceivedFinishedOffers(json);
                }
            },
            null);
    }

    #endregion

    #region Unity methods

    private void Awake()
    {
        Instance = this;
        // Known from the start: SaveController loads GameState first, whose saved-device-id
        // event asks AdjustIoController whether the player is registered.
        LoadValues();
    }

    private void OnEnable()
    {
        Balancing.OnBalancingUpdated += HandleOnBalancingUpdated;
    }

    private void OnDisable()
    {
        Balancing.OnBalancingUpdated -= HandleOnBalancingUpdated;
    }

    private void Start()
    {
        HandleOnBalancingUpdated();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The backend runs on the same balancing values as the game: the team size and the reward
    /// of each accepted invite (gold, gems or globes, as the offers name them).
    /// </summary>
    private void HandleOnBalancingUpdated()
    {
        if (Balancing.Instance == null)
        {
            return;
        }

        BackendServer server = BackendServer.Instance;
        server.MaxLeagueTeamSize = Balancing.Instance.MaxLeagueTeamSize;
        server.InviteRewards = new List<KeyValuePair<string, int>>();
        if (Balancing.Instance.LeagueInviteRewards == null)
        {
            return;
        }

        foreach (Reward reward in Balancing.Instance.LeagueInviteRewards)
        {
            string currency = GetOfferCurrency(reward.GetRewardType());
            if (currency != null)
            {
                server.InviteRewards.Add(new KeyValuePair<string, int>(currency, reward.GetRewardValue()));
            }
        }
    }

    private static string GetOfferCurrency(RewardType rewardType)
    {
        switch (rewardType)
        {
            case RewardType.Gold:
                return "gold";
            case RewardType.Rubies:
                return "gems";
            case RewardType.Globes:
                return "globes";
            default:
                return null;
        }
    }

    /// <summary>
    /// Sends the request and hands the answer on one frame later: the body to onSuccess, a
    /// refusal or an unreachable server to onFailure (logged when there is none).
    /// </summary>
    private void SendRequest(string requestName, Func<BackendServer, ServerResponse> request, Action<JSONObject> onSuccess, Action<ServerResponse> onFailure)
    {
        StartCoroutine(SendRequestTask(requestName, request, onSuccess, onFailure));
    }

    private IEnumerator SendRequestTask(string requestName, Func<BackendServer, ServerResponse> request, Action<JSONObject> onSuccess, Action<ServerResponse> onFailure)
    {
        yield return null;

        ServerResponse response = IsBackendServerOnline() ? request(BackendServer.Instance) : ServerResponse.Unreachable();
        if (response.Success)
        {
            onSuccess(new JSONObject(response.Json));
            yield break;
        }

        DebugController.LogWarning("Server request " + requestName + " failed: " + response.Error);
        if (onFailure != null)
        {
            onFailure(response);
        }
    }

    private bool CheckRegistered(string requestName)
    {
        if (!isRegisteredOnServer)
        {
            DebugController.LogWarning("Server request " + requestName + " skipped: player not registered on the server");
        }
        return isRegisteredOnServer;
    }

    private static bool IsBackendServerOnline()
    {
        return Balancing.Instance != null && Balancing.Instance.isBackendServerOnline;
    }

    private static string GetUserId()
    {
        return GameState.Instance != null ? GameState.Instance.UserIdFromServer : string.Empty;
    }

    private static int GetLeagueSeasonId()
    {
        return Balancing.Instance != null ? Balancing.Instance.LeagueSeasonId : 0;
    }

    private static string GetLanguage()
    {
        return I2.Loc.LocalizationManager.CurrentLanguage;
    }

    private static int GetPlayerLevel()
    {
        return (int)Level.PlayerLevel;
    }

    private static int GetPrestigeLevel()
    {
        return (int)Level.PrestigeLevel;
    }

    private static string GetFacebookId()
    {
        return FacebookController.Instance != null ? FacebookController.Instance.FacebookID : string.Empty;
    }

    #endregion
}
