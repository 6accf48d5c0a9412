/*
 * Behavior tree shared variable wrapping an Obstacle, implicitly convertible from an instance.
 */
using System;
using JalraRia.Environment;

[Serializable]
public class SharedObstacle : BehaviorDesigner.Runtime.SharedVariable<Obstacle>
{
    public static implicit operator SharedObstacle(Obstacle value) { return new SharedObstacle { Value = value }; }
}
