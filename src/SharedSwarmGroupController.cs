/*
 * Behavior tree shared variable wrapping a SwarmGroupController, implicitly convertible from an
 * instance.
 */
using System;
using JalraRia.SwarmLogic;

[Serializable]
public class SharedSwarmGroupController : BehaviorDesigner.Runtime.SharedVariable<SwarmGroupController>
{
    public static implicit operator SharedSwarmGroupController(SwarmGroupController value) { return new SharedSwarmGroupController { Value = value }; }
}
