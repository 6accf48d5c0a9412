/*
 * Gives a swarm group a dragon attack skill. InitSkillData marks the group as having a dragon and
 * adds a dragon special boid to each swarm, sized by the group strength; OnDisable clears the flag
 * again. When UseSkill passes the base check, the attack spends skill health, starts the cool down
 * and raises OnUseActiveSkillDragon. Then, for each swarm, it spawns a dragon target zone at that
 * swarm's dragon boid and plays the fire animation toward the swarm's heading.
 */
using UnityEngine;
using System.Collections.Generic;
using JalraRia;
using JalraRia.ActiveSkills;
using JalraRia.FX;
using JalraRia.LiveMission;
using JalraRia.Tutorial;
using JalraRia.UI;
using JalraRia.SwarmLogic;

public class ActiveSkillDragon : ActiveSkill
{
    #region Events
    /// <summary>
    /// Raised when the dragon attack is used.
    /// </summary>
    public static event OnUseActiveSkillDragonHandler OnUseActiveSkillDragon;

    public delegate void OnUseActiveSkillDragonHandler();

    #endregion

    #region Methods

    /// <summary>
    /// Inits the skill data.
    /// </summary>
    /// <param name="skillData">Skill data.</param>
    public override void InitSkillData(JalraRia.ActiveSkills.ActiveSkillData skillData)
    {
        base.InitSkillData(skillData);

        SwarmGroupController.HasDragon = true;

        // add special boid to all swarms
        List<SwarmController> swarms = SwarmGroupController.GetSwarms();
        foreach (var swarm in swarms)
        {
            swarm.AddSpecialBoid(BoidPool.PoolType.Dragon, SwarmGroupController.GetGroupStrength());
        }
    }

    /// <summary>
    /// Uses the skill.
    /// </summary>
    public override bool UseSkill(object param)
    {
        // The param is ignored and null goes to the base check; a false result skips the whole
        // attack, so no skill health is spent.
        if (!base.UseSkill(null))
        {
            return false;
        }

        FireDragonAttack();
        return true;
    }

    /// <summary>
    /// Raises the disable event.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        SwarmGroupController.HasDragon = false;
    }

    /// <summary>
    /// Fires the dragon attack.
    /// </summary>
    void FireDragonAttack()
    {
        ReduceSkillHealth();

        StartCoolDown();

        if (OnUseActiveSkillDragon != null)
        {
            OnUseActiveSkillDragon();
        }

        Vector3 spawnPosition = Vector3.zero;
        Vector3 direction = Vector3.zero;
        List<SwarmController> swarms = SwarmGroupController.GetSwarms();
        foreach (var swarm in swarms)
        {
            direction = swarm.GetSwarmDirection();
            spawnPosition = swarm.GetSpecialBoidPosition(Boid.BoidType.Dragon);
            // Only the height is fixed at 2.5; x and z come from the swarm's own dragon boid, so
            // each swarm fires from its own position.
            spawnPosition.y = 2.5f;

            UnitCreator.Instance.CreateDragonAttackTargetZone(spawnPosition, direction, ActiveSkillData.Damage, ActiveSkillData.Speed, SwarmGroupController.GetGroupId());
            swarm.SetAnimationToBoids(SwarmController.SwarmAnimation.Fire, direction);
        }
    }

    #endregion
}
