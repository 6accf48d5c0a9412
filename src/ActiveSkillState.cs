/// <summary>
/// The states an active skill can be in: usable, cooling down, or unusable.
/// </summary>
public enum ActiveSkillState
{
    CanUse,
    CoolDown,
    NotUsable,
}
