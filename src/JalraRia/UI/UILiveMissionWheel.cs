/*
 * Shows a text view of live missions with a dropdown for starting one. Start fills the dropdown
 * with every LiveMissionType name, and TriggerLiveMission casts the selected index back to the
 * enum and asks the controller to start that mission. The mission and score texts follow start,
 * finish and score events subscribed in OnEnable, which also shows the current mission type and
 * score at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UILiveMissionWheel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI missionText;

        [SerializeField] private TextMeshProUGUI scoreText;

        [SerializeField] private Dropdown dropdown;

        private StringBuilder stringBuilder;

        public void TriggerLiveMission()
        {
            // The option index is used as the enum value, so this needs the enum values to run 0,
            // 1, 2 and so on in the same order as Enum.GetValues, which sorts them by value.
            LiveMissionType type = (LiveMissionType) dropdown.value;
            LiveMissionController.Instance.TriggerLiveMission(type);
        }

        void Start()
        {
            dropdown.ClearOptions();
            LiveMissionType[] values = (LiveMissionType[]) Enum.GetValues(typeof(LiveMissionType));
            List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();
            foreach (LiveMissionType value in values)
            {
                data.Add(new Dropdown.OptionData()
                {
                    text = value.ToString()
                });
            }

            dropdown.options = data;
        }

        private void OnEnable()
        {
            LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
            LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;

            LiveMissionScore.OnLiveMissionScoreChanged += HandlOnLiveMissionScoreChanged;
            missionText.text = LiveMissionController.Instance.GetCurrentLiveMissionType().ToString();
            Dictionary<int, int> score = LiveMissionController.Instance.GetCurrentLiveMissionScore();
            // A null score means no score is available yet, so the score text is left unchanged.
            if (score != null)
            {
                HandlOnLiveMissionScoreChanged(score);
            }
        }

        private void OnDisable()
        {
            LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
            LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
            LiveMissionScore.OnLiveMissionScoreChanged -= HandlOnLiveMissionScoreChanged;
        }

        public void HandleOnLiveMissionFinished(string winner, int winnerId)
        {
            // On finish the label reads "Winner:" and the winner's name replaces the score list
            // until the next start or score change.
            missionText.text = "Winner:";
            scoreText.text = winner;
        }

        public void HandleOnLiveMissionStarted(LiveMissionData missionData)
        {
            missionText.text = missionData.LiveMissionType.ToString();
            scoreText.text = string.Empty;
        }

        public void HandlOnLiveMissionScoreChanged(Dictionary<int, int> score)
        {
            // A new builder on each call writes one "name : score" line per swarm in dictionary
            // order, for example "Name : 3". Ids with no swarm show as unknown.
            stringBuilder = new StringBuilder();
            foreach (KeyValuePair<int, int> keyValuePair in score)
            {
                stringBuilder.Append(GetPlayerNameBySwarmId(keyValuePair.Key));
                stringBuilder.Append(" : ");
                stringBuilder.Append(keyValuePair.Value);
                stringBuilder.Append(System.Environment.NewLine);
            }

            scoreText.text = stringBuilder.ToString();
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
    }
}
