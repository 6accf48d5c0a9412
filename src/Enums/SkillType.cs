namespace Enums
{
    public enum SkillType
    {
        Passive,
        Active,
    }
}
