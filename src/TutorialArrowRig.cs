/*
 * Turns a tutorial arrow animation on when tutorial dialog 21 closes, unless its swarm belongs to
 * the player, and off when mission "10" completes.
 */
using UnityEngine;
using JalraRia.UI;

public class TutorialArrowRig : MonoBehaviour
{
    [SerializeField] private Animator currentAnimator;
	[SerializeField] private SwarmController currentSwarmController;

	private void OnEnable()
    {
        // Handlers are subscribed only while enabled, so a disabled rig ignores dialog and mission
        // events.
        FjordUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
		MissionController.OnMissionComplete += OnMissionComplete;
	}

	private void OnDisable()
    {
        FjordUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
		MissionController.OnMissionComplete -= OnMissionComplete;
	}

    private void OnTutorialDialogClosed(int dialogIndex)
	{
		switch (dialogIndex)
		{
            case 21:
				if (!currentSwarmController.IsPlayerSwarm())
				{
					currentAnimator.enabled = true;
				}
				break;
		}
    }

	private void OnMissionComplete(Mission mission)
	{
		switch (mission.MissionID)
		{
		case "10":
			currentAnimator.enabled = false;
			break;
		}
	}
}
