/*
 * Behavior tree shared variable wrapping AiStates, implicitly convertible from a value.
 */
using System;

[Serializable]
public class SharedAiState : BehaviorDesigner.Runtime.SharedVariable<AiStates>
{
    public static implicit operator SharedAiState(AiStates value) { return new SharedAiState { Value = value }; }
}
