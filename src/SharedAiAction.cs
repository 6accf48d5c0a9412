/*
 * Behavior tree shared variable wrapping AiVision.AiAction, implicitly convertible from a value.
 */
using System;

[Serializable]
public class SharedAiAction : BehaviorDesigner.Runtime.SharedVariable<AiVision.AiAction>
{
    public static implicit operator SharedAiAction(AiVision.AiAction value) { return new SharedAiAction { Value = value }; }
}
