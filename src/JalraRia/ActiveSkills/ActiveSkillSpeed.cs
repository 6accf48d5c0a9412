using UnityEngine;

namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// Speed buff that lasts while its skill health holds, losing one point every Optional ticks.
    /// </summary>
    public class ActiveSkillSpeed : ActiveSkill
    {
        private int TickCount;

        public override void InitSkillData(ActiveSkillData skillData)
        {
            base.InitSkillData(skillData);
            SwarmGroupController.HasHeroicWorkAttitude = true;
            // Damage is read as a percentage bonus: a Damage of 25 gives a speed factor of (100 +
            // 25) / 100 = 1.25.
            SwarmGroupController.ChangeSwarmUpgradeValue(BuffEffect.BuffEffectType.Speed, ((100 + skillData.Damage) / 100f));
            SwarmGroupController.SetActiveSkillFX(ActiveSkillType.Speed, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            TimeController.OnTickAction += HandleOnTickAction;
            SwarmGroupController.SetActiveSkillFX(ActiveSkillType.Speed, true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            TimeController.OnTickAction -= HandleOnTickAction;
            SwarmGroupController.SetActiveSkillFX(ActiveSkillType.Speed, false);
        }

        /// <summary>
        /// The buff is undone on destroy, not on disable, so a disable and re-enable keeps the
        /// speed: the speed that InitSkillData added is taken off again. The null check covers a
        /// controller torn down first.
        /// </summary>
        private void OnDestroy()
        {
            if (SwarmGroupController != null)
            {
                SwarmGroupController.HasHeroicWorkAttitude = false;
                SwarmGroupController.ChangeSwarmUpgradeValue(BuffEffect.BuffEffectType.Speed, -((100 + ActiveSkillData.Damage) / 100f));
            }
        }

        private void HandleOnTickAction()
        {
            TickCount++;
            // If Optional is 0 or less, health drops on every tick: the player's card for the
            // player's army, the army's own copy for the others.
            if (TickCount >= ActiveSkillData.Optional)
            {
                ReduceSkillHealth();
                TickCount = 0;
            }
        }
    }
}
