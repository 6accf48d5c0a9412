/*
 * Keeps a per-match scoreboard keyed by PhotonPlayer and keeps it in step across all clients with
 * Photon RPCs. A local call such as AddScoreToPlayer reads the stored totals, adds the new amount
 * and broadcasts the absolute totals. Every client then applies them in OnPlayerScore or
 * OnBotScore, raises the change events and checks whether someone reached the winning score. The
 * isRoundFinished flag is shared by all these paths: once set, totals stop changing and removals
 * stop until a restart clears the board. Queries such as rank, leader score and name by swarm
 * group all read the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia
{
    public class LeaderboardController : Photon.MonoBehaviour
    {
        #region Delegates

        public delegate void OnLeaderboardChangedHandler(Dictionary<PhotonPlayer, PlayerScore> leaderboard);

        public delegate void OnPlayerPointsChangedHandler(PointIncreaseSource source, uint points);

        public delegate void OnRoundFinishedHandler(PhotonPlayer playerWhoWon);

        #endregion

        #region singelton

        /// <summary>
        /// Set in Awake, so the instance that woke most recently is the one every static caller
        /// reaches.
        /// </summary>
        public static LeaderboardController Instance;

        #endregion

        /// <summary>
        /// Set in OnPlayerWonRound to whether the winner's UserId equals the local player's UserId.
        /// </summary>
        public bool HasPlayerWonRound;

        /// <summary>
        /// OnEnable replaces this dictionary, and HandleOnRestart empties it. Bots are stored with
        /// synthetic PhotonPlayer keys created in OnBotScore.
        /// </summary>
        private Dictionary<PhotonPlayer, PlayerScore> currentLeaderboard = new Dictionary<PhotonPlayer, PlayerScore>();

        public enum PointIncreaseSource
        {
            Mercenary,
            RangeAttack,
            MeleeAttack,
            EnemyKilled,
            TerrorGoatAttack,
            LiveMission
        }

        /// <summary>
        /// Set only when an OnPlayerScore update concerns the local player, from the source byte
        /// sent with that RPC.
        /// </summary>
        public LeaderboardController.PointIncreaseSource LastPointIncreaseSource;

        /// <summary>
        /// The three events are static and private, with public add/remove wrappers. Any code may
        /// subscribe, but only this class can raise them, and subscribers are shared by all
        /// instances.
        /// </summary>
        private static event OnPlayerPointsChangedHandler OnPlayerPointsChangedEvent;

        public static event OnPlayerPointsChangedHandler OnPlayerPointsChanged
        {
            add { OnPlayerPointsChangedEvent += value; }
            remove { OnPlayerPointsChangedEvent -= value; }
        }

        private static event OnRoundFinishedHandler OnRoundFinishedEvent;

        public static event OnRoundFinishedHandler OnRoundFinished
        {
            add { OnRoundFinishedEvent += value; }
            remove { OnRoundFinishedEvent -= value; }
        }

        private static event OnLeaderboardChangedHandler OnLeaderboardChangedEvent;

        public static event OnLeaderboardChangedHandler OnLeaderboardChanged
        {
            add { OnLeaderboardChangedEvent += value; }
            remove { OnLeaderboardChangedEvent -= value; }
        }

        /// <summary>
        /// Once true, incoming score, kill and death values are ignored, and RemoveBot and
        /// disconnect removal do nothing. Status, swarm group and bot flag still update. Only
        /// HandleOnRestart sets it back to false.
        /// </summary>
        private bool isRoundFinished;

        public void RemoveBot(string botName)
        {
            if (isRoundFinished)
                return;

            // The entry is removed while the dictionary is being enumerated, so the break right
            // after the removal is what keeps the loop from going on over a changed collection.
            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in currentLeaderboard)
            {
                if (keyValuePair.Key.NickName == botName)
                {
                    currentLeaderboard.Remove(keyValuePair.Key);
                    break;
                }
            }

            // Listeners are notified even when no bot with that name was found.
            UpdateLeaderboard();
        }

        /// <summary>
        ///     returns the current player's Rank
        /// </summary>
        /// <param name="photonUser"></param>
        /// <param name="isBot"></param>
        public int CalcCurrentPlayerRank(string photonUser, bool isBot = false)
        {
            // OrderByDescending is a stable sort, so entries with equal scores keep the
            // dictionary's enumeration order between them.
            IOrderedEnumerable<KeyValuePair<PhotonPlayer, PlayerScore>> orderedDictionary =
                currentLeaderboard.OrderByDescending(pair => pair.Value.Score);

            int rank = 1; // init Rank
            // Counts the entries ranked above the match. Example: for scores 50, 30 and 20,
            // searching for the 30 entry gives rank 2. If no entry matches, the loop runs out and
            // the result is Count + 1.
            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in orderedDictionary)
            {
                // Bots are matched by NickName because their keys are made from the bot name.
                // Humans are matched by UserId.
                if (isBot)
                {
                    if (keyValuePair.Key.NickName == photonUser)
                        break;
                }
                else
                {
                    if (keyValuePair.Key.UserId == photonUser)
                        break;
                }

                rank++;
            }

            return rank;
        }

        public uint GetScoreOfBestBot()
        {
            // Returns 0 when the board holds no bot entries.
            uint bestScore = 0;

            foreach (PlayerScore playerScore in currentLeaderboard.Values)
            {
                if (playerScore.IsBot && playerScore.Score > bestScore)
                {
                    bestScore = playerScore.Score;
                }
            }

            return bestScore;
        }

        /// <summary>
        ///     returns the number of ranked players
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfRankedPlayers()
        {
            return currentLeaderboard.Count;
        }

        /// <summary>
        ///     only for use in local gameplay!!!
        /// </summary>
        public int CalcCurrentPlayerRank()
        {
            // Ranks by the local player's UserId, so it needs PhotonNetwork.player to be set.
            return CalcCurrentPlayerRank(PhotonNetwork.player.UserId);
        }

        /// <summary>
        ///     returns a collection of the current leaderboard
        /// </summary>
        public Dictionary<PhotonPlayer, PlayerScore> GetCurrentLeaderboard()
        {
            // Returns the live dictionary rather than a copy, so callers see later updates and
            // their own changes affect the board.
            return currentLeaderboard;
        }

        /// <summary>
        ///     only for use in local gameplay!!!
        /// </summary>
        public void ClearCurrentLeaderboard()
        {
            if (currentLeaderboard != null)
            {
                currentLeaderboard.Clear();
            }
        }

        public void AddScoreToPlayer(int swarmGroupId, string playerID, int score, int kill = 0,
            int death = 0, byte status = 0, PointIncreaseSource source = PointIncreaseSource.Mercenary)
        {
            uint playerScore = 0;
            uint kills = 0;
            uint deaths = 0;

            // Reads the stored totals so the RPC can carry new absolute values rather than a
            // delta. Players not on the board start from zero.
            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in currentLeaderboard)
                if (keyValuePair.Key.UserId == playerID)
                {
                    playerScore = keyValuePair.Value.Score;
                    kills = keyValuePair.Value.Kills;
                    deaths = keyValuePair.Value.Deaths;
                }

            uint increaseInScore;
            // Live mission points are taken as they are. Any other source is scaled by the
            // balancing factor first: if the factor were 2, a score of 5 would become 10. A
            // negative result makes Convert.ToUInt32 throw OverflowException.
            if (source == PointIncreaseSource.LiveMission)
            {
                increaseInScore = Convert.ToUInt32(score);
            }
            else
            {
                increaseInScore = Convert.ToUInt32(score * Balancing.Instance.ScoreToPointsFactor);
            }

            // Nothing is broadcast when the call would change no total.
            if (increaseInScore == 0 && kill == 0 && death == 0)
                return;

            playerScore = Helpers.ClampToUint(playerScore, increaseInScore);
            // A negative kill value also throws in Convert.ToUInt32. Deaths are floored at 0 first
            // by Math.Max, so a negative death count adds nothing.
            kills = Helpers.ClampToUint(kills, Convert.ToUInt32(kill));
            deaths = Helpers.ClampToUint(deaths, Convert.ToUInt32(Math.Max(death, 0)));

            SendPlayerScore(swarmGroupId, playerID, playerScore, kills, deaths, status, source);
        }

        public void AddScoreToBot(int swarmGroupId, string botName, int botScore, int kill = 0,
            int death = 0, byte status = 0, PointIncreaseSource source = PointIncreaseSource.Mercenary)
        {
        }

        public void TimeIsUp()
        {
            // The winner is not decided on a lost connection or in endless mode, and the room
            // stays open.
            if (NetworkController.Instance.IsConnectionLost)
                return;

            if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Endless)
                return;

            uint highestScore = 0;
            // The local player stays the winner only if the board is empty.
            PhotonPlayer playerWhoWon = PhotonNetwork.player;

            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in currentLeaderboard)
            {
                // Because of >=, among equal top scores the entry enumerated last wins. An entry
                // with score 0 also beats the initial highestScore of 0.
                if (keyValuePair.Value.Score >= highestScore)
                {
                    highestScore = keyValuePair.Value.Score;
                    playerWhoWon = keyValuePair.Key;
                }
            }

            // Closing and hiding the room stops anyone new from joining the match once it has
            // ended.
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.room.IsOpen = false;
                PhotonNetwork.room.IsVisible = false;
            }

            OnPlayerWonRound(playerWhoWon);
            isRoundFinished = true;
        }

        public bool DidAiWonMatch()
        {
            uint playerScore = 0;

            // The local player's entry is found by Photon actor ID. If it is absent, the
            // comparison uses a score of 0.
            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in GetCurrentLeaderboard())
            {
                if (keyValuePair.Key.ID == PhotonNetwork.player.ID)
                {
                    playerScore = keyValuePair.Value.Score;
                    break;
                }
            }

            bool aiHasHigherScore = false;

            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in GetCurrentLeaderboard())
            {
                // An entry whose ID is not in the room's player list counts as AI. Bot keys get
                // such IDs from their name hash plus 1000.
                bool playerFound = false;

                foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
                {
                    if (photonPlayer.ID == keyValuePair.Key.ID)
                    {
                        playerFound = true;
                        break;
                    }
                }

                // Only a strictly higher score counts, so a tie with the local player returns
                // false.
                if (!playerFound && keyValuePair.Value.Score > playerScore)
                {
                    aiHasHigherScore = true;
                    break;
                }
            }

            return aiHasHigherScore;
        }

        public bool IsHumanPlayer(PhotonPlayer player)
        {
            // Without an entry the answer is false, so an unknown player is reported as not human
            // after the warning.
            if (currentLeaderboard.ContainsKey(player))
                return !currentLeaderboard[player].IsBot;

            DebugController.LogWarning("Unable to tell, if player is human or not, no entry in currentLeaderBoard!");
            return false;
        }

        #region Unity Callbacks

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // The board gets a fresh dictionary every time the component is enabled, so scores
            // from before a disable are dropped.
            currentLeaderboard = new Dictionary<PhotonPlayer, PlayerScore>();
            // Must be paired with the unsubscribe in OnDisable so a disabled controller does not
            // react to restarts.
            GameController.OnRestart += HandleOnRestart;
        }

        private void OnDisable()
        {
            GameController.OnRestart -= HandleOnRestart;
        }

        #endregion

        #region Event Handler

        private void HandleOnRestart()
        {
            isRoundFinished = false;
            // Clears the same dictionary in place, so references handed out earlier by
            // GetCurrentLeaderboard see it empty.
            currentLeaderboard.Clear();
        }

        #region RPC Call

        private void SendPlayerScore(int swarmGroupId, string playerId, uint playerScore, uint kills,
            uint deaths, byte status, LeaderboardController.PointIncreaseSource source)
        {
            // A player without an id is given a generated one. The RPC sends only its hash code,
            // which receivers compare with the hash of their own UserId or with the actor ID.
            string uniquePlayerId = playerId;
            if (string.IsNullOrEmpty(uniquePlayerId))
            {
                uniquePlayerId = Helpers.GetUniqueID();
            }


            // Sent to All, so the sender also applies its own update through OnPlayerScore instead
            // of writing to the dictionary directly.
            photonView.RPC("OnPlayerScore", PhotonTargets.All, swarmGroupId, uniquePlayerId.GetHashCode(),
                Helpers.ConvertUintToInt(playerScore), Helpers.ConvertUintToInt(kills),
                Helpers.ConvertUintToInt(deaths), status, (byte)source);
        }

        private void SendBotScore(int swarmGroupId, string botName, uint botScore, uint kills,
            uint deaths, byte status)
        {
            if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
            {
                // Bots travel as their enum value in one byte. The name must parse as a member of
                // the enum for the current mode, or Enum.Parse throws.
                BotData.TrainingBotPlayers botId =
                    (BotData.TrainingBotPlayers)Enum.Parse(typeof(BotData.TrainingBotPlayers), botName);
                photonView.RPC("OnBotScore", PhotonTargets.All, swarmGroupId, (byte)botId,
                    Helpers.ConvertUintToInt(botScore),
                    Helpers.ConvertUintToInt(kills), Helpers.ConvertUintToInt(deaths), status);
            }
            else
            {
                BotData.BotPlayers botId =
                    (BotData.BotPlayers)Enum.Parse(typeof(BotData.BotPlayers), botName);
                photonView.RPC("OnBotScore", PhotonTargets.All, swarmGroupId, (byte)botId,
                    Helpers.ConvertUintToInt(botScore),
                    Helpers.ConvertUintToInt(kills), Helpers.ConvertUintToInt(deaths), status);
            }
        }

        [PunRPC]
        private void OnBotScore(int swarmGroupId, byte botID, int botScore, int botKills, int botDeaths, byte status)
        {
            uint playerScore = Helpers.ConvertIntToUint(botScore);
            uint kills = Helpers.ConvertIntToUint(botKills);
            uint deaths = Helpers.ConvertIntToUint(botDeaths);

            string botName = string.Empty;

            // The receiver must be in the same play mode as the sender, or the byte is read as a
            // member of the other bot enum.
            if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
            {
                BotData.TrainingBotPlayers bot = (BotData.TrainingBotPlayers)botID;
                botName = bot.ToString();
            }
            else
            {
                BotData.BotPlayers bot = (BotData.BotPlayers)botID;
                botName = bot.ToString();
            }

            bool foundBot = false;
            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in currentLeaderboard)
            {
                if (keyValuePair.Key.NickName == botName)
                {
                    // Totals freeze after the round ends, but the fields below are still
                    // refreshed.
                    if (!isRoundFinished)
                    {
                        currentLeaderboard[keyValuePair.Key].Score = playerScore;
                        currentLeaderboard[keyValuePair.Key].Kills = kills;
                        currentLeaderboard[keyValuePair.Key].Deaths = deaths;
                    }

                    currentLeaderboard[keyValuePair.Key].Status = status;
                    currentLeaderboard[keyValuePair.Key].SwarmGroupID = swarmGroupId;
                    currentLeaderboard[keyValuePair.Key].IsBot = true;
                    foundBot = true;
                    break;
                }
            }

            if (!foundBot)
            {
                // Unknown bots get a synthetic key whose ID is the name hash plus 1000 and whose
                // nickname is the bot name, which the NickName lookup above finds next time. The
                // new entry starts with swarm group -1, not the swarm group it was sent with.
                PhotonPlayer bot = new PhotonPlayer(true, botName.GetHashCode() + 1000, botName);
                currentLeaderboard.Add(bot, new PlayerScore(playerScore, kills, deaths, status, -1, true));
            }

            if (OnLeaderboardChangedEvent != null)
            {
                OnLeaderboardChangedEvent(currentLeaderboard);
            }

            EvaluateMatchEnd();
        }

        [PunRPC]
        private void OnPlayerScore(int swarmGroupId, int playerId, int playerScore, int playerKills,
            int playerDeaths, byte status, byte source = 2)
        {
            uint uPlayerScore = Helpers.ConvertIntToUint(playerScore);
            uint uPlayerKills = Helpers.ConvertIntToUint(playerKills);
            uint uPlayerDeaths = Helpers.ConvertIntToUint(playerDeaths);

            // The incoming id is matched against the same hash or actor-ID rule the sender used in
            // SendPlayerScore.
            foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
            {
                int uniquePlayerId = 0;
                if (string.IsNullOrEmpty(photonPlayer.UserId))
                {
                    uniquePlayerId = photonPlayer.ID;
                }
                else
                {
                    uniquePlayerId = photonPlayer.UserId.GetHashCode();
                }

                if (uniquePlayerId == playerId)
                {
                    uint scoreIncrease = 0;
                    if (currentLeaderboard.ContainsKey(photonPlayer))
                    {
                        // A zero score for an existing entry leaves the entry untouched, so the
                        // zero-valued registration sent on connect never resets a real score.
                        if (uPlayerScore != 0)
                        {
                            // Values arrive as absolute totals, so the increase is the new total
                            // minus the stored one. Example: stored 40 and received 55 gives an
                            // increase of 15.
                            scoreIncrease = uPlayerScore - currentLeaderboard[photonPlayer].Score;

                            if (!isRoundFinished)
                            {
                                currentLeaderboard[photonPlayer].Score = uPlayerScore;
                                currentLeaderboard[photonPlayer].Kills = uPlayerKills;
                                currentLeaderboard[photonPlayer].Deaths = uPlayerDeaths;
                            }

                            currentLeaderboard[photonPlayer].Status = status;
                            currentLeaderboard[photonPlayer].SwarmGroupID = swarmGroupId;
                            currentLeaderboard[photonPlayer].IsBot = false;
                        }
                    }
                    else
                    {
                        // First sighting of a player adds an entry, and its whole score counts as
                        // the increase.
                        currentLeaderboard.Add(photonPlayer,
                            new PlayerScore(uPlayerScore, uPlayerKills, uPlayerDeaths, status, -1, false));
                        scoreIncrease = uPlayerScore;
                    }

                    // Only the client that owns this score updates its own game points, rank and
                    // points event.
                    if (GameController.Instance != null && PhotonNetwork.player.UserId == photonPlayer.UserId)
                    {
                        LastPointIncreaseSource = (PointIncreaseSource)source;

                        if (uPlayerScore != 0)
                        {
                            GameController.Instance.GamePoints = uPlayerScore;
                        }

                        // The rank is recomputed after the dictionary write above, so it reflects
                        // the new score.
                        GameController.Instance.SetPlayerRank(CalcCurrentPlayerRank());

                        if (OnPlayerPointsChangedEvent != null)
                        {
                            OnPlayerPointsChangedEvent((PointIncreaseSource)source, scoreIncrease);
                        }
                    }
                }
            }

            if (OnLeaderboardChangedEvent != null)
            {
                OnLeaderboardChangedEvent(currentLeaderboard);
            }

            EvaluateMatchEnd();
        }

        #endregion

        private void EvaluateMatchEnd()
        {
            // Endless mode never ends by score.
            if (isRoundFinished || Balancing.Instance.IsEndless)
                return;

            // First pass only decides whether anyone has reached the threshold at all.
            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in currentLeaderboard)
            {
                if (keyValuePair.Value.Score >= Balancing.Instance.PointsNeededToWinRound)
                {
                    isRoundFinished = true;
                    break;
                }
            }

            if (isRoundFinished)
            {
                uint highestScore = 0;
                PhotonPlayer playerWhoWon = null;

                foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in currentLeaderboard)
                {
                    // The strict > means that among equal qualifying scores the first one
                    // enumerated wins. Example: with a threshold of 100 and scores 120 and 130,
                    // the 130 entry wins. With a threshold of 0 and every score 0, nothing exceeds
                    // the starting 0, so the round is marked finished but no winner is announced.
                    if (keyValuePair.Value.Score >= Balancing.Instance.PointsNeededToWinRound &&
                        keyValuePair.Value.Score > highestScore)
                    {
                        highestScore = keyValuePair.Value.Score;
                        playerWhoWon = keyValuePair.Key;
                    }
                }

                if (playerWhoWon != null)
                {
                    OnPlayerWonRound(playerWhoWon);
                }
            }
        }

        private void OnPlayerWonRound(PhotonPlayer photonPlayer)
        {
            isRoundFinished = true;

            // Needs GameController.Instance and MissionController.Instance to exist, as both are
            // used without null checks.
            GameController.Instance.PlayerOfTheMatch = photonPlayer;

            MissionController.Instance.CheckMission(MissionType.Battle,
                MissionTarget.Combat, 1);

            // Compares by UserId, so two players who both have empty UserIds would both count as
            // the local player.
            HasPlayerWonRound = photonPlayer.UserId == PhotonNetwork.player.UserId;

            if (HasPlayerWonRound)
            {
                CalcXpForMatch(photonPlayer.UserId);
                MissionController.Instance.CheckMission(MissionType.Battle,
                    MissionTarget.Combat, 1);
            }
            else
            {
                CalcXpForMatch(PhotonNetwork.player.UserId);
            }

            // The round-finished event fires last, after the winner, the mission progress and
            // HasPlayerWonRound have been set.
            if (OnRoundFinishedEvent != null)
            {
                OnRoundFinishedEvent(photonPlayer);
            }
        }

        private void OnPhotonPlayerConnected(PhotonPlayer photonPlayer)
        {
            // Registers the newcomer with all-zero totals and swarm group -1, using the same id
            // rule as OnPlayerScore. An existing entry is left as it is because its score is zero.
            OnPlayerScore(-1,
                string.IsNullOrEmpty(photonPlayer.UserId) ? photonPlayer.ID : photonPlayer.UserId.GetHashCode(),
                Helpers.ConvertUintToInt(0),
                Helpers.ConvertUintToInt(0), Helpers.ConvertUintToInt(0), 0);
            UpdateLeaderboard();
        }

        private void OnPhotonPlayerDisconnected(PhotonPlayer photonPlayer)
        {
            // Players who leave after the round is over stay on the final board.
            if (isRoundFinished)
                return;

            DeletePlayerFromScore(photonPlayer);
        }

        public void SendPlayerQuitGameRpc()
        {
            if (photonView != null)
            {
                // Sent only to Others because the local player's own entry is never removed.
                photonView.RPC("OnPlayerQuitGame", PhotonTargets.Others, PhotonNetwork.player.ID);
            }
        }

        private void DeletePlayerFromScore(PhotonPlayer photonPlayer)
        {
            DeletePlayerFromScore(photonPlayer.ID);
        }

        private void DeletePlayerFromScore(int playerId)
        {
            // The local player's entry is never deleted, whether the request comes from a
            // disconnect or from an RPC.
            if (playerId == PhotonNetwork.player.ID)
            {
                return;
            }

            if (currentLeaderboard != null)
            {
                // Removal is followed by break so the enumeration does not go on over the changed
                // dictionary.
                foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in currentLeaderboard)
                {
                    if (keyValuePair.Key != null && keyValuePair.Key.ID == playerId)
                    {
                        currentLeaderboard.Remove(keyValuePair.Key);
                        break;
                    }
                }

                UpdateLeaderboard();
            }
        }

        [PunRPC]
        private void OnPlayerQuitGame(int playerId)
        {
            if (playerId == PhotonNetwork.player.ID)
            {
                return;
            }

            DeletePlayerFromScore(playerId);
        }

        private void UpdateLeaderboard()
        {
            if (OnLeaderboardChangedEvent != null)
            {
                OnLeaderboardChangedEvent(currentLeaderboard);
            }
        }

        private void CalcXpForMatch(string playerId)
        {
            // Uses the local player's rank, limited to the XP ranking table. Example: rank 6 with
            // a four-entry table becomes 4, and its table index is 3.
            int rank = CalcCurrentPlayerRank();
            int clamppedRank = Mathf.Clamp(rank, 1, Balancing.Instance.XpMatchRanking.Count);

            int xpRewardIndex = Mathf.Clamp(clamppedRank - 1, 0, Balancing.Instance.XpMatchRanking.Count - 1);
        }

        public uint GetScoreOfPlayer(int swarmGroupId)
        {
            // Zero is returned both for an empty board and for a swarm group that matches no
            // entry.
            if (currentLeaderboard == null || currentLeaderboard.Count == 0)
            {
                return 0;
            }

            // Returns the first entry with that swarm group. Entries added with -1 match a request
            // for -1.
            foreach (PlayerScore playerScore in currentLeaderboard.Values)
            {
                if (playerScore.SwarmGroupID == swarmGroupId)
                {
                    return playerScore.Score;
                }
            }

            return 0;
        }

        public uint GetLeaderScore()
        {
            if (currentLeaderboard == null || currentLeaderboard.Count == 0)
            {
                return 0;
            }

            uint leaderScore = 0;

            foreach (PlayerScore playerScore in currentLeaderboard.Values)
            {
                // Only entries with Status 0 are considered. If there are none, the result is 0.
                if (playerScore.Score > leaderScore && playerScore.Status == 0)
                {
                    leaderScore = playerScore.Score;
                }
            }

            return leaderScore;
        }

        public uint GetLastPlayerScore()
        {
            if (currentLeaderboard == null || currentLeaderboard.Count == 0)
            {
                return 0;
            }

            // Starts at uint.MaxValue so any real score is lower. If no entry has Status 0,
            // uint.MaxValue is what gets returned.
            uint lastPlayerScore = uint.MaxValue;

            foreach (PlayerScore playerScore in currentLeaderboard.Values)
            {
                if (playerScore.Score < lastPlayerScore && playerScore.Status == 0)
                {
                    lastPlayerScore = playerScore.Score;
                }
            }

            return lastPlayerScore;
        }

        public string GetPlayerName(int swarmGroupId)
        {
            if (currentLeaderboard == null || currentLeaderboard.Count == 0)
            {
                return "unknown";
            }

            foreach (KeyValuePair<PhotonPlayer, PlayerScore> keyValuePair in currentLeaderboard)
            {
                // Returns the nickname of the first entry with that swarm group, or "unknown" when
                // there is none.
                if (keyValuePair.Value.SwarmGroupID == swarmGroupId)
                {
                    return keyValuePair.Key.NickName;
                }
            }

            return "unknown";
        }


        #endregion
    }
}
