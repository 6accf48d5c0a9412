using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The running match of the local player: restart and cancel with their events, the player's
/// kills, deaths and points, the boids, gold and XP gained in the session (the part from buff
/// multipliers kept apart as bonus), the rank and its rewards, and what the player conquered.
/// The session's gold and points are saved with the game.
/// </summary>
public class GameController : MonoBehaviour
{
    public delegate void OnRestartHandler();
    public delegate void OnPrepareCancelGameHandler();
    public delegate void OnCancelGameHandler(bool forceCancel);
    public delegate void OnGamePointsChangedHandler(int points);

    public static event OnRestartHandler OnRestart;
    /// <summary>
    /// Raised first when a match is left, while the scene still stands (timers stop, swarms freeze).
    /// </summary>
    public static event OnPrepareCancelGameHandler OnPrepareCancelGame;
    /// <summary>
    /// Raised when the match is left; forceCancel is true when the player chose to leave.
    /// </summary>
    public static event OnCancelGameHandler OnCancelGame;
    public static event OnGamePointsChangedHandler OnGamePointsChanged;

    public static GameController Instance;

    /// <summary>
    /// One culture for the numbers shown in the game, so "N0" groups digits the same on every device.
    /// </summary>
    public static readonly CultureInfo CultureInfo = CultureInfo.InvariantCulture;

    /// <summary>
    /// Seconds between OnPrepareCancelGame and OnCancelGame when the match is left with a transition.
    /// </summary>
    [SerializeField] private float cancelTransitionSeconds = 1f;

    /// <summary>
    /// Gold for the final rank: entry 0 for rank 1, and so on; ranks past the end get nothing.
    /// </summary>
    public List<int> GoldMatchRanking = new List<int>();

    private uint gamePoints;

    /// <summary>
    /// Set when the match is left (CancelGame); a canceled match gets no rank rewards.
    /// </summary>
    public bool GameCanceled { get; set; }

    public PhotonPlayer PlayerOfTheMatch { get; set; }

    public uint GamePoints
    {
        get { return gamePoints; }
        set
        {
            bool changed = gamePoints != value;
            gamePoints = value;
            if (changed && OnGamePointsChanged != null)
            {
                OnGamePointsChanged((int)value);
            }
        }
    }

    public int Kills { get; private set; }
    public int Deaths { get; private set; }
    public int ConqueredBuffs { get; private set; }
    public int ConqueredCamps { get; private set; }
    public int ConqueredTreasures { get; private set; }
    public int CollectedBoids { get; private set; }

    /// <summary>
    /// The player's rank in the match's leaderboard, 1 for the leader; 0 before it is known.
    /// </summary>
    public int CurrentRank { get; private set; }

    public int XpGetSession { get; private set; }
    public int BonusXpGetSession { get; private set; }
    public int GoldCollectedInSession { get; set; }
    public int BonusGoldCollectedInSession { get; private set; }

    public int LevelNationAtMatchStart { get; private set; }
    public int XpNationAtMatchStart { get; private set; }
    public int LevelHeroAtMatchStart { get; private set; }
    public int XpHeroAtMatchStart { get; private set; }

    private Coroutine cancelRoutine;
    private bool hasMatchStartValues;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// A new match begins: all match and session counters start from zero. Raises OnRestart.
    /// </summary>
    public void RestartGame()
    {
        GameCanceled = false;
        PlayerOfTheMatch = null;
        CurrentRank = 0;
        Kills = 0;
        Deaths = 0;
        ConqueredBuffs = 0;
        ConqueredCamps = 0;
        ConqueredTreasures = 0;
        CollectedBoids = 0;
        XpGetSession = 0;
        BonusXpGetSession = 0;
        GoldCollectedInSession = 0;
        BonusGoldCollectedInSession = 0;
        GamePoints = 0u;
        hasMatchStartValues = false;

        if (OnRestart != null)
        {
            OnRestart();
        }
    }

    /// <summary>
    /// The player's army enters the match (again after a respawn): the first time in a match the
    /// levels and XP of nation and hero are kept as the match start values for the result screen.
    /// </summary>
    public void StartNewRound()
    {
        if (hasMatchStartValues || Player.Instance == null || Player.Instance.CurrentNation == null)
        {
            return;
        }

        Nation nation = Player.Instance.CurrentNation;
        LevelNationAtMatchStart = nation.Level;
        XpNationAtMatchStart = nation.GetCurrentXp();

        Hero hero = nation.GetCurrentHero();
        if (hero != null)
        {
            LevelHeroAtMatchStart = hero.Level;
            XpHeroAtMatchStart = hero.CurrentXp;
        }
        hasMatchStartValues = true;
    }

    /// <summary>
    /// Leaves the match: OnPrepareCancelGame at once, then OnCancelGame, after the transition
    /// time when withTransition is set, else right away.
    /// </summary>
    public void CancelGame(bool forceCancel, bool withTransition = true)
    {
        GameCanceled = true;

        if (cancelRoutine != null)
        {
            StopCoroutine(cancelRoutine);
            cancelRoutine = null;
        }

        if (OnPrepareCancelGame != null)
        {
            OnPrepareCancelGame();
        }

        if (withTransition && cancelTransitionSeconds > 0f && gameObject.activeInHierarchy)
        {
            cancelRoutine = StartCoroutine(RaiseCancelGameAfterTransition(forceCancel));
        }
        else
        {
            RaiseCancelGame(forceCancel);
        }
    }

    private IEnumerator RaiseCancelGameAfterTransition(bool forceCancel)
    {
        yield return new WaitForSeconds(cancelTransitionSeconds);
        cancelRoutine = null;
        RaiseCancelGame(forceCancel);
    }

    private void RaiseCancelGame(bool forceCancel)
    {
        SaveValues();

        if (OnCancelGame != null)
        {
            OnCancelGame(forceCancel);
        }
    }

    public void SetPlayerRank(int rank)
    {
        CurrentRank = rank;
    }

    public void RegisterKill()
    {
        Kills++;
    }

    public void RegisterDeath()
    {
        Deaths++;
    }

    public void RegisterConqueredCamp()
    {
        ConqueredCamps++;
    }

    public void RegisterConqueredBuff()
    {
        ConqueredBuffs++;
    }

    public void AddCollectedBoids(int amount)
    {
        if (amount > 0)
        {
            CollectedBoids += amount;
        }
    }

    /// <summary>
    /// Gold picked up in the match; what the player's gold multiplier adds on top counts as bonus.
    /// </summary>
    public void AddCollectedGold(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        GoldCollectedInSession += amount;
        BonusGoldCollectedInSession += GetBonusPart(amount, GetPlayerModifiers() == null ? 1f : GetPlayerModifiers().Gold);
    }

    /// <summary>
    /// Notes XP won in the match and gives it (with the bonus of the player's XP multiplier) to the
    /// player's nation and hero, so the game result shows the level it reached.
    /// </summary>
    public void RegisterAndGiveXpGain(int xp)
    {
        if (xp <= 0)
        {
            return;
        }

        int bonus = GetBonusPart(xp, GetPlayerModifiers() == null ? 1f : GetPlayerModifiers().Xp);
        XpGetSession += xp;
        BonusXpGetSession += bonus;

        if (Player.Instance != null && Player.Instance.CurrentNation != null)
        {
            Nation nation = Player.Instance.CurrentNation;
            nation.AddNationXp(xp + bonus);
            if (nation.GetCurrentHero() != null)
            {
                nation.GetCurrentHero().AddXp(xp + bonus);
            }
        }
    }

    /// <summary>
    /// XP for the final rank (Balancing's XpMatchRanking, rank 1 first); none for a canceled match.
    /// </summary>
    public int CalcRankXp()
    {
        if (GameCanceled || CurrentRank <= 0 || Balancing.Instance == null || Balancing.Instance.XpMatchRanking == null)
        {
            return 0;
        }

        return CurrentRank <= Balancing.Instance.XpMatchRanking.Count ? Balancing.Instance.XpMatchRanking[CurrentRank - 1] : 0;
    }

    /// <summary>
    /// Gold for the final rank (GoldMatchRanking, rank 1 first); none for a canceled match.
    /// </summary>
    public int CalcRankGold()
    {
        if (GameCanceled || CurrentRank <= 0 || CurrentRank > GoldMatchRanking.Count)
        {
            return 0;
        }

        return GoldMatchRanking[CurrentRank - 1];
    }

    private static ArmyUpgradeEffect GetPlayerModifiers()
    {
        return SwarmGroupController.Instance != null ? SwarmGroupController.Instance.SwarmUpgrades : null;
    }

    /// <summary>
    /// The part a multiplier adds to an amount, e.g. 100 at 1.2 gives 20; none below 1.
    /// </summary>
    private static int GetBonusPart(int amount, float modifier)
    {
        return modifier > 1f ? Mathf.RoundToInt(amount * (modifier - 1f)) : 0;
    }

    /// <summary>
    /// Restores the session's points and gold, from ObscuredPrefs when json is null.
    /// </summary>
    public void LoadValues(JSONObject json = null)
    {
        if (json == null)
        {
            GamePoints = (uint)Mathf.Max(0, ObscuredPrefs.GetInt("SessionGamePoints", 0));
            GoldCollectedInSession = ObscuredPrefs.GetInt("SessionGold", 0);
            BonusGoldCollectedInSession = ObscuredPrefs.GetInt("SessionBonusGold", 0);
        }
        else
        {
            int points;
            int gold;
            int bonusGold;
            json.GetField(out points, "GamePoints", 0);
            json.GetField(out gold, "Gold", 0);
            json.GetField(out bonusGold, "BonusGold", 0);
            GamePoints = (uint)Mathf.Max(0, points);
            GoldCollectedInSession = gold;
            BonusGoldCollectedInSession = bonusGold;
            SaveValues();
        }
    }

    /// <summary>
    /// Stores the session's points and gold in ObscuredPrefs and returns them as JSON.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject json = new JSONObject();

        ObscuredPrefs.SetInt("SessionGamePoints", (int)GamePoints);
        json.AddField("GamePoints", (int)GamePoints);

        ObscuredPrefs.SetInt("SessionGold", GoldCollectedInSession);
        json.AddField("Gold", GoldCollectedInSession);

        ObscuredPrefs.SetInt("SessionBonusGold", BonusGoldCollectedInSession);
        json.AddField("BonusGold", BonusGoldCollectedInSession);

        return json;
    }
}
