/*
 * Condition that succeeds or fails at random, passing the Smartness skill of the group's bot
 * difficulty as the chance to the dice roll helper; fails without a group.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using JalraRia;
using JalraRia.SwarmLogic;

[BehaviorDesigner.Runtime.Tasks.TaskCategory("Swarm")]
public class WillDoTheRight : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;

        return (Helpers.RollTwoFaceDiceWithChance(SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.Smartness) == false ? TaskStatus.Failure : TaskStatus.Success);
    }
}
