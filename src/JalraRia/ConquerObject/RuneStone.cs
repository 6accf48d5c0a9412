using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.ConquerObject
{
    /// <summary>
    /// A rune stone: the group that takes it gets a temporary buff of one of the stone's effects,
    /// picked at random (SwarmGroupController.AddTempBuff; Energy refills energy at once). The pick
    /// is seeded by the stone's view and its count of conquests, so every client picks the same.
    /// </summary>
    public class RuneStone : ConquerObject
    {
        [SerializeField]
        private BuffEffect.BuffEffectType[] possibleEffects =
        {
            BuffEffect.BuffEffectType.Attack,
            BuffEffect.BuffEffectType.Defense,
            BuffEffect.BuffEffectType.Speed,
            BuffEffect.BuffEffectType.Energy,
        };

        /// <summary>
        /// Strength of the buff: percent for Attack, Defense and Speed, points for Energy.
        /// </summary>
        [SerializeField]
        private int buffValue = 20;

        private int timesConquered;

        protected override void OnConquered(int groupId)
        {
            timesConquered++;
            if (possibleEffects == null || possibleEffects.Length == 0)
                return;

            SwarmGroupController group = SwarmsController.Instance != null ? SwarmsController.Instance.GetSwarmGroupByID(groupId) : null;
            if (group == null)
                return;

            int seed = (photonView != null ? photonView.viewID : 0) * 397 + timesConquered;
            int index = new System.Random(seed).Next(possibleEffects.Length);
            group.AddTempBuff(possibleEffects[index], buffValue);

            if (group == SwarmGroupController.Instance && GameController.Instance != null)
            {
                GameController.Instance.RegisterConqueredBuff();
            }
        }
    }
}
