using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.ConquerObject
{
    /// <summary>
    /// A camp of mercenaries: the group that takes it gets its soldiers, spread over the group's
    /// swarms and coming from the camp. Its off-screen indicator is shown on demand (camp race).
    /// </summary>
    public class MercenaryCamp : ConquerObject
    {
        public delegate void OnMercenaryCampConqueredHandler(MercenaryCamp camp, int groupId);

        public static event OnMercenaryCampConqueredHandler OnMercenaryCampConquered;

        [SerializeField]
        private int mercenaryCount = 10;

        /// <summary>
        /// Child object that reports the camp to the off-screen indicators while active.
        /// </summary>
        [SerializeField]
        private GameObject indicator;

        public void SetIndicatorActivity(bool setToActive)
        {
            if (indicator != null)
            {
                indicator.SetActive(setToActive);
            }
        }

        protected override void OnConquered(int groupId)
        {
            SwarmGroupController group = SwarmsController.Instance != null ? SwarmsController.Instance.GetSwarmGroupByID(groupId) : null;
            if (group != null)
            {
                var swarms = group.GetSwarms();
                int aliveCount = 0;
                foreach (SwarmController swarm in swarms)
                {
                    if (swarm != null && swarm.IsAlive())
                        aliveCount++;
                }

                // Each live swarm gets an equal share; the first ones get the rest of the division.
                int given = 0;
                foreach (SwarmController swarm in swarms)
                {
                    if (swarm == null || !swarm.IsAlive())
                        continue;

                    int share = mercenaryCount / aliveCount + (given < mercenaryCount % aliveCount ? 1 : 0);
                    given++;
                    if (share > 0)
                        swarm.AddBoidsFromMercenary(share, new[] { transform.position }, true);
                }

                if (group == SwarmGroupController.Instance && GameController.Instance != null)
                {
                    GameController.Instance.RegisterConqueredCamp();
                }
            }

            if (OnMercenaryCampConquered != null)
            {
                OnMercenaryCampConquered(this, groupId);
            }
        }
    }
}
