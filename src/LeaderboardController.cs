/*
 * Keeps the match leaderboard: a dictionary from each PhotonPlayer (real players and locally
 * created bot players) to its PlayerScore, shared by every method here. Score changes go out as
 * Photon RPCs to all clients, and each client applies them in OnPlayerScore or OnBotScore. Each
 * applied update raises OnLeaderboardChanged, checks whether the leader has crossed the next
 * announcement threshold, and checks whether anyone has reached the points needed to win. The
 * round ends either there or through TimeIsUp. Either way, OnPlayerWonRound records the winner,
 * awards XP and raises OnRoundFinished. Once isRoundFinished is set, score, kill and death values
 * stop changing until a GameController restart clears the board.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LeaderboardController : Photon.MonoBehaviour
{
    #region Leaderboard arguments

    public delegate void OnLeaderboardChangedHandler(Dictionary<PhotonPlayer, PlayerScore> leaderboard);

    public static event OnLeaderboardChangedHandler OnLeaderboardChanged;

    public delegate void OnPlayerPointsChangedHandler(PointIncreaseSource source, int points);

    public static event OnPlayerPointsChangedHandler OnPlayerPointsChanged;

    public enum PointIncreaseSource
    {
        Mercenary = 0,
        RangeAttack = 1,
        MeleeAttack = 2,
        EnemyKilled = 3,
        TerrorGoatAttack = 4,
        LiveMission = 5
    }

    public delegate void OnRoundFinishedHandler(PhotonPlayer playerWhoWon);

    public static event OnRoundFinishedHandler OnRoundFinished;

    public delegate void OnAnnoucementHandler(string playerName, int score);

    public static event OnAnnoucementHandler OnAnnouncement;

    #endregion

    #region Public Vars

    /// <summary>
    /// Set in Awake to the most recently awoken instance.
    /// </summary>
    public static LeaderboardController Instance;

    /// <summary>
    /// True after OnPlayerWonRound when the winner's userId equals the local player's userId.
    /// </summary>
    public bool HasPlayerWonRound;

    #endregion

    #region Private Vars

    /// <summary>
    /// Once set, score, kill and death values are frozen and the announcement and match-end checks
    /// return early; HandleOnRestart clears it.
    /// </summary>
    private bool isRoundFinished;
    /// <summary>
    /// Ascending-checked list of score thresholds from Balancing; stays null until balancing data
    /// arrives, and announcements are skipped while it is null.
    /// </summary>
    private int[] scoreAnnoucement;
    /// <summary>
    /// Next threshold the leader must reach to be announced; 500 applies until balancing data
    /// replaces it with the first threshold.
    /// </summary>
    private int lastScoreAnnouncement = 500;
    /// <summary>
    /// OnEnable replaces this with a new dictionary, so a reference taken earlier from
    /// GetCurrentLeaderboard will not see later changes.
    /// </summary>
    private Dictionary<PhotonPlayer, PlayerScore> currentLeaderboard = new Dictionary<PhotonPlayer, PlayerScore>();

    #endregion

    #region Public Methods

    /// <summary>
    /// Bots are matched by PhotonPlayer name. Breaking right after Remove keeps the enumeration
    /// from continuing over a modified dictionary.
    /// </summary>
    public void RemoveBot(string botName)
    {
        if (isRoundFinished)
        {
            return;
        }

        //Remove inactive Ai Bots
        foreach (var entry in currentLeaderboard)
        {
            if (entry.Key.name == botName)
            {
                currentLeaderboard.Remove(entry.Key);
                break;
            }
        }

        UpdateLeaderboard();
    }

    /// <summary>
    /// Counts entries ahead of the target in descending score order. Example: A 300, B 500, C 100,
    /// looking for A: B does not match (rank 2), then A matches, so the result is 2. When no entry
    /// matches, the result is the entry count plus one. Bots are matched by name, players by
    /// userId.
    /// </summary>
    public int CalcCurrentPlayerRank(string photonUser, bool isBot = false)
    {
        //sort the list by score. Look for the entry with player name as key
        var orderedByScore = from pair in currentLeaderboard
                             orderby pair.Value.Score descending
                             select pair;
        var playerRank = 1;
        foreach (var gmo in orderedByScore)
        {
            if (isBot)
            {
                if (gmo.Key.name == photonUser)
                {
                    break;
                }
            }
            else
            {
                if (gmo.Key.userId == photonUser)
                {
                    break;
                }
            }

            playerRank++;
        }

        return playerRank;
    }

    public int CalcCurrentPlayerRank()
    {
        return CalcCurrentPlayerRank(PhotonNetwork.player.userId);
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so callers see and can alter the shared state.
    /// </summary>
    public Dictionary<PhotonPlayer, PlayerScore> GetCurrentLeaderboard()
    {
        return currentLeaderboard;
    }

    public void ClearCurrentLeaderboard()
    {
        if (currentLeaderboard != null)
        {
            currentLeaderboard.Clear();
        }
    }

    /// <summary>
    /// Builds the new absolute totals from the player's current entry plus the deltas and sends
    /// them out. With no matching userId the deltas start from zero. The totals are cast to short
    /// and byte for the RPC payload, so they must fit those ranges.
    /// </summary>
    public void AddScoreToPlayer(int swarmGroupId, string playerID, int score, int kill = 0, int death = 0, byte status = 0, PointIncreaseSource source = PointIncreaseSource.Mercenary)
    {
        int currentPlayerPoints = 0;
        byte currentPlayerKills = 0;
        byte currentPlayerDeaths = 0;

        foreach (var entry in currentLeaderboard)
        {
            if (entry.Key.userId == playerID)
            {
                currentPlayerPoints = entry.Value.Score;
                currentPlayerKills = entry.Value.Kills;
                currentPlayerDeaths = entry.Value.Deaths;
            }
        }

        SendPlayerScore(swarmGroupId, playerID, (short)(currentPlayerPoints + score), (byte)(currentPlayerKills + kill), (byte)(currentPlayerDeaths + death), status, source);
    }

    /// <summary>
    /// Same as AddScoreToPlayer, but bots are looked up by name, and the point source is not
    /// forwarded to SendBotScore.
    /// </summary>
    public void AddScoreToBot(int swarmGroupId, string botName, int botScore, int kill = 0, int death = 0, byte status = 0, PointIncreaseSource source = PointIncreaseSource.Mercenary)
    {
        int currentPlayerPoints = 0;
        byte currentPlayerKills = 0;
        byte currentPlayerDeaths = 0;
        foreach (var entry in currentLeaderboard)
        {
            if (entry.Key.name == botName)
            {
                currentPlayerPoints = entry.Value.Score;
                currentPlayerKills = entry.Value.Kills;
                currentPlayerDeaths = entry.Value.Deaths;
            }
        }

        SendBotScore(swarmGroupId, botName, (short)(currentPlayerPoints + botScore), (byte)(currentPlayerKills + kill), (byte)(currentPlayerDeaths + death), status);
    }

    /// <summary>
    /// Skipped entirely when the connection is lost. Because the comparison is &gt;= starting at 0,
    /// ties go to the entry enumerated last, and the local player wins only when the board is
    /// empty.
    /// </summary>
    public void TimeIsUp()
    {
        if (NetworkController.Instance.IsConnectionLost)
        {
            return;
        }

        int highestScore = 0;
        PhotonPlayer playerWhoWon = PhotonNetwork.player;

        foreach (var entry in currentLeaderboard)
        {
            if (entry.Value.Score >= highestScore)
            {
                highestScore = entry.Value.Score;
                playerWhoWon = entry.Key;
            }
        }

        // Closing and hiding the room keeps new players from joining a finished match.
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.room.open = false;
            PhotonNetwork.room.visible = false;
        }

        OnPlayerWonRound(playerWhoWon);
        isRoundFinished = true;
    }

    /// <summary>
    /// First reads the local player's score, or 0 if the local player has no entry. Then it returns
    /// true if any entry whose actor ID is not in the current player list, such as a bot or a
    /// player who left, has a strictly higher score.
    /// </summary>
    public bool DidAiWonMatch()
    {
        int playerScore = 0;
        foreach (var entry in GetCurrentLeaderboard())
        {
            if (entry.Key.ID == PhotonNetwork.player.ID)
            {
                playerScore = entry.Value.Score;
                break;
            }
        }

        bool result = false;
        foreach (var entry in GetCurrentLeaderboard())
        {
            bool didNotLeave = false;
            foreach (var player in PhotonNetwork.playerList)
            {
                if (player.ID == entry.Key.ID)
                {
                    didNotLeave = true;
                    break;
                }
            }

            if (!didNotLeave && entry.Value.Score > playerScore)
            {
                result = true;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the name of the first entry with that swarm group, or "unknown" when none matches.
    /// </summary>
    public string GetPlayerName(int swarmGroupId)
    {
        foreach (var entry in currentLeaderboard)
        {
            if (entry.Value.SwarmGroupID == swarmGroupId)
            {
                return entry.Key.name;
            }
        }

        return "unknown";
    }

    #endregion

    #region Private Methods

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        // Starts each enable with an empty board before subscribing to restart and balancing
        // events; OnDisable unsubscribes the same two handlers.
        currentLeaderboard = new Dictionary<PhotonPlayer, PlayerScore>();
        GameController.OnRestart += HandleOnRestart;
        Balancing.OnBalancingUpdated += HandleOnBalancingUpdated;
    }

    private void OnDisable()
    {
        GameController.OnRestart -= HandleOnRestart;
        Balancing.OnBalancingUpdated -= HandleOnBalancingUpdated;
    }

    /// <summary>
    /// Expects PointsAnnouncement to hold at least one entry, and restarts announcements from its
    /// first threshold.
    /// </summary>
    private void HandleOnBalancingUpdated()
    {
        scoreAnnoucement = Balancing.Instance.PointsAnnouncement;
        lastScoreAnnouncement = scoreAnnoucement[0];
    }

    /// <summary>
    /// Resets the finished flag and the announcement progress before clearing scores, so the next
    /// round starts from scratch.
    /// </summary>
    private void HandleOnRestart()
    {
        isRoundFinished = false;
        if (scoreAnnoucement != null)
        {
            lastScoreAnnouncement = scoreAnnoucement[0];
        }

        currentLeaderboard.Clear();
    }

    /// <summary>
    /// Players are identified on the wire by the hash of their userId. OnPlayerScore compares
    /// against the same hash, or against the actor ID for players without a userId.
    /// </summary>
    private void SendPlayerScore(int swarmGroupId, string playerId, short playerScore, byte kills, byte deaths, byte status, PointIncreaseSource source)
    {
        string userID = playerId;
        if (string.IsNullOrEmpty(userID))
        {
            userID = Helpers.GetUniqueID();
        }

        PhotonNetwork.RPC(photonView, "OnPlayerScore", PhotonTargets.All, false, new object[] { swarmGroupId, userID.GetHashCode(), playerScore, kills, deaths, status, (byte)source });
    }

    /// <summary>
    /// The bot name is converted to its enum value and sent as a byte. OnBotScore turns it back
    /// into a name, so the name must parse in the enum that matches the current play mode.
    /// </summary>
    private void SendBotScore(int swarmGroupId, string botName, short botScore, byte kills, byte deaths, byte status)
    {
        if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
        {
            byte id = (byte)(BotData.TrainingBotPlayers)System.Enum.Parse(typeof(BotData.TrainingBotPlayers), botName);
            PhotonNetwork.RPC(photonView, "OnBotScore", PhotonTargets.All, false, new object[] { swarmGroupId, id, botScore, kills, deaths, status });
        }
        else
        {
            byte id = (byte)(BotData.BotPlayers)System.Enum.Parse(typeof(BotData.BotPlayers), botName);
            PhotonNetwork.RPC(photonView, "OnBotScore", PhotonTargets.All, false, new object[] { swarmGroupId, id, botScore, kills, deaths, status });
        }
    }

    /// <summary>
    /// Runs on every client. It updates or creates the bot's entry keyed by name, notifies
    /// listeners, then runs the announcement and match-end checks.
    /// </summary>
    [PunRPC]
    private void OnBotScore(int swarmGroupId, byte botID, short botScore, byte kills, byte deaths, byte status)
    {
        string botName = string.Empty;

        if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
        {
            botName = ((BotData.TrainingBotPlayers)botID).ToString();
        }
        else
        {
            botName = ((BotData.BotPlayers)botID).ToString();
        }

        var foundEntry = false;

        foreach (var entry in currentLeaderboard)
        {
            if (entry.Key.name == botName)
            {
                // After the round ends, only status and swarm group are still updated, which keeps
                // the final standings fixed.
                if (!isRoundFinished)
                {
                    currentLeaderboard[entry.Key].Score = botScore;
                    currentLeaderboard[entry.Key].Kills = kills;
                    currentLeaderboard[entry.Key].Deaths = deaths;
                }

                currentLeaderboard[entry.Key].Status = status;
                currentLeaderboard[entry.Key].SwarmGroupID = swarmGroupId;
                foundEntry = true;
                break;
            }
        }

        if (!foundEntry)
        {
            // Bots have no network player, so a local PhotonPlayer key is built from the name and
            // added with the bot flag set on its score.
            PhotonPlayer botPlayer = new PhotonPlayer(true, (botName.GetHashCode() + 1000), botName);
            currentLeaderboard.Add(botPlayer, new PlayerScore(botScore, kills, deaths, status, swarmGroupId, true));
        }

        if (OnLeaderboardChanged != null)
        {
            OnLeaderboardChanged(currentLeaderboard);
        }

        CheckForAnnouncement();
        EvaluateMatchEnd();
    }

    /// <summary>
    /// Finds the network player whose userId hash, or actor ID if the userId is empty, equals
    /// playerId. Later updates to an existing entry are ignored when playerScore is 0, but a new
    /// entry is always added.
    /// </summary>
    [PunRPC]
    private void OnPlayerScore(int swarmGroupId, int playerId, short playerScore, byte kills, byte deaths, byte status, byte source = 2)
    {
        foreach (var photonPlayer in PhotonNetwork.playerList)
        {
            var photonPlayerId = 0;
            if (string.IsNullOrEmpty(photonPlayer.userId))
            {
                photonPlayerId = photonPlayer.ID;
            }
            else
            {
                photonPlayerId = photonPlayer.userId.GetHashCode();
            }

            if (photonPlayerId == playerId)
            {
                var scoreDifference = 0;

                //add score
                if (currentLeaderboard.ContainsKey(photonPlayer))
                {
                    if (playerScore != 0)
                    {
                        // Example: stored 120, incoming 150 gives a difference of 30, which is
                        // reported to OnPlayerPointsChanged together with the source.
                        scoreDifference = playerScore - currentLeaderboard[photonPlayer].Score;
                        if (!isRoundFinished)
                        {
                            currentLeaderboard[photonPlayer].Score = playerScore;
                            currentLeaderboard[photonPlayer].Kills = kills;
                            currentLeaderboard[photonPlayer].Deaths = deaths;
                        }

                        currentLeaderboard[photonPlayer].Status = status;
                        currentLeaderboard[photonPlayer].SwarmGroupID = swarmGroupId;
                    }
                }
                else
                {
                    currentLeaderboard.Add(photonPlayer, new PlayerScore(playerScore, kills, deaths, status, swarmGroupId));
                    scoreDifference = playerScore;
                }

                //update score for specific player
                if (GameController.Instance != null)
                {
                    // Only the local player's entry drives GamePoints, the displayed rank and the
                    // points-changed event.
                    if (PhotonNetwork.player.userId == photonPlayer.userId)
                    {
                        if (playerScore != 0)
                        {
                            GameController.Instance.GamePoints = (uint)Mathf.Max(0, playerScore);
                        }

                        GameController.Instance.SetPlayerRank(CalcCurrentPlayerRank());

                        if (OnPlayerPointsChanged != null)
                        {
                            OnPlayerPointsChanged((PointIncreaseSource)source, scoreDifference);
                        }
                    }
                }
            }
        }

        if (OnLeaderboardChanged != null)
        {
            OnLeaderboardChanged(currentLeaderboard);
        }

        CheckForAnnouncement();
        EvaluateMatchEnd();
    }

    /// <summary>
    /// Finds the entry with the highest positive score. If it reaches lastScoreAnnouncement, the
    /// leader is announced and the threshold moves up.
    /// </summary>
    void CheckForAnnouncement()
    {
        if (isRoundFinished)
        {
            return;
        }

        //check who is leader
        int maxevaluation = 0;
        PhotonPlayer leader = null;
        foreach (var entry in currentLeaderboard)
        {
            if (entry.Value == null || entry.Key == null)
            {
            }
            else
            {
                if (entry.Value.Score > maxevaluation)
                {
                    maxevaluation = entry.Value.Score;
                    leader = entry.Key;
                }
            }
        }

        if (scoreAnnoucement == null)
        {
            return;
        }

        if (maxevaluation >= lastScoreAnnouncement)
        {
            if (leader != null)
            {
                if (OnAnnouncement != null)
                {
                    OnAnnouncement(leader.name, lastScoreAnnouncement);
                }

                // Advances to the first threshold larger than the one just announced. Example:
                // thresholds {500, 1000, 1500}, last 500, leader at 620: 500 is announced and last
                // becomes 1000.
                for (int i = 0; i < scoreAnnoucement.Length; i++)
                {
                    if (scoreAnnoucement[i] > lastScoreAnnouncement)
                    {
                        lastScoreAnnouncement = scoreAnnoucement[i];
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first loop only detects that some entry reached PointsNeededToWinRound. The second loop
    /// picks the highest such score; with strict &gt;, the first entry enumerated wins a tie.
    /// </summary>
    void EvaluateMatchEnd()
    {
        if (isRoundFinished)
        {
            return;
        }

        foreach (var entry in currentLeaderboard)
        {
            if (entry.Value.Score >= Balancing.Instance.PointsNeededToWinRound)
            {
                isRoundFinished = true;
                break;
            }
        }

        if (isRoundFinished)
        {
            //find player who has won
            int maxevaluation = 0;
            PhotonPlayer playerWhoWon = null;
            foreach (var entry in currentLeaderboard)
            {
                if (entry.Value.Score >= Balancing.Instance.PointsNeededToWinRound && entry.Value.Score > maxevaluation)
                {
                    maxevaluation = entry.Value.Score;
                    playerWhoWon = entry.Key;
                }
            }

            if (playerWhoWon != null)
            {
                OnPlayerWonRound(playerWhoWon);
            }
        }
    }

    /// <summary>
    /// Sets the finished flag, records the player of the match, reports a combat mission step and
    /// awards XP. OnRoundFinished is raised last, so listeners see the final state.
    /// </summary>
    private void OnPlayerWonRound(PhotonPlayer photonPlayer)
    {
        isRoundFinished = true;
        GameController.Instance.PlayerOfTheMatch = photonPlayer;

        MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.Combat, 1);

        HasPlayerWonRound = photonPlayer.userId == PhotonNetwork.player.userId;
        if (HasPlayerWonRound)
        {
            // In both branches XP is computed for the local player's rank. Passing the winner's
            // userId here only adds the win bonus when the local player is the winner.
            CalcXpForMatch(photonPlayer.userId);

            MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.Combat, 1);
        }
        else
        {
            CalcXpForMatch(PhotonNetwork.player.userId);
        }

        if (OnRoundFinished != null)
        {
            OnRoundFinished(photonPlayer);
        }
    }

    /// <summary>
    /// A player reconnecting with a known userId gets their old entry moved under the new
    /// PhotonPlayer object, then broadcast through the score RPC. Returning right after the re-key
    /// keeps the enumeration from continuing over the changed dictionary.
    /// </summary>
    private void OnPhotonPlayerConnected(PhotonPlayer photonPlayer)
    {
        foreach (var entry in currentLeaderboard)
        {
            if (entry.Key.userId != photonPlayer.userId)
            {
            }
            else
            {
                var tmpValue = entry.Value;
                currentLeaderboard.Remove(entry.Key);
                currentLeaderboard.Add(photonPlayer, tmpValue);
                AddScoreToPlayer(-1, photonPlayer.userId, 0, tmpValue.Kills, tmpValue.Deaths, 0, PointIncreaseSource.Mercenary);
                UpdateLeaderboard();
                return;
            }
        }

        // A player not on the board is added only on this client, by calling the RPC handler
        // directly with zero values rather than sending an RPC.
        OnPlayerScore(-1, string.IsNullOrEmpty(photonPlayer.userId) ? photonPlayer.ID : photonPlayer.userId.GetHashCode(), 0, 0, 0, 0);
        UpdateLeaderboard();
    }

    /// <summary>
    /// Players who disconnect stay on the board; only their status changes.
    /// </summary>
    private void OnPhotonPlayerDisconnected(PhotonPlayer photonPlayer)
    {
        //no point in updating when people disconnect at the end of the game
        if (isRoundFinished)
        {
            return;
        }

        if (currentLeaderboard.ContainsKey(photonPlayer))
        { //set it to disconnected state
            currentLeaderboard[photonPlayer].Status = 3;
        }

        UpdateLeaderboard();
    }

    private void UpdateLeaderboard()
    {
        if (OnLeaderboardChanged != null)
        {
            OnLeaderboardChanged(currentLeaderboard);
        }
    }

    /// <summary>
    /// Clamps the local player's rank into the XpMatchRanking table. Example: with 3 entries, rank
    /// 5 clamps to 3, which gives index 2.
    /// </summary>
    private void CalcXpForMatch(string playerId)
    {
        var rank = Mathf.Clamp(CalcCurrentPlayerRank(), 1, Balancing.Instance.XpMatchRanking.Count);
        var index = Mathf.Clamp((rank - 1), 0, Balancing.Instance.XpMatchRanking.Count - 1);
        GameController.Instance.RegisterAndGiveXpGain(Balancing.Instance.XpMatchRanking[index]);

        // The win bonus is added on top of the rank reward only when playerId is the local
        // player's userId.
        if (playerId == PhotonNetwork.player.userId)
        {
            GameController.Instance.RegisterAndGiveXpGain(Balancing.Instance.XpMatchWon);
        }
    }

    #endregion
}
