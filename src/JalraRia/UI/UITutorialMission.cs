/*
 * Shows the current tutorial mission's title and description in a panel that is hidden while
 * certain tutorial dialogs are open. Mission-created and mission-updated events refill the texts.
 * Opening dialogs 3, 5 or 11 hides the panel, and closing dialogs 2, 4 or 10 shows it again after
 * a delay.
 */
using Enums;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// UI component of Tutorial mission.
    /// </summary>
    public class UITutorialMission : MonoBehaviour
    {
        [SerializeField] private GameObject tutorialMissionContent = null;
        [SerializeField] private TextMeshProUGUI tutorialMissionTitleText = null;
        [SerializeField] private TextMeshProUGUI tutorialMissionDescriptionText = null;

        private void OnEnable()
        {
            // Starts hidden on every enable; only a dialog-close event shows it again.
            tutorialMissionContent.SetActive(false);

            FjordUIDialog.OnTutorialDialogOpened += HandleOnTutorialDialogOpened;
            FjordUIDialog.OnTutorialDialogClosed += HandleOnTutorialDialogClosed;
            MissionController.OnMissionCreated += HandleOnMissionCreated;
            MissionController.OnMissionUpdate += HandleOnMissionUpdate;
            MissionController.OnMissionComplete += HandleOnMissionComplete;
        }

        private void OnDisable()
        {
            FjordUIDialog.OnTutorialDialogOpened -= HandleOnTutorialDialogOpened;
            FjordUIDialog.OnTutorialDialogClosed -= HandleOnTutorialDialogClosed;
            MissionController.OnMissionCreated -= HandleOnMissionCreated;
            MissionController.OnMissionUpdate -= HandleOnMissionUpdate;
            MissionController.OnMissionComplete -= HandleOnMissionComplete;
        }

        private void HandleOnTutorialDialogOpened(int dialogIndex)
        {
            switch(dialogIndex)
            {
                case 3:
                case 5:
                case 11:
                    DeactivateTutorialMissionContent();
                    break;
            }
        }

        private void HandleOnTutorialDialogClosed(int dialogIndex)
        {
            switch(dialogIndex)
            {
                case 2:
                case 4:
                case 10:
                    // Invoke calls the method by its string name, so renaming
                    // ActivateTutorialMissionContent would stop the panel from reappearing, with
                    // no compile error.
                    Invoke("ActivateTutorialMissionContent", 6f); //6 means reward arrow delay and animation times
                    break;
            }
        }

        private void DeactivateTutorialMissionContent()
        {
            tutorialMissionContent.SetActive(false);
        }

        private void ActivateTutorialMissionContent()
        {
            tutorialMissionContent.SetActive(true);
        }

        private void HandleOnMissionCreated(Mission mission)
        {
            SetMission(mission);
        }

        private void HandleOnMissionUpdate(Mission mission)
        {
            SetMission(mission);
        }

        private void HandleOnMissionComplete(Mission mission)
        {}

        private void SetMission(Mission mission)
        {
            if(mission == null)
                return;

            // The title key is the description key plus ".Title"; for a DescriptionKey of "A" the
            // lookup is "A.Title".
            tutorialMissionTitleText.text = ScriptLocalization.Get($"{mission.DescriptionKey}.Title");
            // The mission with id "7" takes its description from a fixed key instead of its own
            // DescriptionKey; its title still uses the mission's key.
            if(mission.MissionID == "7")
            {
                tutorialMissionDescriptionText.text = ScriptLocalization.Get("LiveMission.KillerKing.Desc");
            }
            else
            {
                tutorialMissionDescriptionText.text = ScriptLocalization.Get(mission.DescriptionKey);
            }

            // Runs after every create and update, so each text refresh is followed by a finish
            // check.
            MissionController.Instance.CheckFinishMission();
        }
    }
}
