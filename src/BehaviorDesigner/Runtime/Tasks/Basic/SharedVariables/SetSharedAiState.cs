/*
 * Behavior tree action that copies the AiState held in targetValue into targetVariable and
 * succeeds in the same update.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
    [TaskCategory("Basic/SharedVariable")]
    [TaskDescription("Sets the AiState variable to the specified object. Returns Success.")]
    public class SetSharedAiState : Action
    {
        [Tooltip("The SharedAiState to set")]
        [RequiredField]
        public SharedAiState targetVariable;
        [Tooltip("The value to set the SharedAiState to")]
        public SharedAiState targetValue;

        public override TaskStatus OnUpdate()
        {
            targetVariable.Value = targetValue.Value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // Replaces both fields with new shared variables holding Idle through the implicit
            // conversion on SharedAiState.
            targetValue = AiStates.Idle;
            targetVariable = AiStates.Idle;
        }
    }
}
