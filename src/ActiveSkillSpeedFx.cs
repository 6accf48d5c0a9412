/*
 * Switches a swarm's speed effect between a small and a big variant by swarm strength. Only events
 * for this swarm's group are handled. OnEnable always starts with the small one.
 */
using UnityEngine;
using JalraRia.SwarmLogic;

public class ActiveSkillSpeedFx : MonoBehaviour
{
    public SwarmController CurrentSwarmController;
    [SerializeField]
    private GameObject smallFx;
    [SerializeField]
    private GameObject bigFx;

    private void OnEnable()
    {
        smallFx.SetActive(true);
        bigFx.SetActive(false);
        SwarmController.OnSwarmStrengthChanged += HandleOnSwarmStrengthChanged;
    }

    private void OnDisable()
    {
        SwarmController.OnSwarmStrengthChanged -= HandleOnSwarmStrengthChanged;
    }

    private void HandleOnSwarmStrengthChanged(int ownerId, bool increased, int newStrength)
    {
        if (ownerId != CurrentSwarmController.ParentGroup.GetGroupId())
        {
            return;
        }
        // A strength of 5 or less shows the small effect, and 6 or more shows the big one. The
        // threshold sits on both lines, so they must change together.
        smallFx.SetActive(CurrentSwarmController.GetSwarmStrength() <= 5);
        bigFx.SetActive(CurrentSwarmController.GetSwarmStrength() > 5);
    }
}
