using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.ConquerObject
{
    /// <summary>
    /// A power-up on the battlefield: the group that takes it gets its power-up (a random one when
    /// randomize is set) into its PowerUpManager, through OnPowerUpCollected.
    /// </summary>
    public class PowerUp : ConquerObject
    {
        public enum PowerUpType
        {
            None = 0,
            Bomb = 1,
            BoidMagnet = 2,
            PowerStar = 3,
        }

        public delegate void OnPowerUpCollectedHandler(int consumerId, PowerUpType powerUpType, Vector3 origin, bool randomize);

        public static event OnPowerUpCollectedHandler OnPowerUpCollected;

        [SerializeField]
        private PowerUpType powerUpType = PowerUpType.Bomb;

        [SerializeField]
        private bool randomize;

        protected override void OnConquered(int groupId)
        {
            if (OnPowerUpCollected != null)
            {
                OnPowerUpCollected(groupId, powerUpType, transform.position, randomize);
            }

            SwarmGroupController group = SwarmsController.Instance != null ? SwarmsController.Instance.GetSwarmGroupByID(groupId) : null;
            if (group != null && group == SwarmGroupController.Instance && GameController.Instance != null)
            {
                GameController.Instance.RegisterConqueredBuff();
            }
        }
    }
}
