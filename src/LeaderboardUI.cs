/*
 * Keeps a list of row objects in sync with a dictionary of player scores and orders them by score.
 * It works in one of two modes, chosen by isFinalResult. In live mode it subscribes to
 * OnLeaderboardChanged while enabled and drops rows for players without an active entry. In final
 * mode it rebuilds all rows each time it is enabled, sends round-end analytics and keeps every
 * row. Each change matches entries to rows by bot name or userId, updates or creates rows, sorts
 * them by score, numbers their places and then applies the collapse/expand visibility.
 */
using JalraRia.SwarmLogic;
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using SA.Pattern;
using Valkyrie.VPaint;

public class LeaderboardUI : MonoBehaviour
{
    [SerializeField]
    GameObject leaderboardItemData;

    [SerializeField]
    GameObject content;

    /// <summary>
    /// Holds the row objects in display order after each sort; the index plus one is the player's
    /// place.
    /// </summary>
    List<GameObject> leaderboardItems = new List<GameObject>();

    /// <summary>
    /// Assigned in OnEnable, so it points at the most recently enabled instance.
    /// </summary>
    public static LeaderboardUI Instance;

    [SerializeField]
    UnityEngine.UI.Text signText;

    /// <summary>
    /// True while expanded (sign shows "-"); false collapses the list to the leader only.
    /// </summary>
    bool showAllPlayers = true;

    [SerializeField]
    private bool isFinalResult = false;

    #region Event handlers
    void OnEnable()
    {
        Instance = this;

        // Final mode starts from an empty content slot, so no rows from an earlier round remain.
        if (isFinalResult)
        {
            if(content != null)
            {
                Helpers.ClearSlot(content);
                leaderboardItems.Clear();
            }

            if(LeaderboardController.Instance != null)
            {
                if (LeaderboardController.Instance.DidAiWonMatch())
                {
                    GooglePlayEvents.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID_AI_STAR");
                    AnalyticsController.Instance.LogEvent("ABotIsBetterThanPlayer");
                }
                else
                {
                    GooglePlayEvents.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID_HUMAN_STAR");
                    AnalyticsController.Instance.LogEvent("PlayerIsBetterThanBots");
                }
            }

            AnalyticsController.Instance.LogEvent("FinishedRound",
                                                  "SplitAttackCount", AnalyticsController.Instance.GetPowerCountRange(AnalyticsController.Instance.SplitAttackCount),
                                                  "RangeAttackCount", AnalyticsController.Instance.GetPowerCountRange(AnalyticsController.Instance.RangeAttackCount),
                                                  "HeroAbilityCount", AnalyticsController.Instance.GetPowerCountRange(AnalyticsController.Instance.HeroAbilityCount),
                                                  "PowerUpCount", AnalyticsController.Instance.GetPowerCountRange(AnalyticsController.Instance.PowerUpCount));
            // The counters are reset right after they are logged, so each round's event holds only
            // that round's counts.
            AnalyticsController.Instance.SplitAttackCount = 0;
            AnalyticsController.Instance.RangeAttackCount = 0;
            AnalyticsController.Instance.HeroAbilityCount = 0;
            AnalyticsController.Instance.PowerUpCount = 0;
        }
        else
        {
            // Only live mode subscribes, and OnDisable unsubscribes only in that mode, so the two
            // stay paired.
            LeaderboardController.OnLeaderboardChanged += HandleOnLeaderboardChanged;
        }

        // Renders the current state at once instead of waiting for the next change event.
        if(LeaderboardController.Instance != null)
        {
            HandleOnLeaderboardChanged(LeaderboardController.Instance.GetCurrentLeaderboard());
        }
    }

    void OnDisable()
    {
        if (!isFinalResult)
        {
            LeaderboardController.OnLeaderboardChanged -= HandleOnLeaderboardChanged;
        }
    }
    #endregion

    /// <summary>
    /// Retrieves the local player's rank by searching over the list of leaderboard items
    /// containing their data.
    /// </summary>
    /// <param name="playerId"></param>
    /// <returns></returns>
    public int GetPlayerRank( string playerId )
    {
        // Returns the 1-based index of the row whose Id matches; for example, a match at index 2
        // returns 3.
        for( int i = 0; i < leaderboardItems.Count; i++ )
        {
            GameObject playerListItem = leaderboardItems[i];
            if( playerListItem == null )
            {
                continue;
            }

            LeaderboardItemData playerData = playerListItem.GetComponent<LeaderboardItemData>();
            if( playerData == null )
            {
                continue;
            }

            if( playerData.Id.Equals( playerId ) )
            {
                //  is a valid index so +1
                return i + 1; 
            }
        }

        //  should never happen
        return leaderboardItems.Count;
    }

    /// <summary>
    /// The sign toggles only while it is visible, but the visibility is reapplied either way.
    /// </summary>
    public void ActionOnSignClick()
    {
        if (signText == null)
        {
            return;
        }
        if (signText.gameObject.activeInHierarchy)
        {
            showAllPlayers = !showAllPlayers;
            if (showAllPlayers)
            {
                signText.text = "-";
            }
            else
            {
                signText.text = "+";
            }
        }

        SetItemVisibility();
    }

    /// <summary>
    /// Final mode empties the list; live mode only returns to the expanded view.
    /// </summary>
    public void ResetLeaderboard()
    {
        if (isFinalResult)
        {
            Helpers.ClearSlot(this.content);
            this.leaderboardItems.Clear();
        }
        else
        {
            if (signText.gameObject.activeInHierarchy)
            { 
                signText.text = "-";
                showAllPlayers = true;
                SetItemVisibility();
            }
        }
    }

    /// <summary>
    /// Called with the full player-to-score dictionary each time; it updates rows in place and
    /// creates only the missing ones.
    /// </summary>
    void HandleOnLeaderboardChanged(Dictionary<PhotonPlayer, PlayerScore> leaderboard)
    {

        foreach (KeyValuePair<PhotonPlayer, PlayerScore> entry in leaderboard)
        {
            bool exists = false;

            PhotonPlayer player = entry.Key;
            if (isFinalResult)
            {
                DebugController.Log("### (" + entry.Key.userId + " " + entry.Key.name + ") Status: " + entry.Value.Status);
            }

            // skip items that do not exist
            if (entry.Value.Status == 3)
            {
                continue;
            }

            foreach (GameObject leaderboardItem in leaderboardItems)
            {
                LeaderboardItemData data = leaderboardItem.GetComponent<LeaderboardItemData>();

                // Bots are matched by name and humans by userId, the same keys LeaderboardItemData
                // stores in Id.
                bool idsTheSame = data.IsBotPlayer ? (data.Id == player.name) : (data.Id == player.userId);
                if (idsTheSame)
                {
                    // Transparent black means no swarm group was found; the row's alpha check then
                    // keeps its previous color.
                    Color c = new Color(0f, 0f, 0f, 0f);
                    SwarmGroupController swarmGroup = SwarmsController.Instance.GetSwarmGroupByID(player.ID);
                    if (swarmGroup != null)
                    {
                        c = swarmGroup.GroupColor;
                    }
                    data.SetLeaderboardItemData(player.name, entry.Value, c);
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                Color color = Color.white;

                // A new row takes its color from the owning player's group, or for bots from the
                // AI group whose BotPlayer equals the name; white if none matches.
                SwarmGroupController[] swarmGroups = SwarmsController.Instance.GetAllSwarmGroups().ToArray();
                foreach (SwarmGroupController swarmGroup in swarmGroups)
                {
                    if (swarmGroup.IsPlayerGroup())
                    {
                        PhotonPlayer p = swarmGroup.photonView.owner;
                        if (p != null && p.userId == player.userId)
                        {
                            color = swarmGroup.GroupColor;
                            break;
                        }
                    }
                    else if (swarmGroup.GetComponent<SwarmGroupAIController>() != null && swarmGroup.GetComponent<SwarmGroupAIController>().BotPlayer == entry.Key.name)
                    {
                        color = swarmGroup.GroupColor;
                        break;
                    }
                }

                string url = String.Empty;
                object facebookUrl;
                // The "url" custom property, when present, is passed on as the avatar URL.
                player.customProperties.TryGetValue("url", out facebookUrl);
                if (facebookUrl != null)
                {
                    url = (String)facebookUrl;
                }

                GameObject playerData = (GameObject)GameObject.Instantiate(leaderboardItemData, Vector3.zero, this.gameObject.transform.rotation);
                playerData.GetComponent<LeaderboardItemData>().SetLeaderboardItemData(player, entry.Value, isFinalResult ? Color.white : color, url);
                // SetParent keeps the world transform by default, so scale and depth are reset
                // afterwards to fit the content layout.
                playerData.transform.SetParent(content.transform);
                playerData.transform.localScale = Vector3.one;
                playerData.transform.localPosition = new Vector3(playerData.transform.localPosition.x, playerData.transform.localPosition.y, 0);

                leaderboardItems.Add(playerData);
            }
        }

        // remove non existing players
        if (!isFinalResult)
        {
            // Removals are collected first, because removing from leaderboardItems inside the
            // foreach over it would throw.
            List<GameObject> itemsToRemove = new List<GameObject>();
            foreach (GameObject leaderboardItem in leaderboardItems)
            {
                LeaderboardItemData data = leaderboardItem.GetComponent<LeaderboardItemData>();

                string name = data.Id;

                bool playerFound = false;
                foreach (KeyValuePair<PhotonPlayer, PlayerScore> entry in leaderboard)
                {
                    if (data.IsBotPlayer ? name == entry.Key.name : name == entry.Key.userId)
                    {
                        // A row survives only if a matching entry has Status 0; any other status,
                        // or no entry at all, removes it.
                        if (entry.Value.Status == 0)
                        {
                            playerFound = true;
                            break;
                        }
                    }
                }

                if (!playerFound)
                {
                    itemsToRemove.Add(leaderboardItem);
                }
            }


            foreach (GameObject item in itemsToRemove)
            {
                leaderboardItems.Remove(item);
                Destroy(item);
            }
        }

        // sort on score desc
        leaderboardItems.Sort(delegate (GameObject t1, GameObject t2) {
            // Comparing t2 to t1 sorts in descending order; scores 10 and 30 end up as 30 then 10.
            // List.Sort is not stable, so tied rows may change order between updates.
            return t2.GetComponent<LeaderboardItemData>().Score.CompareTo(t1.GetComponent<LeaderboardItemData>().Score);
        });

        // In final mode, the achievement is unlocked when the top row after sorting belongs to the
        // local player.
        if (isFinalResult && leaderboardItems.Count > 0 && leaderboardItems[0] != null)
        {
            if(leaderboardItems[0].GetComponent<LeaderboardItemData>().IsOwnPlayer)
                GooglePlayManager.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_CHAMPION"); // unlock achievement - "Champion"
        }

        for (int i = 0; i < leaderboardItems.Count; i++)
        {
            leaderboardItems[i].GetComponent<LeaderboardItemData>().SetPlace(i + 1);
            // The sibling index is set to match the list order, so the on-screen order follows the
            // sort.
            leaderboardItems[i].transform.SetSiblingIndex(i);
        }


        if (signText == null)
        {
            return;
        }
        // The sign's parent is shown only when there are rows, and only while this object is
        // active.
        if (gameObject.activeInHierarchy)
        {
            if (leaderboardItems.Count > 0)
            {
                signText.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                signText.transform.parent.gameObject.SetActive(false);
            }

            SetItemVisibility();
        }
    }

    private void SetItemVisibility()
    {
        if (!showAllPlayers)
        {
            for (int i = 0; i < leaderboardItems.Count; i++)
            {
                // When collapsed, only index 0 (the leader) stays visible; rows are hidden by
                // alpha and keep their places in the layout.
                leaderboardItems[i].GetComponent<CanvasGroup>().alpha = (i == 0) ? 1f : 0f;
            }
        }
        else
        {
            for(int i = 0; i < leaderboardItems.Count; i++)
            {
                // When expanded, the first four rows are shown; with six rows, indices 4 and 5
                // stay hidden.
                if( i < 4 )
                {
                    leaderboardItems[i].GetComponent<CanvasGroup>().alpha = 1f;
                }
                else
                {
                    leaderboardItems[i].GetComponent<CanvasGroup>().alpha = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Determines if the AI won the match by comparing the player's score to the other
    /// possible scores in the match.
    /// </summary>
    /// <returns><c>true</c>, if the AI won the match, <c>false</c> otherwise.</returns>
    public bool DidAiWonMatch()
    {
        // Stays 0 if the local player has no entry, so any departed entry with a positive score
        // then counts.
        int localPlayerScore = 0;
        // get local score
        foreach (KeyValuePair<PhotonPlayer, PlayerScore> entry in LeaderboardController.Instance.GetCurrentLeaderboard())
        {
            if (entry.Key.ID == PhotonNetwork.player.ID)
            {
                localPlayerScore = entry.Value.Score;
                break;
            }
        }

        bool botWon = false;
        foreach (KeyValuePair<PhotonPlayer, PlayerScore> entry in LeaderboardController.Instance.GetCurrentLeaderboard())
        {
            // An entry counts as a bot only if its ID is absent from PhotonNetwork.playerList.
            bool playerFound = false;
            // check if player is still active
            foreach (PhotonPlayer player in PhotonNetwork.playerList)
            {
                if (player.ID == entry.Key.ID)
                {
                    playerFound = true;
                    break;
                }
            }

            if (!playerFound)
            {
                // Example: local score 50 and a departed entry with 70 gives true; 50 against 50
                // does not.
                if (entry.Value.Score > localPlayerScore)
                {
                    botWon = true;
                    break;
                }
            }
        }

        return botWon;
    }
}
