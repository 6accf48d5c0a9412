/*
 * Drives a level progress bar that shows nation XP on most screens and the current hero's XP on
 * the hero screen. On enable, Init turns current and required XP into a fill ratio and passes it
 * to HandleOnProgressChanged. That method picks sprites and texts, then hands off to
 * HandleOnSetProgress, which either shows the max-level state or animates the fill. SetProgress
 * owns the animation. It kills the running tween and coroutines before starting a 0.5 second
 * tween, or a level-up sequence that fills to full and then restarts from empty.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

public class NationHeroLevelBar : MonoBehaviour
{
    #region Variables

    public Vector3 PunchAmount = new Vector3(0.2f, 0.2f, 0);

    [SerializeField]
    private Image progressFillBarImage;
    [SerializeField]
    private Sprite levelMaxFillbarSprite;
    [SerializeField]
    private Sprite levelNationFillbarSprite;
    [SerializeField]
    private Sprite levelHeroFillbarSprite;

    [SerializeField]
    private Image levelBackgroundImage;
    [SerializeField]
    private Sprite levelBackgroundNationSprite;
    [SerializeField]
    private Sprite levelBackgroundHeroNurgrimSprite;
    [SerializeField]
    private Sprite levelBackgroundHeroMjolnarSprite;
    [SerializeField]
    private Sprite levelBackgroundHeroBjornSprite;
    [SerializeField]
    private Text nationHeroLevelText;
    [SerializeField]
    private Text nationHeroProgressText;

    [SerializeField]
    private GameObject maxLevelFx;

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// The running fill tween, kept so that a new animation can kill it first.
    /// </summary>
    private Tweener fillBarTweener;
    /// <summary>
    /// The tween getter reads this field as its start value. The setter writes only to the image,
    /// so this field keeps the start of the current animation.
    /// </summary>
    private float tweenFillBarStartAmount;
    #endregion

    #region OnEnable OnDisable
    void OnEnable()
    {
        GuiTopBar.OnProgressChanged += HandleOnProgressChanged;
        GuiForgeMenu.OnForgeMenuOpened += HandleOnForgeMenuOpened;

        GuiHeroMenu.OnResultHeroXP += HandleOnProgressChanged;
        GuiHeroMenu.OnHeroSwitched += HandleOnHeroUpdate;
        GuiHeroMenu.OnHeroSelected += HandleOnHeroUpdate;
        GuiHeroMenu.OnNewHeroPresent += HandleOnHeroUpdate; 

        Init();
    }

    void OnDisable()
    {
        GuiTopBar.OnProgressChanged -= HandleOnProgressChanged;
        GuiForgeMenu.OnForgeMenuOpened -= HandleOnForgeMenuOpened;

        GuiHeroMenu.OnResultHeroXP -= HandleOnProgressChanged;
        GuiHeroMenu.OnHeroSwitched -= HandleOnHeroUpdate;
        GuiHeroMenu.OnHeroSelected -= HandleOnHeroUpdate;
        GuiHeroMenu.OnNewHeroPresent -= HandleOnHeroUpdate; 

        if (maxLevelFx != null)
        {
            maxLevelFx.SetActive(false);
        }
    }
    #endregion

    #region Private
    private void HandleOnForgeMenuOpened()
    {
        // Opening the forge shows nation progress without a level-up animation.
        HandleOnProgressChanged(Player.Instance.CurrentNation.GetLevelProgress(), false);
    }

    private void HandleOnProgressChanged(float progress, bool levelUp)
    {
        Hero hero = Player.Instance.CurrentNation.GetCurrentHero();

        // Every screen other than the hero screen uses nation sprites and texts.
        if(MainUIController.Instance.CurrentGameScreen != GameScreen.Hero)
        {
            levelBackgroundImage.sprite = levelBackgroundNationSprite;
            progressFillBarImage.sprite = levelNationFillbarSprite;
            SetNationTextValues();
        }
        else
        {
            if (hero != null)
            {
                SetHeroLevelBackground(hero.Id);
                SetHeroTextValues(hero);
            }
            else
            {
                // With no hero, no hero text is written, so the texts keep their previous values.
                SetHeroLevelBackground(100);
            }

            progressFillBarImage.sprite = levelHeroFillbarSprite;
        }

        // Animating from the current fill amount makes the bar move on from where it visibly is.
        HandleOnSetProgress(hero, progressFillBarImage.fillAmount, progress, levelUp);
    }

    private void HandleOnHeroUpdate(Hero hero)
    {
        // The int cast drops any fractional XP. The division is done in float, so 37 of 100
        // required gives 0.37.
        float currentHeroXP = (int) hero.CurrentXp;
        float requiredHeroXPcurrentLevel = hero.GetRequiredXpForLevel((int)hero.Level);

        SetHeroValues(hero);
        // Hero changes never play the level-up sequence.
        HandleOnSetProgress(hero, progressFillBarImage.fillAmount, currentHeroXP / requiredHeroXPcurrentLevel, false);
    }

    private void HandleOnSetProgress(Hero hero, float start, float target, bool lvlup)
    {
        // At max level the bar fills to 1 and shows the max sprite and effect. Otherwise the
        // effect is hidden before the normal animation runs.
        if (HasReachedMaxLevel(hero))
        {
            SetFillbarToMax();
        }
        else
        {
            maxLevelFx.SetActive(false);
            SetProgress(start, target, lvlup);
        }
    }
   
    private void Init()
    {
        float requiredXP = 0;
        float currentXP = 0;

        if (MainUIController.Instance.CurrentGameScreen != GameScreen.Hero)
        {
            requiredXP = Player.Instance.CurrentNation.GetRequiredXpForLevel((int)Player.Instance.CurrentNation.Level);
            currentXP = Player.Instance.CurrentNation.GetCurrentXp();
        }
        else
        {
            Hero hero = Player.Instance.CurrentNation.GetCurrentHero();
            if (hero != null)
            {
                if (hero.HasMaxLevel())
                {
                    // A hero at max level gets 1 / 1, a full bar.
                    requiredXP = 1;
                    currentXP = 1;
                }
                else
                {
                    requiredXP = hero.GetRequiredXpForLevel((int)hero.Level);
                    currentXP = (int)hero.CurrentXp;
                }
            }
        }

        // The fill is reset to zero, so the first animation after enabling starts from empty.
        progressFillBarImage.fillAmount = 0.0f;
        HandleOnProgressChanged(currentXP / requiredXP, false);
    }

    private void SetHeroValues(Hero hero)
    {
        progressFillBarImage.sprite = levelHeroFillbarSprite;
        SetHeroLevelBackground(hero.Id);
        SetHeroTextValues(hero);
    }

    /// <summary>
    /// There is no default case: any other id leaves the background sprite unchanged.
    /// </summary>
    private void SetHeroLevelBackground(int heroId)
    {
        switch ((Hero.HeroIds)heroId)
        {
            case Hero.HeroIds.Vikings_Nurgrim:
                levelBackgroundImage.sprite = levelBackgroundHeroNurgrimSprite;
                break;
            case Hero.HeroIds.Vikings_Mjolnar:
                levelBackgroundImage.sprite = levelBackgroundHeroMjolnarSprite;
                break;
            case Hero.HeroIds.Vikings_Bjoern:
                levelBackgroundImage.sprite = levelBackgroundHeroBjornSprite;
                break;
        }
    }
  
    private void SetFillbarToMax()
    {
        // SetProgress can write the nation texts when not on the hero screen. The localized
        // max-level texts are set afterwards so that they win.
        SetProgress(progressFillBarImage.fillAmount, 1.0f, false);
        progressFillBarImage.sprite = levelMaxFillbarSprite;
        maxLevelFx.SetActive(true);
        nationHeroLevelText.text = I2.Loc.ScriptLocalization.Get("Level.Max"); ;
        nationHeroProgressText.text = I2.Loc.ScriptLocalization.Get("XP.MaxLevelReached"); ;
    }

    private void SetProgress(float start, float target, bool lvlup)
    {
        // Stopping the old tween and the level-up coroutine keeps an earlier animation from
        // writing the fill after this one begins.
        KillTween();
        StopAllCoroutines();
        tweenFillBarStartAmount = start;
        SetFillBarAmount(tweenFillBarStartAmount);

        if (lvlup)
        {
            StartCoroutine(StartLevelUpProgressAnimation(target));
        }
        else
        {
            fillBarTweener = DOTween.To(() => tweenFillBarStartAmount, SetFillBarAmount, target, 0.5f).SetEase(Ease.InOutSine);
        }

        // Nation texts are refreshed on every animation start. Hero texts are set by the callers.
        if (MainUIController.Instance.CurrentGameScreen != GameScreen.Hero)
        {
            SetNationTextValues();
        }
    }

    private void SetNationTextValues()
    {
        nationHeroProgressText.text = "XP " + Player.Instance.CurrentNation.GetCurrentXp() + " / " + Player.Instance.CurrentNation.GetRequiredXp();
        nationHeroLevelText.text = Player.Instance.CurrentNation.Level.ToString();
    }
    
    private void SetHeroTextValues(Hero hero)
    {
        nationHeroProgressText.text = "XP " + hero.CurrentXp + " / " + hero.RequiredXp;
        nationHeroLevelText.text = hero.Level.ToString(); 
    }

    private void KillTween()
    {
        if (fillBarTweener != null)
        {
            fillBarTweener.Kill();
        }
    }

    /// <summary>
    /// Example: start 0.8 and target 0.3. The bar tweens 0.8 to 1 over 0.5 s, the coroutine waits
    /// the same 0.5 s and fires StartGet, then the bar snaps to 0 and tweens to 0.3.
    /// </summary>
    private IEnumerator StartLevelUpProgressAnimation(float target)
    {
        fillBarTweener = DOTween.To(() => tweenFillBarStartAmount, SetFillBarAmount, 1.0f, 0.5f).SetEase(Ease.InOutSine);
        yield return new WaitForSeconds(0.5f);
        animator.SetTrigger("StartGet");

        SetFillBarAmount(0);
        SetProgress(0.0f, target, false);
    }

    private void SetFillBarAmount(float fillAmount)
    {
        progressFillBarImage.fillAmount = fillAmount;
    }

    private bool HasReachedMaxLevel(Hero hero)
    {
        // On the hero screen a missing hero counts as not at max level. Elsewhere the nation's
        // level decides.
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Hero)
        {
            return hero != null && hero.HasMaxLevel();
        }

        return Player.Instance.CurrentNation.HasMaxLevel();
    }
    private Hero GetCurrentHeroForPlayer()
    {
        Hero hero = Player.Instance.CurrentNation.GetHeroByID(100);
        if(Player.Instance.CurrentNation.GetCurrentHero() != null)
        {
            hero = Player.Instance.CurrentNation.GetCurrentHero();
        }

        return hero;
    }

   
    #endregion
}
