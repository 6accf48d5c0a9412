/*
 * Behavior tree shared variable wrapping AiVision.AiHeroSkill, implicitly convertible from a
 * value.
 */
using System;

[Serializable]
public class SharedAiHeroSkill : BehaviorDesigner.Runtime.SharedVariable<AiVision.AiHeroSkill>
{
    public static implicit operator SharedAiHeroSkill(AiVision.AiHeroSkill value) { return new SharedAiHeroSkill { Value = value }; }
}
