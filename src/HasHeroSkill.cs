/*
 * A Behavior Designer conditional that reads the swarm group from a shared variable and maps its
 * HasAiHeroSkill answer to Success or Failure on every update.
 */
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// Succeeds when the group's hero has the chosen skill.
/// </summary>
[TaskCategory("Swarm")]
public class HasHeroSkill : Conditional
{
    public enum AiHeroSkill
    {
        InstantRangeAttack,
        Shield,
        Charge,
    }

    public SharedSwarmGroupController SwarmGroupController;
    public AiHeroSkill HeroSkill;

    public override TaskStatus OnUpdate()
    {
        // A missing shared variable, or one holding no controller, reports Failure instead of
        // dereferencing null.
        if (SwarmGroupController == null || SwarmGroupController.Value == null)
            return TaskStatus.Failure;

        return SwarmGroupController.Value.HasAiHeroSkill(HeroSkill) ? TaskStatus.Success : TaskStatus.Failure;
    }
}
