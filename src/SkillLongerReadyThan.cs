/*
 * Condition that succeeds once MinSecondsPassed seconds have passed since the group's AI skill for
 * AiAction became ready, and fails without a group.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using JalraRia.SwarmLogic;

[BehaviorDesigner.Runtime.Tasks.TaskCategory("Swarm")]
public class SkillLongerReadyThan : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedAiAction AiAction;
    public float MinSecondsPassed;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;

        float readyTime = SwarmGroupController.Value.AiVision.GetReadyTimeOfAiSkill(AiAction.Value);
        // Example: ready at 10 s with MinSecondsPassed 2 succeeds from time 12 on.
        return (UnityEngine.Time.time >= readyTime + MinSecondsPassed ? TaskStatus.Success : TaskStatus.Failure);
    }
}
