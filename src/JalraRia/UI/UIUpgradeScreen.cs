using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// The upgrades screen that holds the hero, skill card, potion and treasure room pages. It
    /// hands itself to the treasure room, whose rewards fly to this screen's counters and tabs.
    /// </summary>
    public class UIUpgradeScreen : MonoBehaviour
    {
        [SerializeField]
        private UiTreasureRoom treasureRoom;

        [SerializeField]
        private Transform goldTarget;

        [SerializeField]
        private Transform rubiesTarget;

        [SerializeField]
        private Transform globesTarget;

        [SerializeField]
        private Transform potionTarget;

        [SerializeField]
        private Transform skillCardTarget;

        private void Awake()
        {
            if (treasureRoom != null)
            {
                treasureRoom.Init(this);
            }
        }

        /// <summary>
        /// Where a reward of the given type flies to: its counter, or the tab of its page. A type
        /// without a target (or an unset one) uses the screen's own position.
        /// </summary>
        public Vector3 GetChildObjectPosition(RewardType rewardType)
        {
            Transform target = null;
            switch (rewardType)
            {
                case RewardType.Gold:
                    target = goldTarget;
                    break;
                case RewardType.Rubies:
                    target = rubiesTarget;
                    break;
                case RewardType.Globes:
                    target = globesTarget;
                    break;
                case RewardType.Potion:
                    target = potionTarget;
                    break;
                case RewardType.Skill:
                    target = skillCardTarget;
                    break;
            }
            return target != null ? target.position : transform.position;
        }
    }
}
