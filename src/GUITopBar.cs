/*
 * Drives the top bar, which mirrors gold, rubies and level progress, decides which currency and
 * share widgets are visible on each screen, and routes taps to shops, feedback screens and share
 * actions. Values arrive through static events subscribed in OnEnable and released in OnDisable,
 * and UpdateTopBarValues reads them directly on enable and after a save loads. Level progress is
 * re-emitted through the static OnProgressChanged event. Nation progress feeds it on every screen
 * but Hero, and hero progress feeds it only on Hero, so listeners get one source at a time. The
 * share icon shown depends on installed apps, and ActionShare reads back which icon is active.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;
using JalraRia;

public class GuiTopBar : MonoBehaviour
{
    public delegate void OnProgressChangedHandler(float progress, bool levelUp);

    public static event OnProgressChangedHandler OnProgressChanged;

    [SerializeField]
    private Text GoldCountLabel;

    [SerializeField]
    private Text RubyCountLabel;

    [SerializeField]
    private GameObject nationImage;

    [SerializeField]
    private GameObject legionGO;

    [SerializeField]
    private GameObject nationGO;

    [SerializeField]
    private GameObject goldGO;

    [SerializeField]
    private GameObject rubiesGO;

    [SerializeField]
    private GameObject buffsGO;

    [SerializeField]
    private GameObject whatsAppShareImage;

    [SerializeField]
    private GameObject nativeShareImage;

    [SerializeField]
    private GameObject facebookShareImage;

    [SerializeField]
    private GameObject shareStrokeImage;

    [SerializeField]
    private GameObject shareRewardGo;

    [SerializeField]
    private Text shareRewardRubiesText;

    private Tweener nationImageTween;

    /// <summary>
    /// Punch strength is on x and y only, so the icon pulses in the screen plane with no depth
    /// change.
    /// </summary>
    private Vector3 nationImagePunchAmount = new Vector3(0.2f, 0.2f, 0);

    private float targetFillAmount = 0.8f;

    public void OnEnable()
    {
        Nation.OnPlayerGoldChanged += SetGoldCountLabel;
        Nation.OnNationProgressChanged += HandleOnNationProgressChanged;
        Hero.OnHeroValuesChanged += HandleOnHeroValuesChanged;
        Player.OnPlayerRubiesChanged += SetRubyCountLabel;
        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        GuiWorld.OnLockedWorldTapped += HandleOnLockedWorldTapped;
        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
        ShareController.OnShareRewardPendingChanged += HandleOnShareRewardPendingChanged;

        // Current values are pulled right away, because the events subscribed above only report
        // later changes.
        UpdateTopBarValues();

        // The share button appears only on the main screen outside the tutorial; in every other
        // case it is hidden.
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen && !TutorialController.Instance.IsInTutorial)
        {
            ShowShareButton();
        }
        else
        {
            HideShareButton();
        }

    }

    public void OnDisable()
    {
        Nation.OnPlayerGoldChanged -= SetGoldCountLabel;
        Nation.OnNationProgressChanged -= HandleOnNationProgressChanged;
        Hero.OnHeroValuesChanged -= HandleOnHeroValuesChanged;
        Player.OnPlayerRubiesChanged -= SetRubyCountLabel;
        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        GuiWorld.OnLockedWorldTapped -= HandleOnLockedWorldTapped;
        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
        ShareController.OnShareRewardPendingChanged -= HandleOnShareRewardPendingChanged;
    }

    void HandleOnGameScreenChanged(GameScreen gameScreen)
    {
        // Every screen change starts from a default layout, with share and buffs hidden and the
        // other four groups shown. The switch below then hides or re-shows groups from that
        // starting point.
        HideShareButton();

        legionGO.SetActive(true);
        buffsGO.SetActive(false);
        nationGO.SetActive(true);
        rubiesGO.SetActive(true);
        goldGO.SetActive(true);

        switch(gameScreen)
        {
            case GameScreen.Hero:
            case GameScreen.Forge:
            case GameScreen.Leaderboard:
                legionGO.SetActive(false);

                // During the tutorial these screens show no currency or nation groups at all.
                // Otherwise rubies and gold stay visible while legion stays hidden.
                if(TutorialController.Instance.IsInTutorial)
                {
                    legionGO.SetActive(false);
                    nationGO.SetActive(false);
                    rubiesGO.SetActive(false);
                    goldGO.SetActive(false);
                }
                else
                {
                    rubiesGO.SetActive(true);
                    goldGO.SetActive(true);
                }
                break;
            case GameScreen.ForgeVideoMiniGame:
                legionGO.SetActive(false);
                nationGO.SetActive(false);
                rubiesGO.SetActive(false);
                goldGO.SetActive(false);
                break;
            // The shop keeps the currencies and legion visible but hides the nation group.
            case GameScreen.Shop:
                nationGO.SetActive(false);
                break;
            case GameScreen.MainScreen:
                if (!TutorialController.Instance.IsInTutorial)
                {
                    ShowShareButton();
                }
                break;
            default:
                break;
        }

        // Progress is refreshed from the nation when entering other screens. Forge and Hero are
        // skipped, and on Hero the nation handler would drop the update anyway.
        if (gameScreen != GameScreen.Forge && gameScreen != GameScreen.Hero)
        {
            HandleOnNationProgressChanged(Player.Instance.CurrentNation.GetLevelProgress(), false);
        }
    }

    void HandleOnSaveGameLoaded()
    {
        UpdateTopBarValues();
    }

    void HandleOnShareRewardPendingChanged(bool isPending)
    {
        // The reward badge needs all three conditions: a share controller, fewer rewards claimed
        // than the balancing maximum, and no reward pending. For example, with a maximum of 3 and
        // 2 claimed, a false isPending shows the badge; with 3 claimed it stays hidden.
        if (ShareController.Instance != null &&
            ShareController.Instance.RewardCount < Balancing.Instance.MaxShareRewardCount &&
            !isPending)
        {
            shareRewardGo.SetActive(true);
        }
        else
        {
            shareRewardGo.SetActive(false);
        }
    }

    /// <summary>
    /// ContextMenu lets this refresh be run from the component's inspector menu.
    /// </summary>
    [ContextMenu("UpdateTopBarValues")]
    void UpdateTopBarValues()
    {
        ResetNationImage();

        if (Player.Instance != null)
        {
            // Stored values are cast to int for the labels. Gold and progress are read only once a
            // current nation exists.
            SetRubyCountLabel((int)Player.Instance.Rubies, false);
            if (Player.Instance.CurrentNation != null)
            {
                SetGoldCountLabel((int)Player.Instance.CurrentNation.Gold, false);
                HandleOnNationProgressChanged(Player.Instance.CurrentNation.GetLevelProgress(), false);
            }
        }
    }

    void ResetNationImage()
    {
        // Killing the running punch and restoring the scale stops a new tap from stacking on a
        // half-finished pulse, which would leave the icon at the wrong size.
        if (nationImageTween != null)
        {
            nationImageTween.Kill();
            nationImage.transform.localScale = Vector3.one;
        }
    }

    void HandleOnNationProgressChanged(float progress, bool levelUp)
    {
        // On the Hero screen the bar shows hero progress, so nation updates are dropped there.
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Hero)
            return;

        if (OnProgressChanged != null)
            OnProgressChanged(progress, levelUp);
    }

    void HandleOnHeroValuesChanged(Hero hero, bool levelUp)
    {
        if (MainUIController.Instance.CurrentGameScreen != GameScreen.Hero)
            return;

        if (OnProgressChanged != null)
            OnProgressChanged(hero.GetLevelProgress(), levelUp);
    }

    void HandleOnLockedWorldTapped()
    {
        ResetNationImage();
        // Punches the scale over 1 second with 10 vibrations, after which the icon returns to its
        // starting scale.
        nationImageTween = nationImage.transform.DOPunchScale(nationImagePunchAmount, 1, 10);
    }

    /// <summary>
    /// The increase flag does not change the text; the label simply shows the new total.
    /// </summary>
    void SetGoldCountLabel(int gold, bool increase)
    {
        if (GoldCountLabel != null)
        {
            GoldCountLabel.text = gold.ToString();
        }
    }

    void SetRubyCountLabel(int rubies, bool increase)
    {
        if (RubyCountLabel != null)
        {
            RubyCountLabel.text = rubies.ToString();
        }
    }

    void ShowShareButton()
    {
        shareStrokeImage.SetActive(true);

        if (Balancing.Instance != null)
        {
            shareRewardRubiesText.text = "+" + Balancing.Instance.RubiesForShare;
        }

        // WhatsApp takes precedence over Messenger, which takes precedence over the native share
        // sheet, and exactly one icon ends up active.
        if (AppPackageController.Instance.IsWhatsAppInstalled)
        {
            whatsAppShareImage.SetActive(true);
            nativeShareImage.SetActive(false);
            facebookShareImage.SetActive(false);
        }
        else if (AppPackageController.Instance.IsFacebookMessengerInstalled)
        {
            whatsAppShareImage.SetActive(false);
            nativeShareImage.SetActive(false);
            facebookShareImage.SetActive(true);
        }
        else
        {
            whatsAppShareImage.SetActive(false);
            nativeShareImage.SetActive(true);
            facebookShareImage.SetActive(false);
        }

        // Applies the same badge rule as HandleOnShareRewardPendingChanged, but reads the pending
        // flag from the controller.
        if (ShareController.Instance != null &&
            ShareController.Instance.RewardCount < Balancing.Instance.MaxShareRewardCount &&
            !ShareController.Instance.IsShareRewardPending)
        {
            shareRewardGo.SetActive(true);
        }
        else
        {
            shareRewardGo.SetActive(false);
        }
    }

    void HideShareButton()
    {
        whatsAppShareImage.SetActive(false);
        nativeShareImage.SetActive(false);
        facebookShareImage.SetActive(false);
        shareStrokeImage.SetActive(false);
        shareRewardGo.SetActive(false);
    }

    public void OpenPlayerName()
    {
        // Taps are ignored while the leaderboard is open, and the same guard starts each shop and
        // overview action below.
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Leaderboard)
            return;

		AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenPlayerName", true);
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.PlayerName);
    }



    public void OpenLegionShop()
    {
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Leaderboard)
            return;

		AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenLegionShop", true);
        // Each shop entry passes a different IABCategory to the same Shop screen; OpenPotionShop
        // passes none.
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IABCategory.Legions);
    }


    public void OpenGoldShop()
    {
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Leaderboard)
            return;

		AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenGoldShop", true);
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IABCategory.Goldpack);
    }


    public void OpenRubiesShop()
    {
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Leaderboard)
            return;

		AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenRubiesShop", true);
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IABCategory.Rubypack);
	}

	public void OpenPotionShop()
	{
		if (MainUIController.Instance.CurrentGameScreen == GameScreen.Leaderboard)
			return;

		AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenPotionShop", true);
		MainUIController.Instance.OpenScreen(GameScreen.Shop);
	}

    public void OpenBuffOverview()
    {
        if (MainUIController.Instance.CurrentGameScreen == GameScreen.Leaderboard)
            return;

		AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenBuffOverview", true);
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.BuffOverview);
    }

    public void ActionShare()
    {
        // Dispatch follows whichever icon ShowShareButton enabled. When the share button is hidden
        // and no icon is active, the native share is used.
        if (whatsAppShareImage.activeSelf)
        {
            ActionWhatsAppShare();
        }
        else if (facebookShareImage.activeSelf)
        {
            ActionFacebookShare();
        }
        else
        {
            ActionNativeShare();
        }

    }

    private void ActionWhatsAppShare()
    {
        if (ShareController.Instance != null)
        {
            ShareController.Instance.WhatsAppShare("https://app.adjust.com/WHATSAPP_TRACKER_TOKEN");
        }

        // Analytics is logged even when no share controller exists, because only the share call is
        // guarded.
        AnalyticsController.Instance.LogEvent("ShareAction", "Action", "WhatsAppShare", true);
	}

    private void ActionNativeShare()
    {
        if (ShareController.Instance != null)
        {
            ShareController.Instance.NativeShare("https://app.adjust.com/NATIVE_TRACKER_TOKEN");
        }

        AnalyticsController.Instance.LogEvent("ShareAction", "Action", "NativeShare", true);
	}

    private void ActionFacebookShare()
    {
        if (ShareController.Instance != null)
        {
            ShareController.Instance.FacebookShare("https://app.adjust.com/FACEBOOK_TRACKER_TOKEN");
        }

        AnalyticsController.Instance.LogEvent("ShareAction", "Action", "FacebookShare", true);
	}
}
