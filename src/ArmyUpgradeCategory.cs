/// <summary>
/// Categories of army upgrades; Combat is the only one defined.
/// </summary>
public enum ArmyUpgradeCategory
{
    Combat,
}
