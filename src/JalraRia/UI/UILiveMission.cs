/*
 * Keeps a live-mission panel up to date with a countdown, a mission title and a leader, progress
 * or winner line. OnEnable subscribes to static controller and score events, then reads the
 * controller's current mission and replays its score so a panel enabled mid-mission is filled at
 * once. Start and finish events set endTime from server UTC time, and SetTimer() counts down
 * toward it. Timer ticks write the remaining span they are given directly. The shared
 * currentMissionData decides how scores are shown, and ResetProgress clears the labels back to
 * their idle state between these steps.
 */
using UnityEngine;
using TMPro;

using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using System;
using System.Collections.Generic;

namespace JalraRia.UI
{
    public class UILiveMission : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI textTimer = null;

        [SerializeField]
        private TextMeshProUGUI textMissionTitle = null;

        [SerializeField]
        private TextMeshProUGUI textCurrentLeader = null;

        /// <summary>
        /// Null until OnEnable or a start event assigns it; the score handler does nothing while it
        /// is null.
        /// </summary>
        private LiveMissionData currentMissionData;
        /// <summary>
        /// Server-UTC instant the parameterless SetTimer counts toward: the mission end while a
        /// mission runs, or the next mission start after a finish.
        /// </summary>
        private DateTime endTime;
        private bool missionActive;

        #region Unity Events
        /// <summary>
        /// Subscribing happens before the current mission is read, so events raised from then on
        /// are handled as well.
        /// </summary>
        private void OnEnable()
        {
            LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
            LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;
            LiveMissionController.OnLiveMissionTimerTicked += HandleOnLiveMissionTimerTicked;
            LiveMissionScore.OnLiveMissionScoreChanged += HandleOnLiveMissionScoreChanged;

            LiveMission.LiveMission currentLiveMission = LiveMissionController.Instance.GetCurrentLiveMission();
            currentMissionData = currentLiveMission.LiveMissionData;

            ResetProgress();

            // The score is replayed only for a real mission type, because the None type has no
            // leader to show.
            if (currentMissionData.LiveMissionType != LiveMissionType.None)
            {
                HandleOnLiveMissionScoreChanged(currentLiveMission.GetLiveMissionScore());
            }
            
        }

        /// <summary>
        /// The handlers are removed from the static events so that a disabled panel no longer
        /// receives them.
        /// </summary>
        private void OnDisable()
        {
            LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
            LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
            LiveMissionController.OnLiveMissionTimerTicked -= HandleOnLiveMissionTimerTicked;
            LiveMissionScore.OnLiveMissionScoreChanged -= HandleOnLiveMissionScoreChanged;
        }
        #endregion

        #region Event Handlers
        private void HandleOnLiveMissionStarted(LiveMissionData liveMissionData)
        {
            DebugController.Log("### UILiveMission - LiveMissionStarted");
            currentMissionData = liveMissionData;
            // For example, with server time T and DurationInSeconds 300, endTime is T plus 300
            // seconds.
            endTime = TimeController.Instance.CurrentServerUTCTime.AddSeconds(currentMissionData.DurationInSeconds);
            SetTimer();

            missionActive = true;

            // The key is built from the enum name, for example "LiveMission.GoldenGoat.Title".
            textMissionTitle.text = Helpers.GetLocalizedString("LiveMission." + currentMissionData.LiveMissionType + ".Title");


            ResetProgress();

            // For GoldenGoat the leader is read from the controller's current mission score, not
            // from an event payload.
            if (liveMissionData.LiveMissionType == LiveMissionType.GoldenGoat)
            {
                Dictionary<int, int> score = LiveMissionController.Instance.CurrentLiveMission.GetLiveMissionScore();
                int leaderId = GetLeader(score);

                // GetLeader returns -1 only for an empty score dictionary.
                if (leaderId == -1)
                {
                    textCurrentLeader.text = string.Empty;
                    return;
                }

                textCurrentLeader.text = GetPlayerNameBySwarmId(leaderId);
            }
        }

        /// <summary>
        /// After a finish the countdown runs to the next mission using the balancing delay. The
        /// winner text comes from GetLastWinner on the controller.
        /// </summary>
        private void HandleOnLiveMissionFinished(string winnername, int winnerId)
        {
            missionActive = false;

            endTime = TimeController.Instance.CurrentServerUTCTime.AddSeconds(Balancing.Instance.LiveMissionDelayBetweenMissions);
            SetTimer();

            ResetProgress();
            textCurrentLeader.text = "Winner: " + LiveMissionController.Instance.GetLastWinner();
        }

        /// <summary>
        /// The score maps ids to values and may arrive from the static score event or from the
        /// replays in OnEnable.
        /// </summary>
        private void HandleOnLiveMissionScoreChanged(Dictionary<int, int> score)
        {
            if (currentMissionData == null)
            {
                return;
            }

            if (currentMissionData.LiveMissionType == LiveMissionType.None)
            {
                // reset progress
                ResetProgress();
                return;
            }

            int leaderId = GetLeader(score);

            if (leaderId == -1)
            {
                textCurrentLeader.text = string.Empty;
                return;
            }

            // The LastManStanding line counts entries with value 0 against all entries. For
            // example, {1:0, 2:3, 3:0} gives "2/3".
            if (currentMissionData.LiveMissionType == LiveMissionType.LastManStanding)
            {
                int lastManStandingCount = GetLastManStandingCount(score);
                textCurrentLeader.text = lastManStandingCount + "/" + score.Count;
            }
            else
            {
                textCurrentLeader.text = GetPlayerNameBySwarmId(leaderId);
                // A leader score of 0 means nobody has scored yet. For an all-zero score,
                // GetLeader still picks the first entry because 0 is greater than int.MinValue, so
                // the line is blanked here.
                if (score[leaderId] == 0)
                {
                    textCurrentLeader.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Controller ticks supply the remaining span directly. The title shows the None text
        /// during cooldown or when there is no data, and the short title otherwise.
        /// </summary>
        private void HandleOnLiveMissionTimerTicked(TimeSpan timeSpan, bool cooldown)
        {
            SetTimer(timeSpan);
            if (cooldown || currentMissionData == null)
            {
                textMissionTitle.text = Helpers.GetLocalizedString("LiveMission.None.Title");
            }
            else
            {
                textMissionTitle.text = Helpers.GetLocalizedString("LiveMission." + currentMissionData.LiveMissionType + ".Title.Short");
            }
        }

        /// <summary>
        /// The remaining time is endTime minus the current server time, so it is negative once
        /// endTime has passed.
        /// </summary>
        private void SetTimer()
        {
            DateTime currentTimestamp = TimeController.Instance.CurrentServerUTCTime;
            TimeSpan timeSpan = endTime - currentTimestamp;

            textTimer.text = Helpers.GetMinutesAndSecondsStringFromTimeSpan(timeSpan);
        }

        private void SetTimer(TimeSpan timeSpan)
        {
            textTimer.text = Helpers.GetMinutesAndSecondsStringFromTimeSpan(timeSpan);
        }

        #endregion

        #region Helper methods
        /// <summary>
        /// Starting from int.MinValue, any first entry wins. The strict comparison lets ties keep
        /// the entry met first in enumeration. For example, {5:2, 8:2} returns 5 if 5 is enumerated
        /// first.
        /// </summary>
        private int GetLeader(Dictionary<int, int> currentScore)
        {
            int currentLeader = -1;
            int score = int.MinValue;

            foreach (KeyValuePair<int, int> keyValuePair in currentScore)
            {
                if (keyValuePair.Value > score)
                {
                    score = keyValuePair.Value;
                    currentLeader = keyValuePair.Key;
                }
            }

            return currentLeader;
        }

        /// <summary>
        /// If no swarm group is found for the id, "unknown" is shown instead of a name.
        /// </summary>
        private string GetPlayerNameBySwarmId(int swarmId)
        {
            SwarmGroupController swarmGroupController = SwarmLogic.SwarmsController.Instance.GetSwarmGroupByID(swarmId);
            if (swarmGroupController == null)
            {
                return "unknown";
            }

            return swarmGroupController.GetPlayerName();
        }

        /// <summary>
        /// Counts the entries whose value is exactly 0.
        /// </summary>
        private int GetLastManStandingCount(Dictionary<int, int> score)
        {
            int amount = 0;
            foreach (KeyValuePair<int, int> keyValuePair in score)
            {
                if (keyValuePair.Value == 0)
                {
                    amount++;
                }
            }
            return amount;
        }

        /// <summary>
        /// Clears the leader, sets the timer placeholder and shows the None title. When the mission
        /// type is None, a non-empty last winner replaces the blank leader line.
        /// </summary>
        private void ResetProgress()
        {
            textCurrentLeader.text = string.Empty;
            textTimer.text = "--:--";
            textMissionTitle.text = Helpers.GetLocalizedString("LiveMission.None.Title");

            if (currentMissionData != null && currentMissionData.LiveMissionType == LiveMissionType.None)
            {
                // reset progress to show last winner
                string winnerName = LiveMissionController.Instance.GetLastWinner();
                if (!string.IsNullOrEmpty(winnerName))
                {
                    textCurrentLeader.text = "Winner: " + winnerName;
                }
                
            }
        }
        #endregion
    }
}
