/*
 * Behavior tree shared variable wrapping AiVision, implicitly convertible from an instance.
 */
using System;

[Serializable]
public class SharedAiVision : BehaviorDesigner.Runtime.SharedVariable<AiVision>
{
    public static implicit operator SharedAiVision(AiVision value) { return new SharedAiVision { Value = value }; }
}
