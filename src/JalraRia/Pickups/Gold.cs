using UnityEngine;

namespace JalraRia.Pickups
{
    /// <summary>
    /// A gold piece on the battlefield (laid out by GoldController): the first live swarm to touch
    /// it takes its amount; the local player's pieces count as gold collected in the session.
    /// </summary>
    public class Gold : PickupBase
    {
        public delegate void OnGoldCollectedHandler(int groupId, int amount);

        public static event OnGoldCollectedHandler OnGoldCollected;

        /// <summary>
        /// Position-based id from GoldController, the same on every client.
        /// </summary>
        public int ID;

        [SerializeField]
        private int amount = 1;

        public override bool CanBePickedUpBy(SwarmController swarmController)
        {
            return gameObject.activeSelf && swarmController != null && swarmController.ParentGroup != null && swarmController.IsAlive();
        }

        public override void OnPickup(SwarmController swarmController)
        {
            gameObject.SetActive(false);

            if (swarmController.ParentGroup == SwarmGroupController.Instance && GameController.Instance != null)
            {
                GameController.Instance.AddCollectedGold(amount);
            }

            if (OnGoldCollected != null)
            {
                OnGoldCollected(swarmController.GetGroupId(), amount);
            }
        }
    }
}
