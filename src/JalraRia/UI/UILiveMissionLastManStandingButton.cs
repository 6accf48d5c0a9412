/*
 * Moves the camera to the next living swarm group. If the camera follows a swarm, the list from
 * SwarmsController is searched for that group's id, and the first living group after it is
 * followed. If no group after it lives, no swarm is followed, or the id isn't in the list, the
 * first living group in the list is followed. With no living groups the camera target is left
 * unchanged.
 */
namespace JalraRia.UI
{
    using SwarmLogic;
    using UnityEngine;

    public class UILiveMissionLastManStandingButton : MonoBehaviour
    {
        private int currentFollowSwarmGroupID;

        public void ActionOnLiveMissionLastManStandingClicked()
        {
            bool updateTarget = false;
            if (CameraController.Instance.FollowSwarmTarget != null)
            {
                this.currentFollowSwarmGroupID = CameraController.Instance.FollowSwarmTarget.GetGroupId();

                // Turns true once the followed group has been passed, so only groups after it are
                // checked.
                bool skipFirstSwarm = false;
                foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
                {
                    if (skipFirstSwarm)
                    {
                        if (swarmGroup.IsAlive())
                        {
                            updateTarget = true;
                            CameraController.Instance.FollowSwarm(swarmGroup, false);
                            break;
                        }
                    }
                    else
                    {
                        if (this.currentFollowSwarmGroupID == swarmGroup.GetGroupId())
                        {
                            skipFirstSwarm = true;
                        }
                    }
                }
            }

            if (!updateTarget)
            {
                foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
                {
                    if (swarmGroup.IsAlive())
                    {
                        CameraController.Instance.FollowSwarm(swarmGroup, false);
                        break;
                    }
                }
            }
        }
    }
}
