/*
 * Condition that predicts whether the group's own range attack aimed at RangeAttackTargetPoint
 * would hit one of its own swarms. It fails when the group, a living target swarm, a non-zero
 * target point or the range attack skill is missing, and otherwise succeeds only if the impact
 * circle overlaps a swarm's predicted circle.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using JalraRia.ActiveSkills;
using JalraRia.SwarmLogic;

[BehaviorDesigner.Runtime.Tasks.TaskCategory("Swarm")]
public class WillMyRangeAttackHitMe : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedSwarmController TargetSwarm;

    public SharedVector3 RangeAttackTargetPoint;
    public SharedFloat TimeTillImpact;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;

        if (TargetSwarm.Value == null || TargetSwarm.Value.IsAlive() == false)
            return TaskStatus.Failure;

        // A zero vector is treated as no target point set.
        if (RangeAttackTargetPoint.Value == Vector3.zero)
            return TaskStatus.Failure;

        var skill = SwarmGroupController.Value.GetActiveSkill(ActiveSkillType.RangeAttack);
        if (skill == null)
            return TaskStatus.Failure;

        ActiveSkillRangeAttack.RangeAttackInfo attackInfo = ((ActiveSkillRangeAttack)skill).GetRangeAttackInfo();

        return (WillIHitMyself(RangeAttackTargetPoint.Value, attackInfo) == false ? TaskStatus.Failure : TaskStatus.Success);
    }

    private bool WillIHitMyself(Vector3 targetPoint, ActiveSkillRangeAttack.RangeAttackInfo attackInfo)
    {
        JalraRia.Circle attackRadius = new JalraRia.Circle() { Center = targetPoint, Radius = attackInfo.ImpactRadius };

        for (int i = 0; i < SwarmGroupController.Value.GetSwarms().Count; i++)
        {
            var swarmController = SwarmGroupController.Value.GetSwarms()[i];
            // Each swarm is placed where it is predicted to be after TimeTillImpact with its own
            // radius, so an overlap with the impact circle means the blast would reach it.
            var swarmCircle = new JalraRia.Circle() { Center = swarmController.GetPredictedSwarmPosition(TimeTillImpact.Value), Radius = swarmController.GetRadius() };
            if (swarmCircle.Intersects(attackRadius))
            {
                return true;
            }
        }

        return false;
    }
}
