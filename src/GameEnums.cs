/// <summary>
/// Declares the game's named integer codes for screens, in-game buttons and events, missions,
/// rewards, skills, upgrades and related states. Every member has an explicit number, so a cast
/// between int and one of these types goes by that number, not by declaration order, and
/// renumbering a member changes what any stored or exchanged integer means. default(T) is the
/// member numbered 0 where one exists, and types whose numbering begins at 1 default to an unnamed
/// 0.
/// </summary>
public enum GameScreen
{
    MainScreen = 0,
    Lobby = 1,
    Hero = 2,
    Forge = 3,
    Shop = 4,
    Tavern = 5,
    Options = 6,
    Battle = 7,
    Loading = 8,
    Waiting = 9,
    Leaderboard = 10,
    ForgeVideoMiniGame = 11,
    Offerwall = 12,
    Empty = 13,
    Home = 14,
    Main = 15,
    MainMenu = 16,
    Map = 17,
    MapResult = 18,
    Campaigns = 19,
    Upgrades = 20,
    Potions = 21,
    SkillCardMenu = 22,
    TreasureChamber = 23,
    VideoSkillRepair = 24,
    StoreCurrency = 25,
    StoreHeroes = 26,
    Stats = 27,
    Clan = 28,
    LeagueJoin = 29,
}

public enum IngameButtonType
{
    Split = 0,
    RangeAttack = 1,
    Hero = 2,
}

public enum IngameEventCondition
{
    PointsFirstOver = 0,
    PointsFirstToNextOver = 1,
    PointsFirstToFinish = 2,
}

public enum IngameEventGoal
{
    KillLeader = 0,
}

public enum IngameEventType
{
    HeadHunter = 0,
}

public enum LeaderboardStatus
{
    Active = 0,
    Ready = 1,
    Leave = 2,
    Inactive = 3,
}

/// <summary>
/// Locked is 0, so a zero-initialized LockState field reads as Locked until it is set.
/// </summary>
public enum LockState
{
    Locked = 0,
    Unlocked = 1,
}

/// <summary>
/// Numbering starts at 1, as in MissionTarget and MissionType, so default(MissionMode) is 0, which
/// names no member, and Enum.IsDefined returns false for it.
/// </summary>
public enum MissionMode
{
    Generic = 1,
    Tutorial = 2,
    Repeatable = 3,
}

public enum MissionTarget
{
    Camp = 1,
    Combat = 2,
    Gold = 3,
    Relict = 4,
    Soldier = 5,
    Treasure = 6,
    RuneStone = 7,
    Move = 8,
    Split = 9,
    Army = 10,
    Tree = 11,
    RangeInit = 12,
    RangeFire = 13,
    ReachStrength10 = 14,
    LegionRespawn3 = 15,
    LegionRespawn5 = 16,
    NoEnergyLeft = 17,
    CriticalHit = 18,
    BattleWon = 19,
    PowerUp = 20,
    NugrimUsage = 21,
    BjornUsage = 22,
    MjoelnarUsage = 23,
    BoidMagnetUsage = 24,
    RangeAttackKill = 25,
    RangeAttackBombRemoval = 26,
    PlayWithGoat = 27,
    PlayWithDragon = 28,
    PlayWithBallista = 29,
    PlayWithCatapult = 30,
    PlayWithDoubleTrouble = 31,
    PlayWithHerolikeWork = 32,
    RentASkill = 33,
    RespawnWithPotion = 34,
    KillWithNurgrimHeroSkill = 35,
    DefendWithBjornHeroSkill = 36,
    KillWithMjolnarHeroSkill = 37,
    KillWithPowerStar = 38,
    KillWithBomb = 39,
    KillWithBombByRangeAttack = 40,
    KillWithSplit = 41,
    SplitUsageWhilePowerStar = 42,
    SplitMaxUsage = 43,
    KillWithPoisonCloud = 44,
    /// <summary>
    /// Nothing is 45, not 0, so an unset MissionTarget (value 0) is not Nothing and prints as "0".
    /// </summary>
    Nothing = 45,
}

public enum MissionType
{
    Battle = 1,
    MapProp = 2,
    Hero = 3,
    PowerUp = 4,
    RangeAttack = 5,
    Forge = 6,
    Potion = 7,
    Split = 8,
    KillAmount = 9,
}

public enum Ownership
{
    Open = 0,
    Owning = 1,
}

public enum PentagonType
{
    Regular = 1,
    Preview = 2,
}

public enum PlayerStatus
{
    Offline = 0,
    Online = 1,
    Playing = 2,
}

[System.Serializable]
public enum RewardType
{
    None = 0,
    Gold = 1,
    Rubies = 2,
    XP = 3,
    Legion = 4,
    Potion = 5,
    IabItem = 6,
    VideoAd = 7,
    Globes = 8,
    Skill = 9,
}

/// <summary>
/// Values run row by row over a 3x3 grid, value = row * 3 + column; for example LowerMiddle is 2 *
/// 3 + 1 = 7 and Middle is 1 * 3 + 1 = 4.
/// </summary>
public enum ScreenPosition
{
    UpperLeft = 0,
    UpperMiddle = 1,
    UpperRight = 2,
    Left = 3,
    Middle = 4,
    Right = 5,
    LowerLeft = 6,
    LowerMiddle = 7,
    LowerRight = 8,
}

/// <summary>
/// Starts at 1, so a zero-filled SinkType names no member.
/// </summary>
public enum SinkType
{
    Chest = 1,
    Gold = 2,
    Rubies = 3,
    Legion = 4,
    Forge = 5,
    Hero = 6,
    Potion = 7,
    Promo = 8,
}

/// <summary>
/// Members are declared from 4 down to 0, but Enum.GetValues returns them sorted by value, so
/// Attack comes first.
/// </summary>
public enum SkillPentagonType
{
    Special = 4,
    Defense = 3,
    Distance = 2,
    Direct = 1,
    Attack = 0,
}

public enum SkillState
{
    Open = 0,
    Upgrading = 1,
    Done = 2,
    Rented = 3,
    Premium = 4,
    Locked = 5,
}

public enum SwarmFormation
{
    Circle = 0,
}

public enum ToolTipType
{
    Skill = 1,
    Potion = 2,
    Powerup = 3,
    Hero = 4,
}

public enum UpgradeConditonType
{
    None = 0,
    HeroLevel = 1,
    NationLevel = 2,
    Upgrade = 3,
    Skill = 4,
}

public enum UpgradeEffectType
{
    None = 0,
    AttackPower = 1,
    Defense = 2,
    Speed = 3,
    GoldRate = 4,
    XpRate = 5,
    EnergyMax = 6,
    EnergyRegeneration = 7,
    RangeAttackPower = 8,
    RangeAttackSpeed = 9,
    RangeAttackDelay = 10,
    SplitTime = 11,
    SplitCoolDown = 12,
    SplitSpeedUp = 13,
    HeroSkillCoolDown = 14,
    RangeAttackCoolDown = 15,
    CameraZoom = 16,
}
