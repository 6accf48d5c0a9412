/*
 * Behavior tree condition deciding whether a swarm group splits its army. It fails while the split
 * cooldown runs or while the strongest swarm is not above the split threshold. Otherwise a
 * dangerous enemy in alert range that faces the group makes it succeed at once; if the AI only
 * splits when it is the biggest around, a known enemy at least as strong as the group's weakest
 * swarm makes it fail.
 */
using BehaviorDesigner.Runtime.Tasks;
using JalraRia.SwarmLogic;

[BehaviorDesigner.Runtime.Tasks.TaskCategory("Swarm")]
public class IsWillingToSplitArmy : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;

        if (SwarmGroupController.Value.AiVision == null)
            return TaskStatus.Failure;

        if (UnityEngine.Time.time < SwarmGroupController.Value.AiVision.GetNextPossibleAiSplitTime())
            return TaskStatus.Failure;

        if (SwarmGroupController.Value.GetStrongestSwarmStrength() <= SwarmGroupController.Value.AiVision.GetSplitArmyThreshold())
            return TaskStatus.Failure;

        // Any non-null dangerous enemy for which IsEnemyFacingMe with 45 holds is enough to
        // succeed, skipping the size check below.
        var dangerousEnemies = SwarmGroupController.Value.AiVision.GetDangerousEnemiesWithinRange(AiVisualDistance.Alert);
        if (dangerousEnemies != null
            && dangerousEnemies.Count > 0)
        {
            for (int i = 0; i < dangerousEnemies.Count; i++)
            {
                if (dangerousEnemies[i] == null)
                    continue;

                if (AiVision.IsEnemyFacingMe(SwarmGroupController.Value, dangerousEnemies[i].Swarm, 45))
                {
                    return TaskStatus.Success;
                }
            }
        }

        if (SwarmGroupController.Value.AiVision.OnlySplitArmyIfBiggestAround() == true)
        {
            var biggestEnemy = SwarmGroupController.Value.AiVision.GetBiggestKnownEnemySwarm();
            if (biggestEnemy != null)
            {
                if (biggestEnemy.Swarm.GetSwarmStrength() >= SwarmGroupController.Value.GetWeakestSwarmStrength())
                {
                    return TaskStatus.Failure;
                }
            }
        }

        //all checks passed, willing to split our army
        return TaskStatus.Success;
    }
}
