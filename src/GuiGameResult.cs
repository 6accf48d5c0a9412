/*
 * Plays the end-of-match results screen. OnEnable stops the battle timer, records the player's
 * rank, reads the nation and hero levels at match start, raises OnGameResultKnown, sets both
 * progress bars to their pre-battle fill and starts ShowResult. The coroutine runs three stages in
 * order: nation XP, hero XP (only with a current hero), then gold. Each stage fires an animator
 * trigger, fills the earned, rank and bonus labels, and counts a total up with a DOTween tween. A
 * level-up hides the window and pauses the sequence until a UILevelUpHero or UILevelUpNation
 * closed event clears waitForCloseLevelUp one second later.
 */
using System.Collections;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using JalraRia.UI.Feedback;

public class GuiGameResult : MonoBehaviour
{
    public delegate void OnGameResultKnownHandler(int points, int pointsNeededForWin, int rank);
    public delegate void OnGameResultRewardShownHandler(RewardType rewardType);
    public static event OnGameResultKnownHandler OnGameResultKnown;
    public static event OnGameResultRewardShownHandler OnGameResultRewardShown;

    [SerializeField] Animator animator;
    [SerializeField] GameObject ContentWindow;
    [SerializeField] GameObject cultureContent;
    [SerializeField] GameObject heroContent;
    [SerializeField] GameObject rewardContent;

    [SerializeField] Text textEarnedNationXp;
    [SerializeField] Text textRankNationXp;
    [SerializeField] Text textBonusNationXp;
    [SerializeField] Text textCombinedNationXp;
    [SerializeField] Text textEarnedHeroXp;
    [SerializeField] Text textRankHeroXp;
    [SerializeField] Text textBonusHeroXp;
    [SerializeField] Text textCombinedHeroXp;
    
    [SerializeField] Text collectedGoldLabel;
    [SerializeField] Text rankGoldLabel;
    [SerializeField] Text bonusGoldLabel;
    [SerializeField] Text combinedGoldLabel;
    
    [SerializeField] Image imageNation;
    [SerializeField] Sprite[] spritesNation;
    [SerializeField] Image fillbarNationXpImage;
    [SerializeField] Image fillbarNationXpNewImage;
    [SerializeField] Text fillbarNationLabel;

    [SerializeField] Image imageHero;
    [SerializeField] Image imageHeroIcon;
    [SerializeField] Image fillbarHeroImage;
    [SerializeField] Image fillbarHeroNewImage;
    [SerializeField] Text fillbarHeroLabel;
    [SerializeField] DOTweenVisualManager doTweenVisualManagerGoldPotion;
    
    [SerializeField] Sprite spriteFillbarNormal;
    [SerializeField] Sprite spriteFillbarMaxLevel;
    [SerializeField] GameObject goFxMaxLevelNation;
    [SerializeField] GameObject goFxMaxLevelHero;
    
    [SerializeField] private float delayToOpenLevelUp = 2f;
    /// <summary>
    /// Captured on enable, so the rank sent with OnGameResultKnown uses the state at the moment the
    /// screen opened.
    /// </summary>
    private bool gameCanceled;
    /// <summary>
    /// Set after a level-up animation; ShowResult polls it every 0.1 s, and SetEndOfWait clears it.
    /// </summary>
    private bool waitForCloseLevelUp;
    private Hero hero;
    private Nation nation;
    
    /// <summary>
    /// Match-start levels decide whether each bar animates or is drawn full with the max-level
    /// sprite.
    /// </summary>
    private int nationLevelAtGameStart;
    private int heroLevelAtGameStart;
    
    /// <summary>
    /// During the tutorial the battle is left directly; otherwise the leaderboard result is shown
    /// next.
    /// </summary>
    public void ActionClose()
    {
        if (TutorialController.Instance.IsInTutorial)
        {
            GUIController.Instance.ActionLeaveBattle();
        }
        else
        {
            GUIController.Instance.ShowLeaderboardResult();
        }
    }

    private void HandleOnLevelUpClosed()
    {
        // Delays clearing the wait flag by one second; the string must match the SetEndOfWait
        // method name.
        Invoke("SetEndOfWait", 1);
    }

    private void SetEndOfWait()
    {
        waitForCloseLevelUp = false;
    }

    private void HideWindow()
    { 
        animator.SetTrigger("StartIdle");
    }

    /// <summary>
    /// Unsubscribes from the level-up close events and clears the screen so a hidden result screen
    /// no longer reacts.
    /// </summary>
    private void OnDisable()
    {
        UILevelUpHero.OnLevelUpHeroClosed -= HandleOnLevelUpClosed;
        UILevelUpNation.OnLevelUpNationClosed -= HandleOnLevelUpClosed;
        
        ResetScreen();
    }

    private void OnEnable()
    {
        UILevelUpHero.OnLevelUpHeroClosed += HandleOnLevelUpClosed;
        UILevelUpNation.OnLevelUpNationClosed += HandleOnLevelUpClosed;
        
        TimeController.Instance.StopBattleTimer();
        // The rank is computed before the event below is raised, so CurrentRank is already current
        // when listeners receive it.
        GameController.Instance.SetPlayerRank(LeaderboardController.Instance.CalcCurrentPlayerRank());

        gameCanceled = GameController.Instance.GameCanceled;

        ResetScreen();
        
        if (OnGameResultKnown != null)
        {
            // A canceled game reports rank 0.
            OnGameResultKnown((int)GameController.Instance.GamePoints,
            Balancing.Instance.PointsNeededToWinRound,
            gameCanceled ? 0 : GameController.Instance.CurrentRank);            
        }
        
        nationLevelAtGameStart = GameController.Instance.LevelNationAtMatchStart;
        nation = Player.Instance.CurrentNation;

        // spritesNation needs at least three entries. The second upgrade check runs last, so when
        // both upgrades qualify, index 2 wins.
        imageNation.sprite = spritesNation[0];
        if (UpgradeController.Instance != null)
        {
            if (UpgradeController.Instance.CheckSpecificUpgradeForState(1006, UpgradeState.Done) ||
                UpgradeController.Instance.CheckSpecificUpgradeForState(1006, UpgradeState.Rented) ||
                UpgradeController.Instance.CheckSpecificUpgradeForState(1006, UpgradeState.Premium))
            {
                imageNation.sprite = spritesNation[1];
            }

            if (UpgradeController.Instance.CheckSpecificUpgradeForState(1206, UpgradeState.Done) ||
                UpgradeController.Instance.CheckSpecificUpgradeForState(1206, UpgradeState.Rented) ||
                UpgradeController.Instance.CheckSpecificUpgradeForState(1206, UpgradeState.Premium))
            {
                imageNation.sprite = spritesNation[2];
            }
        }
        
        hero = nation.GetCurrentHero();
        if (hero != null)
        {
            heroLevelAtGameStart = GameController.Instance.LevelHeroAtMatchStart;
            
            // Loads "HeroIcons/<Icon>_big" and "_small"; both sprites must exist under a Resources
            // folder.
            imageHero.sprite = Resources.Load<Sprite>("HeroIcons/" + hero.Icon + "_big");
            imageHeroIcon.sprite = Resources.Load<Sprite>("HeroIcons/" + hero.Icon + "_small");
        }

        SetProgressbarAtStart();

        StartCoroutine(ShowResult());
    }

    /// <summary>
    /// Kills the named tweens without completing them and blanks the labels. An exception stops the
    /// remaining steps and is logged only as a warning.
    /// </summary>
    private void ResetScreen()
    {
        try
        {
            if (doTweenVisualManagerGoldPotion != null)
            {
                doTweenVisualManagerGoldPotion.enabled = false;
                doTweenVisualManagerGoldPotion.gameObject.SetActive(false);
            }
            
            DOTween.Kill("AnimateNationXp", false);
            DOTween.Kill("AnimateHeroXp", false);
            DOTween.Kill("AnimateGold", false);
            
            textEarnedNationXp.text = string.Empty;
            textRankNationXp.text = string.Empty;
            textBonusNationXp.text = string.Empty;
            textCombinedNationXp.text = "0";

            textEarnedHeroXp.text = string.Empty;
            textRankHeroXp.text = string.Empty;
            textBonusHeroXp.text = string.Empty;
            textCombinedHeroXp.text = "0";

            collectedGoldLabel.text = string.Empty;
            rankGoldLabel.text = string.Empty;
            bonusGoldLabel.text = string.Empty;
            combinedGoldLabel.text = "0";

            cultureContent.SetActive(false);
            heroContent.SetActive(false);

            goFxMaxLevelHero.SetActive(false);
            goFxMaxLevelNation.SetActive(false);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Catch Exception on GuiGameResult.ResetScreen(): " + e);
        }
    }

    /// <summary>
    /// Below max level, the fill is the XP at match start divided by the XP required for the start
    /// level, e.g. 150 of 300 gives 0.5. At max level, 1 of 1 draws a full bar with the max sprite.
    /// </summary>
    private void SetProgressbarAtStart()
    {
        if (hero != null)
        {
            if (heroLevelAtGameStart < hero.MaxLevel)
            {
                fillbarHeroImage.sprite = spriteFillbarNormal;            
                int xpRequiredForNextLevel = hero.GetRequiredXpForLevel(GameController.Instance.LevelHeroAtMatchStart);
                int xpBeforeBattle = GameController.Instance.XpHeroAtMatchStart;
                
                SetHeroProgressBar(xpBeforeBattle, 0, xpRequiredForNextLevel);
            }
            else
            {
                fillbarHeroImage.sprite = spriteFillbarMaxLevel;
                SetHeroProgressBar(1, 0, 1);                
            }
        }
        
        if (nationLevelAtGameStart < nation.MaxLevel)
        {
            fillbarNationXpImage.sprite = spriteFillbarNormal;
            int xpRequiredForNextLevel = nation.GetRequiredXpForLevel(GameController.Instance.LevelNationAtMatchStart);
            int xpBeforeBattle = GameController.Instance.XpNationAtMatchStart;
            
            SetNationProgressBar(xpBeforeBattle, 0, xpRequiredForNextLevel);
        }
        else
        {
            fillbarNationXpImage.sprite = spriteFillbarMaxLevel;
            SetNationProgressBar(1, 0, 1);
        }
    }

    private IEnumerator ShowResult()
    {
        
          /// COLTURE 
        animator.SetTrigger("StartShowCulture");
        yield return new WaitForSeconds(.5f);
        
        int sessionXp = GameController.Instance.XpGetSession;
        
        int rankXp = GameController.Instance.CalcRankXp();

        // Fills the nation labels, starts the total counter tween and raises
        // OnGameResultRewardShown with XP.
        SetNationXpResults(sessionXp, rankXp);
        
        SetNationXpResults(sessionXp, rankXp);
        
        
        // Falls back to the player's current nation if none was stored when the screen opened.
        if (nation == null)
        {
            nation = Player.Instance.CurrentNation;
        }
        
        if (nationLevelAtGameStart < nation.MaxLevel)
        {
            fillbarNationLabel.text = string.Empty;
            
            if (nation.HasLeveledUp)
            {
                // The unfilled fraction doubles as the tween duration, so a bar at 0.7 fills to
                // the top in 0.3 s.
                float timeReduced = 1 - fillbarNationXpImage.fillAmount;
                
                fillbarNationXpNewImage.DOFillAmount(1, timeReduced).SetDelay(0.2f);
          
                if (!nation.HasMaxLevel())
                {
                    float delay = 0.2f + timeReduced;
                    
                    // Waits out the 0.2 s delay, the fill time and another 0.2 s before emptying
                    // both bars.
                    yield return new WaitForSeconds(delay + 0.2f);
                    
                    // Set Progressbar to 0
                    fillbarNationXpImage.fillAmount = 0;
                    fillbarNationXpNewImage.fillAmount = 0;
                    
                    yield return new WaitForSeconds(0.1f);

                    // Animate new Progressbar
                    fillbarNationXpNewImage.DOFillAmount(nation.GetLevelProgress(), nation.GetLevelProgress());
                }
                else
                {
                    // Reaching max level: waits for the fill, then shows the max-level sprite and
                    // effect.
                    yield return new WaitForSeconds(timeReduced);
                    fillbarNationXpImage.sprite = spriteFillbarMaxLevel;
                    goFxMaxLevelNation.SetActive(true);
                }
                
                yield return new WaitForSeconds(2f);
                // The flag is raised before the window hides; the loop below holds the coroutine
                // until the level-up popup's close handler clears it.
                waitForCloseLevelUp = true;
                
                HideWindow();
            
                nation.HasLeveledUp = false;
            }
            else
            {
                // Without a level-up, the new bar moves to the current progress over one second.
                fillbarNationXpNewImage.DOFillAmount(nation.GetLevelProgress(), 1f);
                yield return new WaitForSeconds(2f);
            }

            while (waitForCloseLevelUp)
            {
                yield return new WaitForSeconds(.1f);
            }
        }
        else
        {
            // Already at max level at match start: the bar is drawn full with no animation.
            fillbarNationXpImage.sprite = spriteFillbarMaxLevel;
            fillbarNationXpImage.fillAmount = 1;
            goFxMaxLevelNation.SetActive(true);
            
            yield return new WaitForSeconds(2f);
        }
        
        
        ///// HERO 
        if (hero != null)
        {
            animator.SetTrigger("StartShowHero");
            
            // Same flow as the nation stage, but the hero labels appear only after a one-second
            // wait.
            if (heroLevelAtGameStart < hero.MaxLevel)
            {
                yield return new WaitForSeconds(1f);
                SetHeroXpResults(sessionXp, rankXp);
                
                fillbarHeroLabel.text = string.Empty;
                if (hero.HasLeveledUp)
                {
                    float timeReduced = 1 - fillbarHeroImage.fillAmount;
                    
                    fillbarHeroNewImage.DOFillAmount(1 , timeReduced).SetDelay(0.2f);

                    if (!hero.HasMaxLevel())
                    {
                        float delay = 0.2f + timeReduced;
                        yield return new WaitForSeconds(delay + 0.2f);
                        
                        // Set Progressbar to 0
                        fillbarHeroImage.fillAmount = 0;
                        fillbarHeroNewImage.fillAmount = 0;
                        yield return new WaitForEndOfFrame();
                        
                        fillbarHeroNewImage.DOFillAmount(hero.GetLevelProgress(), hero.GetLevelProgress());
                    }
                    else
                    {
                        yield return new WaitForSeconds(timeReduced);
                        fillbarHeroImage.sprite = spriteFillbarMaxLevel;
                        goFxMaxLevelHero.SetActive(true);
                    }
                    
                    yield return new WaitForSeconds(2f);
                    waitForCloseLevelUp = true;
                    
                    HideWindow();
    
                    hero.HasLeveledUp = false;
                }
                else
                {
                    fillbarHeroNewImage.DOFillAmount(hero.GetLevelProgress(), hero.GetLevelProgress());
                    yield return new WaitForSeconds(2f);
                }

                while (waitForCloseLevelUp)
                {
                    yield return new WaitForSeconds(.1f);
                }
            }
            else
            {
                // Hero already at max level: full bar and effect, and the XP labels are still
                // filled.
                fillbarHeroImage.sprite = spriteFillbarMaxLevel;
                fillbarHeroImage.fillAmount = 1 ;
                goFxMaxLevelHero.SetActive(true);

                yield return new WaitForSeconds(1f);
                SetHeroXpResults(sessionXp, rankXp);
                yield return new WaitForSeconds(2f);
            }
        }
        
        ////// GOLD
        
        Mission mission = MissionController.Instance.GetCurrentMission();
        // The gold animator trigger depends on whether the current mission is done; with no
        // mission, no gold trigger fires.
        if (mission !=null)
        {
            if (mission.IsDone())
            {
                animator.SetTrigger("StartShowGoldWin");
            }
            else
            {
                animator.SetTrigger("StartShowGold");
            }
        }

        yield return new WaitForSeconds(1f);
        
        ArmyUpgradeEffect buffs = BuffController.Instance.GetAllActiveBuffEffects();
        // The gold potion effect shows only when the combined gold multiplier of active buffs is
        // above 1.
        if (buffs != null)
        {
            if (buffs.Gold > 1f)
            {
                doTweenVisualManagerGoldPotion.gameObject.SetActive(true);
                doTweenVisualManagerGoldPotion.enabled = true;
            }
        }
        
        SetGoldResults(GameController.Instance.GoldCollectedInSession, GameController.Instance.CalcRankGold());
    }

    /// <summary>
    /// Tween callbacks truncate the animated float, so 12.8 shows as "12".
    /// </summary>
    private void AnimateTotalNationXpCounter(float value)
    {
        textCombinedNationXp.text = ((int)value).ToString();
    }

    private void AnimateTotalHeroXpCounter(float value)
    {
        textCombinedHeroXp.text = ((int)value).ToString(); 
    }

    private void AnimateTotalGoldCounter(float value)
    {
        combinedGoldLabel.text = ((int)value).ToString();
    }

    /// <summary>
    /// Both the base bar and the "new" bar start at the same pre-battle fill; only the new bar is
    /// tweened ahead afterwards.
    /// </summary>
    private void SetNationProgressBar(float xpBeforeBattle, float xpGainFromBattle, float xpRequiredForNextLevel)
    {
        fillbarNationXpImage.fillAmount = GetPreGameFillAmount(xpBeforeBattle, xpRequiredForNextLevel);
        fillbarNationXpNewImage.fillAmount = GetPreGameFillAmount(xpBeforeBattle, xpRequiredForNextLevel);
    }

    private void SetHeroProgressBar(int xpBeforeBattle, int xpGainFromBattle, int xpRequiredForNextLevel)
    {
        fillbarHeroNewImage.fillAmount = GetPreGameFillAmount(xpBeforeBattle, xpRequiredForNextLevel);
        fillbarHeroImage.fillAmount = GetPreGameFillAmount(xpBeforeBattle, xpRequiredForNextLevel);
    }

    /// <summary>
    /// Ratio clamped to 0..1, so 450 of 300 shows as a full bar.
    /// </summary>
    private float GetPreGameFillAmount(float xpBeforeBattle, float xpRequiredForNextLevel)
    {
        return Mathf.Clamp(xpBeforeBattle / xpRequiredForNextLevel, 0f, 1f);
    }
    
    /// <summary>
    /// Caps XP at the requirement before dividing; e.g. 200 + 150 of 300 becomes 300 and returns 1.
    /// </summary>
    private float GetPostGameFillAmount(float xpBeforeBattle, float xpGainFromBattle, float xpRequiredForNextLevel)
    {
        float xpAfterBattle = xpBeforeBattle + xpGainFromBattle;
        if (xpAfterBattle > xpRequiredForNextLevel)
        {
            xpAfterBattle = xpRequiredForNextLevel;
        }
        return Mathf.Clamp(xpAfterBattle / xpRequiredForNextLevel, 0f, 1f);
    }

    /// <summary>
    /// The total counts from 0 to earned + bonus + rank over 1 s after a 0.2 s delay, e.g. 120 + 30
    /// + 50 = 200. The tween id lets ResetScreen stop it.
    /// </summary>
    private void SetNationXpResults(int earnedXp, int rankXp)
    {
        int bonusXp = GameController.Instance.BonusXpGetSession;
        textEarnedNationXp.text = earnedXp.ToString("D");
        textRankNationXp.text = rankXp.ToString("D");
        textBonusNationXp.text = bonusXp.ToString("D");
        DOTween.To(AnimateTotalNationXpCounter, 0f, earnedXp + bonusXp + rankXp, 1).SetId("AnimateNationXp").SetEase(Ease.InOutSine).SetDelay(0.2f);

        if (OnGameResultRewardShown != null)
        {
            OnGameResultRewardShown(RewardType.XP);
        }
    }
  
    /// <summary>
    /// Same as the nation version but for the hero labels, using the same session, bonus and rank
    /// XP values.
    /// </summary>
    private void SetHeroXpResults(int earnedXp, int rankXp)
    {
        int bonusXp = GameController.Instance.BonusXpGetSession;
        textEarnedHeroXp.text = earnedXp.ToString("D");
        textBonusHeroXp.text = bonusXp.ToString("D");
        textRankHeroXp.text = rankXp.ToString("D");
        DOTween.To(AnimateTotalHeroXpCounter, 0f, earnedXp + bonusXp + rankXp, 1).SetEase(Ease.InOutSine).SetId("AnimateHeroXp").SetDelay(0.2f);

        if (OnGameResultRewardShown != null)
        {
            OnGameResultRewardShown(RewardType.XP);
        }
    }

    /// <summary>
    /// Gold total counts up over 1.8 s, e.g. 80 collected + 20 bonus + 50 rank = 150, then
    /// OnGameResultRewardShown is raised with Gold.
    /// </summary>
    private void SetGoldResults(int collectedGold, int rankGold)
    {
        int bonusGold = GameController.Instance.BonusGoldCollectedInSession;
        collectedGoldLabel.text = collectedGold.ToString("D");
        rankGoldLabel.text = rankGold.ToString("D");
        bonusGoldLabel.text = bonusGold.ToString("D");
        DOTween.To(AnimateTotalGoldCounter, 0f, collectedGold + bonusGold + rankGold, 1.8f).SetEase(Ease.InOutSine).SetId("AnimateGold").SetDelay(0.2f);

        if (OnGameResultRewardShown != null)
        {
            OnGameResultRewardShown(RewardType.Gold);
        }
    }
}
