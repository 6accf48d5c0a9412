/*
 * Behavior tree shared variable wrapping a SwarmController, implicitly convertible from an
 * instance.
 */
using System;
using JalraRia.SwarmLogic;

[Serializable]
public class SharedSwarmController : BehaviorDesigner.Runtime.SharedVariable<SwarmController>
{
    public static implicit operator SharedSwarmController(SwarmController value) { return new SharedSwarmController { Value = value }; }
}
