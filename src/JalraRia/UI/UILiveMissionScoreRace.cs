/*
 * Drives the live-mission race bar, which has a row of player dots and a leader indicator that
 * slide between minBoundX and maxBoundX, plus a pot score text and winner or no-winner panels.
 * Mission start, finish, timer ticks, score changes and the announcer's flying animation arrive as
 * static events subscribed in OnEnable and removed in OnDisable. Score changes set dot colours,
 * and in the default mode they also place dots by score over target. Timer ticks move dots by
 * elapsed time in LastManStanding and GoldenGoat modes, using the score dictionary stored by the
 * last score change. ResetProgress returns the bar to its start state and either caches the pot or
 * counts the pot text to it at once.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UILiveMissionScoreRace : MonoBehaviour
    {
        /// <summary>
        /// In the score handler and LastManStanding ticks, dot 0 is the local swarm and later dots
        /// go to other swarms in ascending id order. Swarms beyond the list's count get no dot.
        /// </summary>
        [SerializeField] private List<Image> playerDots = new List<Image>(8);
        [SerializeField] private Image leaderIndicator;
        [SerializeField] private CanvasGroup scoreRaceCanvas;
        [SerializeField] private CanvasGroup winnerCanvas;
        [SerializeField] private CanvasGroup noWinnerCanvas;
        
        [SerializeField] private UIPrestigeLevel playerPrestigeLevel;
        [SerializeField] private TextMeshProUGUI playerNameText;
        [SerializeField] private TextMeshProUGUI potScoreText;
        /// <summary>
        /// Left and right local X positions of the bar; minBoundX is the start position every dot
        /// and the indicator return to on reset.
        /// </summary>
        [SerializeField] private int minBoundX = -75;
        [SerializeField] private int maxBoundX = 65;

        private LiveMissionData currentMissionData;
        /// <summary>
        /// Pot value captured when a mission starts; the pot text counts to it only once the flying
        /// animation completes.
        /// </summary>
        private int targetPotPoints;
        private DateTime endTime;
        private bool isMissionActive;
        /// <summary>
        /// Last score dictionary seen; stays null until the first score change, and timer ticks do
        /// nothing while it is null.
        /// </summary>
        private Dictionary<int, int> currentScore;
        /// <summary>
        /// Orange marks the local swarm leading or still in; the red enemy colour marks leading or
        /// surviving opponents.
        /// </summary>
        private Color32 leaderPlayerColor = new Color32(255, 157, 9, 255);
        private Color32 leaderEnemyColor = new Color32(255, 54, 54, 255);

        private void OnEnable()
        {
            LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
            LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;
            LiveMissionController.OnLiveMissionTimerTicked += HandleOnLiveMissionTimerTicked;
            LiveMissionScore.OnLiveMissionScoreChanged += HandleOnLiveMissionScoreChanged;
            GuiAnnouncer.OnFlyingAnimationComplete += HandleOnFlyingAnimationComplete;

            LiveMission.LiveMission liveMission = LiveMissionController.Instance.GetCurrentLiveMission();
            // Reference comparison, so re-enabling during the same mission keeps the current dot
            // positions. A different mission resets the bar and counts the pot text to the current
            // pot.
            if (currentMissionData != liveMission.LiveMissionData)
            {
                ResetProgress(false);
                currentMissionData = liveMission.LiveMissionData;
            }

            // With no mission there is no score to show, so the initial refresh from the current
            // score is skipped.
            if (currentMissionData.LiveMissionType != LiveMissionType.NoMission)
            {
                HandleOnLiveMissionScoreChanged(liveMission.GetLiveMissionScore());
            }
        }

        void OnDisable()
        {
            LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
            LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
            LiveMissionController.OnLiveMissionTimerTicked -= HandleOnLiveMissionTimerTicked;
            LiveMissionScore.OnLiveMissionScoreChanged -= HandleOnLiveMissionScoreChanged;
            GuiAnnouncer.OnFlyingAnimationComplete -= HandleOnFlyingAnimationComplete;
        }

        private void HandleOnLiveMissionStarted(LiveMissionData liveMissionData)
        {
            DebugController.Log("### UILiveMission - LiveMissionStarted");
            currentMissionData = liveMissionData;


            // Mission end is the current server time plus the mission duration.
            endTime = TimeController.Instance.CurrentServerUTCTime.AddSeconds(currentMissionData.DurationInSeconds);

            isMissionActive = true;
            // Passing true caches the pot instead of animating it, because the pot text is updated
            // when the flying animation completes.
            ResetProgress(true);

            // In LastManStanding every swarm starts alive, so all dots after the local dot 0 turn
            // red from the left edge.
            if (liveMissionData.LiveMissionType == LiveMissionType.LastManStanding)
            {
                for (int i = 0; i < playerDots.Count; i++)
                {
                    Image dot = playerDots[i];
                    dot.rectTransform.DOLocalMoveX(minBoundX, 0.5f);
                    if (i > 0)
                        playerDots[i].DOColor(leaderEnemyColor, 0.5f);
                }
            }
        }

        private void HandleOnLiveMissionFinished(string winnername, int winnerId)
        {
            isMissionActive = false;
            // After a finish, the time is pushed forward by the balancing delay between missions.
            endTime = TimeController.Instance.CurrentServerUTCTime.AddSeconds(Balancing.Instance.LiveMissionDelayBetweenMissions);

            bool isFoundWinner = false;
            // A winner id that matches a connected player's ID shows that player's prestige; any
            // other id falls through to the bot path with the winner name.
            PhotonPlayer[] players = PhotonNetwork.playerList;
            for(int i = 0; i < players.Length; i++)
            {
                if (winnerId == players[i].ID)
                {
                    // remote player
                    playerPrestigeLevel.InitEnemy(players[i]);
                    isFoundWinner = true;
                    break;
                }
            }
            if(!isFoundWinner)
            {
                // bot
                playerPrestigeLevel.InitBot(winnername);
            }
            playerNameText.text = Helpers.GetPlayerNameWithoutId(winnername);

            // The result shows five seconds after the finish: the race bar dims to 0.2 alpha and
            // one of the two result panels fades in.
            scoreRaceCanvas.DOFade(0.2f, 0.25f).SetDelay(5);
            // An id of -1 means no winner. Otherwise the pot text flashes red at 5s, returns to
            // white at 6s, and counts down from its shown value to 0 over one second. int.Parse
            // needs the text to hold a whole number.
            if (winnerId != -1)
            {
                winnerCanvas.DOFade(1f, 0.25f).SetDelay(5);
                potScoreText.DOColor(Color.red, 0.2f).SetDelay(5);
                potScoreText.DOColor(Color.white, 0.2f).SetDelay(6);
                DOTween.To(x => { potScoreText.text = ((int) x).ToString(); },
                    int.Parse(potScoreText.text), 0, 1).SetDelay(5);
            }
            else
            {
                noWinnerCanvas.DOFade(1f, 0.25f).SetDelay(5);
            }
        }


        private void HandleOnLiveMissionScoreChanged(Dictionary<int, int> score)
        {
            // Scores can arrive before mission data is set or before the local swarm controller
            // exists; such updates are dropped and currentScore stays as it was.
            if (currentMissionData == null || SwarmGroupController.Instance == null)
            {
                return;
            }

            // Stored so that timer ticks can move dots without waiting for the next score change.
            currentScore = score;
            int localSwarmId = SwarmGroupController.Instance.GetGroupId();
            List<int> keys = new List<int>(score.Keys.Count);
            int[] keysArray = new int[score.Keys.Count];
            score.Keys.CopyTo(keysArray, 0);
            keys.AddRange(keysArray);
            // Sorting gives each enemy a stable dot while the set of ids is unchanged. For
            // example, with keys {7, 3, 5} and local id 5, the order is 3, 5, 7, so swarm 3 gets
            // dot 1 and swarm 7 gets dot 2.
            keys.Sort();

            if (currentMissionData.LiveMissionType == LiveMissionType.NoMission)
            {
                ResetProgress(false);
                return;
            }

            int leader = GetLeader(score);

            if (currentMissionData.LiveMissionType == LiveMissionType.LastManStanding)
            {
                // In LastManStanding a score of zero or more means the swarm is still in and a
                // negative score means it is out. A local id that is missing counts as out.
                if (score.ContainsKey(localSwarmId) && score[localSwarmId] >= 0)
                {
                    leaderIndicator.DOColor(leaderPlayerColor, 0.5f);
                }
                else
                {
                    leaderIndicator.DOColor(leaderEnemyColor, 0.5f);
                }

                // The local id is skipped without using an index, so enemies pack into dots 1 and
                // up.
                int index = 1;
                foreach (var key in keys)
                {
                    if (index >= playerDots.Count)
                        break;
                    if (key != localSwarmId)
                    {
                        if (score[key] >= 0)
                        {
                            playerDots[index].DOColor(leaderEnemyColor, 0.5f);
                        }
                        else
                        {
                            playerDots[index].DOColor(Color.white, 0.5f);
                        }

                        index++;
                    }
                }
            }
            else if (currentMissionData.LiveMissionType == LiveMissionType.GoldenGoat)
            {
                // GoldenGoat uses a strictly positive score as the marker, so zero counts the same
                // as a negative score here.
                if (score.ContainsKey(localSwarmId) && score[localSwarmId] > 0)
                {
                    leaderIndicator.DOColor(leaderPlayerColor, 0.5f);
                }
                else
                {
                    leaderIndicator.DOColor(leaderEnemyColor, 0.5f);
                }

                int index = 1; // starts from one as index 0 is always local player
                foreach (var key in keys)
                {
                    if (index >= playerDots.Count)
                        break;
                    if (key != localSwarmId)
                    {
                        if (score[key] > 0)
                        {
                            playerDots[index].DOColor(leaderEnemyColor, 0.5f);
                        }
                        else
                        {
                            playerDots[index].DOColor(Color.white, 0.5f);
                        }

                        index++;
                    }
                }
            }
            else // default
            {
                if (leader == localSwarmId)
                {
                    leaderIndicator.DOColor(leaderPlayerColor, 0.5f);
                }
                else
                {
                    leaderIndicator.DOColor(leaderEnemyColor, 0.5f);
                }

                // An empty score gives a leader of -1, which is not a key, so the indicator stays
                // where it is.
                if (score.ContainsKey(leader))
                {
                    // The leader's score is divided by TargetValue and clamped to 0..1. That value
                    // and the bar bounds go to Helpers.FXLinear to get the X position. For
                    // example, 50 of a 100 target gives 0.5, and 150 of 100 is clamped to 1.
                    leaderIndicator.transform.DOLocalMoveX(
                        Helpers.FXLinear(Mathf.Clamp(score[leader] / (float) currentMissionData.TargetValue, 0, 1), 0,
                            1, minBoundX, maxBoundX), 0.5f);
                }

                int index = 1; // starts from one as index 0 is always local player
                foreach (var key in keys)
                {
                    if (index >= playerDots.Count)
                        break;
                    if (key != localSwarmId)
                    {
                        if (key == leader)
                        {
                            playerDots[index].DOColor(leaderEnemyColor, 0.5f);
                        }
                        else
                        {
                            playerDots[index].DOColor(Color.white, 0.5f);
                        }

                        // Each enemy dot is placed by the same clamped score ratio as the
                        // indicator, so the dots and the indicator share one scale.
                        playerDots[index].transform.DOLocalMoveX(
                            Helpers.FXLinear(Mathf.Clamp(score[key] / (float) currentMissionData.TargetValue, 0, 1), 0,
                                1, minBoundX, maxBoundX), 0.5f);
                        index++;
                    }
                }

                // The local dot 0 is only moved when the local swarm has a score entry.
                if (score.ContainsKey(localSwarmId))
                {
                    playerDots[0].transform.DOLocalMoveX(
                        Helpers.FXLinear(Mathf.Clamp(score[localSwarmId] / (float) currentMissionData.TargetValue, 0, 1),
                            0, 1,
                            minBoundX, maxBoundX), 0.5f);
                }
            }
        }

        private void HandleOnLiveMissionTimerTicked(TimeSpan timeSpan, bool cooldown)
        {
            // Ticks only move dots while a mission is active and after the first score has
            // arrived.
            if (!isMissionActive)
            {
                return;
            }

            if (currentScore == null)
            {
                return;
            }

            // If the mission type is last man standing , update the player indicator
            if (currentMissionData.LiveMissionType == LiveMissionType.LastManStanding)
            {
                // Position follows elapsed time, not score. For example, a duration of 120 with 30
                // seconds remaining gives 90 elapsed seconds on the 0..120 range.
                float xPos = Helpers.FXLinear(
                    currentMissionData.DurationInSeconds - (float) timeSpan.TotalSeconds, 0,
                    currentMissionData.DurationInSeconds, minBoundX, maxBoundX);
                leaderIndicator.transform.DOLocalMoveX(xPos, 1);
                List<int> keys = new List<int>(currentScore.Keys.Count);
                int[] keysArray = new int[currentScore.Keys.Count];
                currentScore.Keys.CopyTo(keysArray, 0);
                keys.AddRange(keysArray);
                keys.Sort();
                // Dot 0 is reserved for the local player and enemies fill the other dots in
                // sorted key order, as in the score handler.
                int localSwarmId = SwarmGroupController.Instance.GetGroupId();
                int index = 1;
                foreach (var key in keys)
                {
                    if (key == localSwarmId)
                    {
                        // Only swarms with a score of zero or more keep advancing; dots of swarms
                        // that are out stay where they stopped.
                        if (currentScore[key] >= 0 && playerDots.Count > 0)
                            playerDots[0].transform.DOLocalMoveX(xPos, 1);
                        continue;
                    }
                    if (index >= playerDots.Count)
                        continue;
                    if (currentScore[key] >= 0)
                        playerDots[index].transform.DOLocalMoveX(
                            xPos,
                            1);
                    // The index grows for every enemy, including those that are out, so the dot
                    // order matches the score handler.
                    index++;
                }
            }

            // If mission is golden goat, update the player indicators up to maxBoundX - 10
            if (currentMissionData.LiveMissionType == LiveMissionType.GoldenGoat)
            {
                // The range ends 10 short of maxBoundX, which leaves room for the 10-unit lead
                // given below.
                float xPos = Helpers.FXLinear(
                    currentMissionData.DurationInSeconds - (float) timeSpan.TotalSeconds, 0,
                    currentMissionData.DurationInSeconds, minBoundX, maxBoundX - 10);
                leaderIndicator.transform.DOLocalMoveX(xPos + 10, 1);
                List<int> keys = new List<int>(currentScore.Keys.Count);
                int[] keysArray = new int[currentScore.Keys.Count];
                currentScore.Keys.CopyTo(keysArray, 0);
                keys.AddRange(keysArray);
                keys.Sort();
                // Here dots are filled from 0 in plain sorted key order, with no slot reserved for
                // the local swarm.
                int index = 0;
                foreach (var key in keys)
                {
                    if (index >= playerDots.Count)
                        break;
                    // Swarms with a positive score sit 10 units ahead of the rest, level with the
                    // leader indicator.
                    playerDots[index].transform.DOLocalMoveX(
                        xPos + (currentScore[key] <= 0 ? 0 : 10),
                        1);

                    index++;
                }
            }
        }

        private void HandleOnFlyingAnimationComplete()
        {
            // The pot text flashes green, turns white after one second, and counts from its shown
            // value to the pot cached at mission start.
            potScoreText.DOColor(Color.green, 0.2f);
            potScoreText.DOColor(Color.white, 0.2f).SetDelay(1f);
            DOTween.To(x => { potScoreText.text = ((int) x).ToString(); }, int.Parse(potScoreText.text),
                targetPotPoints, 1);
        }

        private int GetLeader(Dictionary<int, int> currentScore)
        {
            int leader = -1;
            // Starting at int.MinValue with a strict comparison means the first swarm in
            // enumeration order wins a tie, and an empty dictionary returns -1.
            int leadersScore = int.MinValue;
            foreach (KeyValuePair<int, int> score in currentScore)
            {
                if (score.Value > leadersScore)
                {
                    leadersScore = score.Value;
                    leader = score.Key;
                }
            }

            return leader;
        }

        private string GetPlayerNameBySwarmId(int swarmId)
        {
            SwarmGroupController swarmGroup = SwarmsController.Instance.GetSwarmGroupByID(swarmId);
            if (swarmGroup == null)
            {
                return "unknown";
            }

            return swarmGroup.GetPlayerName();
        }

        private int GetLastManStandingCount(Dictionary<int, int> score)
        {
            int count = 0;
            foreach (KeyValuePair<int, int> keyValuePair in score)
            {
                if (keyValuePair.Value == 0)
                {
                    count++;
                }
            }

            return count;
        }

        private void ResetProgress(bool isLiveMissionStarted)
        {
            // Dot 0 keeps its colour; every other dot returns to white at the left bound.
            for (int i = 0; i < playerDots.Count; i++)
            {
                Image dot = playerDots[i];
                dot.rectTransform.DOLocalMoveX(minBoundX, 0.5f);
                if (i > 0)
                    playerDots[i].DOColor(Color.white, 0.5f);
            }

            leaderIndicator.transform.DOLocalMoveX(minBoundX, 0.5f);
            leaderIndicator.DOColor(leaderPlayerColor, 0.5f);

            scoreRaceCanvas.DOFade(1f, 0.25f);
            winnerCanvas.DOFade(0f, 0.25f);
            noWinnerCanvas.DOFade(0f, 0.25f);

            // True caches the pot for the flying animation. False animates the pot text now, with
            // a green flash and a one-second count to the controller's current pot.
            if (isLiveMissionStarted)
            {
                targetPotPoints = LiveMissionController.Instance.GetCurrentScorePot();
            }
            else
            {
                potScoreText.DOColor(Color.green, 0.2f);
                potScoreText.DOColor(Color.white, 0.2f).SetDelay(1f);
                DOTween.To(x => { potScoreText.text = ((int) x).ToString(); }, int.Parse(potScoreText.text),
                    LiveMissionController.Instance.GetCurrentScorePot(), 1);
            }
        }
    }
}
