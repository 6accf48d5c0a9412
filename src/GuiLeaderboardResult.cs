/*
 * Runs the end-of-round result screen. Each enable takes a snapshot of the session gold, logs
 * achievements and analytics, and raises the rank event. Outside training it later animates a
 * combined gold counter and grants that gold. The gold step is scheduled 1 s after enable for a
 * canceled game, or 2.6 s after the tween frame hides. Closing grants the round's XP, and
 * continuing raises the closed event and goes to the forge shortly after.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using JalraRia;

public class GuiLeaderboardResult : MonoBehaviour
{
    [SerializeField] private GameObject ContinueButton;
    [SerializeField] private GameObject OkButton;
    [SerializeField] private Animator animator;
    [SerializeField] private Animator goldAnimator;

    [SerializeField] private Text combinedGoldLabel;
    [SerializeField] private Image darkBackgroundImage;
    [SerializeField] private Text topGoldText;
    [SerializeField] private Text topRubyText;

    /// <summary>
    /// Gold figures captured in OnEnable; their sum is what the counter animates and what is
    /// granted.
    /// </summary>
    private int tmpCollectedGold;
    private int tmpRankGold;
    private int tmpBonusGold;
    private int goldToAdd;
    /// <summary>
    /// getGold marks that the gold step has started, so a later frame hide schedules nothing more.
    /// addedGold marks that the gold was granted. Both reset on each enable.
    /// </summary>
    private bool getGold;
    private bool addedGold;

    public static event OnLeaderboardRubiesCollectedHandler OnLeaderboardRubiesCollected;
    public static event OnLeaderboardResultClosedHandler OnLeaderboardResultClosed;
    public static event OnGameResultKnownHandler OnGameResultKnown;
    
    public void ActionContinueGame()
    {
        StopAllCoroutines();
        if (OnLeaderboardResultClosed != null)
            OnLeaderboardResultClosed();

        //wait until rubies are flying over at top bar
        Invoke("GoToForge", 0.3f);
    }

    private void GoToForge()
    {
        GUIController.Instance.ActionForwardToForge();
    }

    /// <summary>
    /// Grants all XP of the round as one reward: rank, fixed bonus (0 for a canceled game), bonus
    /// and session XP, for example 40 + 10 + 5 + 100 = 155.
    /// </summary>
    public void ActionClose()
    {
        StopAllCoroutines();

        int xpRankValue = GameController.Instance.CalcRankXp();
        int xpFixedValue = !GameController.Instance.GameCanceled ? Balancing.Instance.FixedBonusXpAtRoundFinished : 0;
        int xpBonusValue = GameController.Instance.BonusXpGetSession;
        int xpValue = GameController.Instance.XpGetSession;

        Player.Instance.AddReward(new Reward(RewardType.XP, xpRankValue + xpFixedValue + xpBonusValue + xpValue));

        if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Battle)
            AnalyticsController.Instance.LogEvent("LeaveBattleAction");
        else
            AnalyticsController.Instance.LogEvent("LeaveTrainingAction");
        
        AnalyticsController.Instance.LogTimedEvent("StayLeaderboardResultScreen");
    }
    
    private void OnEnable()
    {
        ContinueButton.SetActive(false);
        ContinueButton.GetComponent<Button>().interactable = false;
        combinedGoldLabel.text = string.Empty;
        
        tmpCollectedGold = GameController.Instance.GoldCollectedInSession;
        tmpRankGold = GameController.Instance.CalcRankGold();
        tmpBonusGold = GameController.Instance.BonusGoldCollectedInSession;

        SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("ACHIEVEMENT_ID_PLACEHOLDER");
        SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("EVENT_ID_PLACEHOLDER");

        AnalyticsController.Instance.LogTimedEvent("StayLeaderboardResultScreen");
        // The rank event is raised only when there is a listener and a leaderboard UI exists.
        if (OnGameResultKnown != null && LeaderboardUI.Instance != null)
        {
            OnGameResultKnown(LeaderboardUI.Instance.GetPlayerRank(PhotonNetwork.player.userId));
        }

        UITweenFrame.OnUITweenFrameVisibilityChanged += HandleOnUITweenFrameVisibilityChanged;

        getGold = false;
        addedGold = false;

        // A canceled game starts with a transparent background and schedules the gold result
        // itself after 1 s. Otherwise the background is dimmed to 0.8 alpha and the gold follows
        // once the tween frame hides.
        if (GameController.Instance.GameCanceled)
        {
            darkBackgroundImage.color = new Color(0,0 ,0 , 0);
            Invoke("SetGoldResults", 1f); //wait for lose screen slide out
        }
        else
        {
             darkBackgroundImage.color = new Color(0,0 ,0 , 0.8f);
        }

        SetGoldText((int)Player.Instance.CurrentNation.Gold, false);
        SetRubyText((int)Player.Instance.Rubies, false);
    }

    private void HandleOnUITweenFrameVisibilityChanged(bool isVisible)
    {
        DG.Tweening.ShortcutExtensions46.DOFade(darkBackgroundImage, isVisible ? 0.8f : 0f, 1f);
        // Hiding the frame fades the background out over 1 s and, unless the gold step has already
        // started, schedules it 2.6 s later. Showing the frame fades it back to 0.8.
        if(!isVisible && !getGold)
            Invoke("SetGoldResults", 2.6f);//after gold result triggered the background goes back to normal
    }

    private void OnDisable()
    {
        AnalyticsController.Instance.LogEndTimedEvent("StayLeaderboardResultScreen");
        UITweenFrame.OnUITweenFrameVisibilityChanged -= HandleOnUITweenFrameVisibilityChanged;
    }

    void AnimateTotalGoldCounter(float value)
    {
        combinedGoldLabel.text = "+"+((int)value).ToString();
    }

    void SetGoldResults()
    {
        if (addedGold) return;

        // Training rounds never animate or grant gold.
        if (GameState.Instance.CurrentPlayMode != GameState.PlayMode.Training)
        {
            getGold = true;
            StartGoldResultAnimation();
        }
    }

    void StartGoldResultAnimation()
    {
        // Example: 120 collected + 30 bonus + 50 rank = 200. A sum of 0 returns here, so nothing
        // is animated or granted.
        goldToAdd = tmpCollectedGold + tmpBonusGold + tmpRankGold;

        if (goldToAdd == 0)
            return;

        goldAnimator.SetTrigger("StartGoldReward");

		// Counts the label from +0 up to +200 over 1.8 s after a 0.2 s delay, under the tween id
		// "AnimateGold".
		DG.Tweening.TweenSettingsExtensions.SetDelay<DG.Tweening.Tweener>(DG.Tweening.TweenSettingsExtensions.SetId<DG.Tweening.Tweener>(DG.Tweening.DOTween.To(new DG.Tweening.Core.DOSetter<float>(AnimateTotalGoldCounter), 0f, goldToAdd, 1.8f), "AnimateGold"), 0.2f);

        Invoke("TriggerGoldTopBarAnimation", 1.8f);//wait until animation is finished
    }
    
    void TriggerGoldTopBarAnimation()
    {
        // The flag keeps the grant to at most once per enable, even if this is invoked again.
        if (!addedGold)
        {
            Player.Instance.AddReward(new Reward(RewardType.Gold, goldToAdd));

            SetGoldText((int)Player.Instance.CurrentNation.Gold, true);

            addedGold = true;
        }
    }

    void SetGoldText(int gold, bool increase)
    {
        topGoldText.text = gold.ToString();
    }

    void SetRubyText(int rubies, bool increase)
    {
        topRubyText.text = rubies.ToString();
    }

    public delegate void OnGameResultKnownHandler(int rank);
    public delegate void OnLeaderboardResultClosedHandler();
    public delegate void OnLeaderboardRubiesCollectedHandler();
}
