/*
 * Condition that succeeds or fails at random, passing Probability as the chance to the dice roll
 * helper.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class WillDoAction : Conditional
{
    public SharedFloat Probability = 1.0f;

    public override TaskStatus OnUpdate()
    {
        return (Helpers.RollTwoFaceDiceWithChance(Probability.Value) == false ? TaskStatus.Failure : TaskStatus.Success);
    }
}
