namespace JalraRia.ActiveSkills
{
    // Read as an int from the skill data's "Type" field (ActiveSkillData.Parse), which defaults to
    // 0: None is 0, the "no skill" value. Skill-card skills first, then the heroes' skills.
    public enum ActiveSkillType
    {
        None = 0,
        RangeAttack = 1,
        Split = 2,
        Speed = 3,
        Sword = 4,
        Schild = 5,
        Dragon = 6,
        LightningStrike = 7,
        ProtectiveShield = 8,
        Teleporter = 9,
        TerrorGoat = 10,
    }
}
