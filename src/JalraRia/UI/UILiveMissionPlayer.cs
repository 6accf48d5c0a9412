/*
 * Drives one text label with the local player's mission line. That line can show live-mission
 * progress, the countdown during cooldown, or tutorial mission messages. OnEnable subscribes to
 * live-mission, mission-controller and tutorial-dialog events, and each handler overwrites the
 * same label, so whichever fires last is what the player sees. The shared currentLiveMissionData
 * selects the progress format. All text goes through I2 localization: SetText substitutes
 * "[value]" into the localized string, and SetTutorialText appends ": " and the points.
 */
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using TMPro;
using UnityEngine;

namespace JalraRia.UI
{
    public class UILiveMissionPlayer : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI playerMissionText = null;

        /// <summary>
        /// Compared by reference with the controller's current data and replaced when they differ.
        /// </summary>
        private LiveMissionData currentLiveMissionData;

        #region Unity Events
        private void OnEnable()
        {
            LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
            LiveMissionScore.OnLiveMissionScoreChanged += HandleOnLiveMissionScoreChanged;
            LiveMissionController.OnLiveMissionTimerTicked += HandleOnLiveMissionTimerTicked;
            MissionController.OnMissionCreated += HandleOnMissionCreated;
            MissionController.OnMissionUpdate += HandleOnMissionUpdate;
            MissionController.OnMissionComplete += HandleOnMissionComplete;

            FjordUIDialog.OnTutorialDialogOpened += HandleOnTutorialDialogOpened;
            FjordUIDialog.OnTutorialDialogClosed += HandleOnTutorialDialogClosed;

            LiveMission.LiveMission currentLiveMission = LiveMissionController.Instance.GetCurrentLiveMission();
            if (currentLiveMissionData != currentLiveMission.LiveMissionData)
            {
                currentLiveMissionData = currentLiveMission.LiveMissionData;
            }

            // The tutorial check comes first: during the tutorial the score is never replayed
            // here, and the start text is shown only while the step is 1 or lower.
            if (TutorialController.Instance.IsInTutorial)
            {
                if (TutorialController.Instance.CurrentTutorialStep <= 1)
                {
                    SetTutorialText("Tutorial.Mission.Start", string.Empty);
                }
            }
            else if (currentLiveMissionData.LiveMissionType != LiveMissionType.None)
            {
                HandleOnLiveMissionScoreChanged(currentLiveMission.GetLiveMissionScore());
            }
        }

        private void OnDisable()
        {
            LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
            LiveMissionScore.OnLiveMissionScoreChanged -= HandleOnLiveMissionScoreChanged;
            LiveMissionController.OnLiveMissionTimerTicked -= HandleOnLiveMissionTimerTicked;
            MissionController.OnMissionCreated -= HandleOnMissionCreated;
            MissionController.OnMissionUpdate -= HandleOnMissionUpdate;
            MissionController.OnMissionComplete -= HandleOnMissionComplete;

            FjordUIDialog.OnTutorialDialogOpened -= HandleOnTutorialDialogOpened;
            FjordUIDialog.OnTutorialDialogClosed -= HandleOnTutorialDialogClosed;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Only cooldown ticks change the label, showing the whole seconds left with "N0". For
        /// example, 42.6 seconds shows as "43".
        /// </summary>
        private void HandleOnLiveMissionTimerTicked(System.TimeSpan timespan, bool cooldown)
        {
            if (cooldown)
            {
                SetText("LiveMission.NextIn", timespan.TotalSeconds.ToString("N0"));
            }
        }

        private void HandleOnLiveMissionStarted(LiveMissionData liveMissionData)
        {
            currentLiveMissionData = liveMissionData;

            // The controller's current mission data takes precedence over the event payload when
            // the two differ.
            LiveMission.LiveMission currentLiveMission = LiveMissionController.Instance.GetCurrentLiveMission();
            if (currentLiveMissionData != currentLiveMission.LiveMissionData)
            {
                currentLiveMissionData = currentLiveMission.LiveMissionData;
            }

            if (currentLiveMissionData.LiveMissionType != LiveMissionType.None)
            {
                HandleOnLiveMissionScoreChanged(currentLiveMission.GetLiveMissionScore());
            }
        }

        /// <summary>
        /// The local player's value is looked up by Photon player ID and stays 0 when the ID is
        /// absent.
        /// </summary>
        private void HandleOnLiveMissionScoreChanged(System.Collections.Generic.Dictionary<int, int> score)
        {
            int targetValue = 0;
            if (score.ContainsKey(PhotonNetwork.player.ID))
            {
                targetValue = score[PhotonNetwork.player.ID];
            }

            switch (currentLiveMissionData.LiveMissionType)
            {
                case LiveMissionType.GoldenGoat:
                    // A value of exactly 1 selects the flee text; any other value, 0 included,
                    // selects the chase text.
                    if(targetValue == 1)
                    {
                        SetText("LiveMission.GoldenGoat.ProgressFlee", string.Empty);
                    }
                    else
                    {
                        SetText("LiveMission.GoldenGoat.ProgressChase", string.Empty);
                    }
                    break;

                case LiveMissionType.LastManStanding:
                    // The count of zero-valued entries is shown against the room maximum from
                    // Balancing. For example, three zeros with a maximum of 8 gives "3/8".
                    int lastManStandingCount = GetLastManStandingCount(score);
                    SetText("LiveMission." + currentLiveMissionData.LiveMissionType + ".Progress", lastManStandingCount + "/" + Balancing.Instance.MaxPlayersPerRoomCount);
                    break;

                default:
                    // For other types, the player's own value is shown over the mission's
                    // TargetValue, for example "4/10".
                    SetText("LiveMission." + currentLiveMissionData.LiveMissionType + ".Progress", targetValue + "/" + currentLiveMissionData.TargetValue);
                    break;
            }
        }

        private void HandleOnMissionCreated(Mission mission)
        {
            // Creation is handled exactly like an update, so a new mission shows its progress at
            // once.
            HandleOnMissionUpdate(mission);
        }

        private void HandleOnMissionUpdate(Mission mission)
        {
            // Only the listed mission IDs write progress, and only while they are not done. Other
            // IDs leave the label unchanged.
            switch (mission.MissionID)
            {
                case "2":
                case "3":
                case "7":
                case "11":
                    if (!mission.IsDone())
                    {
                        SetTutorialText(mission.DescriptionKey + ".Title", mission.CurrentValue + "/" + mission.TargetValue);    
                    }
                    break;
            }
        }

        private void HandleOnMissionComplete(Mission mission)
        {
            // Completion changes the label only during the tutorial.
            if (TutorialController.Instance.IsInTutorial)
            {
                SetTutorialText("Tutorial.Mission.Done", string.Empty);
            }
        }

        private void HandleOnTutorialDialogOpened(int currentTutorialIndex)
        {
            // Only dialog index 10 opening changes the label.
            switch (currentTutorialIndex)
            {
                case 10:
                    SetTutorialText("Tutorial.Mission.Done", string.Empty);
                    break;
            }
        }


        private void HandleOnTutorialDialogClosed(int currentTutorialIndex)
        {
            // Only dialog index 9 closing changes the label.
            switch (currentTutorialIndex)
            {
                case 9:
                    SetTutorialText("Tutorial.Sword", string.Empty);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Counts the entries whose value is exactly 0, and returns 0 for an empty score.
        /// </summary>
        private int GetLastManStandingCount(System.Collections.Generic.Dictionary<int, int> score)
        {
            int amount = 0;
            foreach (System.Collections.Generic.KeyValuePair<int, int> keyValuePair in score)
            {
                if (keyValuePair.Value == 0)
                {
                    amount++;
                }
            }
            return amount;
        }

        private void SetTutorialText(string locaKey, string points)
        {
            // With empty points only the localized text is shown; otherwise it becomes, for
            // example, "Text: 3/5".
            if (string.IsNullOrEmpty(points))
            {
                playerMissionText.text = I2.Loc.ScriptLocalization.Get(locaKey);
            }
            else
            {
                playerMissionText.text = I2.Loc.ScriptLocalization.Get(locaKey) + ": " + points;
            }
        }

        private void SetText(string locaKey, string value)
        {
            string missionText = I2.Loc.ScriptLocalization.Get(locaKey);
            // Every "[value]" occurrence is replaced. A string without the placeholder is shown
            // unchanged, so the value is dropped.
            missionText = missionText.Replace("[value]", value);
            playerMissionText.text = missionText;
        }
    }
}
