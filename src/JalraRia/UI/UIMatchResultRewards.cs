/*
 * Runs the end-of-match reward screen. When the panel is enabled with league objects available, it
 * only slides those in, and StartLevelUp runs the rest later. Otherwise it records the player's
 * level, score and gold, subscribes to Level.OnProgressChanged, and grants the battle XP after a
 * delay. Each progress change starts a coroutine that counts the score down into the gold counter
 * while the XP bar fills. It pauses those counters at every level-up to flip open a random chest
 * reward card. After the last fill it raises events with the gold position and each reward, then
 * closes the panel. Tweeners are kept in fields so InitScreen can kill any left from an earlier
 * run.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using JalraRia.ActiveSkills;
using JalraRia.Inapp_Billing;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
	public class UIMatchResultRewards : UIFeedbackPanelBase
	{
		/// <summary>
		/// withLevelUp is true for level-up fill segments, and the duration is that segment's fill
		/// time; the final segment always passes false and 0.
		/// </summary>
		public delegate void OnScoreToGoldAnimationStartHandler(bool withLevelUp, float durationToFirstLevelUp);
		/// <summary>
		/// Receives the gold object's world position once the whole sequence has finished.
		/// </summary>
		public delegate void OnMatchResultRewardAnimationFinishHandler(Vector3 startPosition);
		/// <summary>
		/// Raised once for each chest content gained, all with the position of the last card shown.
		/// </summary>
		public delegate void OnLevelUpSkillCardRewardGainedHandler(ChestContent chestContent, Vector3 startPosition);

		public static event OnScoreToGoldAnimationStartHandler OnScoreToGoldAnimationStart;
		public static event OnMatchResultRewardAnimationFinishHandler OnMatchResultRewardAnimationFinish;
		public static event OnLevelUpSkillCardRewardGainedHandler OnLevelUpSkillCardRewardGained;

		[SerializeField]
		private RectTransform leagueObjects;

		[SerializeField]
		private RectTransform normalObjects;

		[SerializeField]
		private UIPrestigeLevel normalPlayerAvatar;

		[SerializeField]
		private Transform scoreObjectTransform;

		[SerializeField]
		private Transform goldObjectTransform;

		[SerializeField]
		private TextMeshProUGUI scoreText;

		[SerializeField]
		private TextMeshProUGUI goldText;

		[SerializeField]
		private Text textXpProgress;

		[SerializeField]
		private Text currentPlayerLevelText;

		[SerializeField]
		private Text nextPlayerLevelText;

		[SerializeField]
		private Text rewardText;

		[SerializeField]
		private Image levelFillBarImage;

		[SerializeField]
		private RectTransform fillBarMovingObjectRectTransform;

		[SerializeField]
		private UIPotionSkillCard potionSkillCard;

		[SerializeField]
		private UISelectedSkillCard selectedSkillCard;

		[SerializeField]
		private UICurrencySkillCard currencySkillCard;

		[SerializeField]
		private GameObject fillBarFxObject;

		[SerializeField]
		private GameObject fillBarCompleteFxObject;

		/// <summary>
		/// Local display copy, advanced per level-up inside the coroutine; it wraps to 1 and bumps
		/// prestigeLevel on reaching Balancing.MaxPlayerLevel.
		/// </summary>
		private int currentLevel;

		private int prestigeLevel;

		private Tweener scoreCountTweener;

		private Tweener scoreScaleTweener;

		private Tweener goldCountTweener;

		private Tweener goldScaleTweener;

		private Tweener fillBarTweener;

		/// <summary>
		/// Game points recorded by InitScreen, which runs before GivePlayerBattleXp sets
		/// GameController.GamePoints to zero.
		/// </summary>
		private uint score;

		/// <summary>
		/// Session gold plus bonus session gold, added on top of the gold converted from score.
		/// </summary>
		private int collectedGold;

		private const float normalFillBarDuration = 1.5f;

		/// <summary>
		/// Bounds handed to Helpers.FXLinear together with a bar fraction between 0 and 1; every
		/// middle level-up segment uses the maximum directly.
		/// </summary>
		private const float minFillBarAnimationDuration = 0.5f;

		private const float maxFillBarAnimationDuration = 2.5f;

		private const float openSkillCardWaitingDuration = 0.5f;

		private const float levelUpWaitingDuration = 2f;

		/// <summary>
		/// Score starts at bigScale and shrinks to this while gold grows from this to bigScale,
		/// over the same duration.
		/// </summary>
		private Vector3 smallScale = Vector3.one * 0.5f;

		private Vector3 bigScale = Vector3.one;

		/// <summary>
		/// One entry per level-up, rebuilt on each coroutine run and reported after the final
		/// segment.
		/// </summary>
		private List<ChestContent> chestContents;

		/// <summary>
		/// Entry for the league path: slides league objects out and level-up objects in over 1s,
		/// and grants XP with a 1s delay so the slide has ended first.
		/// </summary>
		public void StartLevelUp()
		{
			HideLeagueObjects(false);
			ShowLevelUpObjects(false);
			InitLevelUp(1f);
		}

		/// <summary>
		/// With league objects the level-up group is parked off screen instantly and nothing is
		/// granted until StartLevelUp is called.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			if (LeagueController.CanShowLeagueObjects())
			{
				ShowLeagueObjects(true);
				HideLevelUpObjects(true);
			}
			else
			{
				HideLeagueObjects(true);
				ShowLevelUpObjects(true);
				InitLevelUp(0.5f);
			}
		}

		/// <summary>
		/// InitScreen must run before the XP grant so score and gold are read before GamePoints is
		/// zeroed, and the handler is subscribed before the grant so any progress change it raises
		/// is received.
		/// </summary>
		private void InitLevelUp(float delay)
		{
			InitScreen();
			Level.OnProgressChanged += HandleOnLevelProgressChanged;
			// Invoked by method name as a string, so renaming GivePlayerBattleXp makes this call
			// silently miss.
			Invoke("GivePlayerBattleXp", delay);
		}

		private void HideLeagueObjects(bool instant)
		{
			// Offsets of -960 and 960 move the two groups off screen in opposite directions;
			// instant uses duration 0 and snapping is on.
			leagueObjects.DOAnchorPosY(-960f, (!instant) ? 1f : 0f, true);
		}

		private void ShowLeagueObjects(bool instant)
		{
			leagueObjects.DOAnchorPosY(0f, (!instant) ? 1f : 0f, true);
		}

		private void HideLevelUpObjects(bool instant)
		{
			normalObjects.DOAnchorPosY(960f, (!instant) ? 1f : 0f, true);
		}

		private void ShowLevelUpObjects(bool instant)
		{
			normalObjects.DOAnchorPosY(0f, (!instant) ? 1f : 0f, true);
		}

		/// <summary>
		/// Balances the subscription made in InitLevelUp so a disabled panel no longer reacts to
		/// progress changes.
		/// </summary>
		private void OnDisable()
		{
			Level.OnProgressChanged -= HandleOnLevelProgressChanged;
		}

		private void HandleOnLevelProgressChanged(float progress, int levelUps)
		{
			// Each event starts its own coroutine, which creates its own set of counter and fill
			// tweens.
			StartCoroutine(AnimateLevelProgress(progress, levelUps));
		}

		private IEnumerator AnimateLevelProgress(float progress, int levelUps)
		{
			int xp = Mathf.RoundToInt((float)score * Balancing.Instance.EndlessPointToXp);
			// Final gold figure, e.g. score 1000 at a conversion rate of 0.1 plus 50 collected
			// gives 150.
			int goldResult = Mathf.RoundToInt((float)score * Balancing.Instance.EndlessPointToGold) + collectedGold;
			// Three candidate durations: filling the rest of the current bar, filling from 0 to
			// the new progress after a level-up, and going straight from the current fill to
			// progress when there is no level-up.
			float animationDurationToFirstLevelUp = Helpers.FXLinear(1f - levelFillBarImage.fillAmount, 0f, 1f, minFillBarAnimationDuration, maxFillBarAnimationDuration);
			float animationDurationToFinalProgressAfterLevelUp = Helpers.FXLinear(progress, 0f, 1f, minFillBarAnimationDuration, maxFillBarAnimationDuration);
			float animationDurationWithOutLevelUp = Helpers.FXLinear(progress - levelFillBarImage.fillAmount, 0f, 1f, minFillBarAnimationDuration, maxFillBarAnimationDuration);
			float goldAndScoreTweenDuration = animationDurationWithOutLevelUp;
			bool hasLevelUps = levelUps > 0;
			if (hasLevelUps)
			{
				// Counters run for the summed fill time. For example, two level-ups give the
				// first-segment time plus one full 2.5s segment plus the final-segment time; the
				// counters are paused between segments.
				goldAndScoreTweenDuration = animationDurationToFirstLevelUp + (float)(levelUps - 1) * maxFillBarAnimationDuration + animationDurationToFinalProgressAfterLevelUp;
			}
			bool isFirstLevelUp = true;
			// Score counts linearly from score down to 0 while gold counts from 0 up to
			// goldResult, so both finish together.
			scoreCountTweener = DOTween.To(AnimateScoreCounter, score, 0f, goldAndScoreTweenDuration).SetEase(Ease.Linear);
			scoreScaleTweener = scoreObjectTransform.DOScale(smallScale, goldAndScoreTweenDuration);
			goldCountTweener = DOTween.To(AnimateGoldCounter, 0f, goldResult, goldAndScoreTweenDuration).SetEase(Ease.Linear);
			goldScaleTweener = goldObjectTransform.DOScale(bigScale, goldAndScoreTweenDuration);
			UISkillCard skillCard = null;
			chestContents = new List<ChestContent>();
			// Each pass fills the bar to full, shows one reward card, then resets the bar for the
			// next pass.
			while (levelUps > 0)
			{
				ChestContent chestContent = GetRandomReward();
				chestContents.Add(chestContent);
				fillBarMovingObjectRectTransform.gameObject.SetActive(true);
				float fillBarAnimationDuration = maxFillBarAnimationDuration;
				// The freshly created counter tweens are already running for the first segment;
				// later segments close the previous card and resume the paused counters.
				if (isFirstLevelUp)
				{
					fillBarAnimationDuration = animationDurationToFirstLevelUp;
				}
				else
				{
					if (skillCard != null)
					{
						rewardText.text = string.Empty;
						skillCard.FlipCloseCard(true);
					}
					UpdateScoreAndGoldTweens(true);
				}
				fillBarFxObject.SetActive(true);
				// Fills linearly to full while OnUpdateFillBar moves the marker along the bar.
				fillBarTweener = levelFillBarImage.DOFillAmount(1f, fillBarAnimationDuration).SetEase(Ease.Linear).OnUpdate(OnUpdateFillBar);
				if (UIMatchResultRewards.OnScoreToGoldAnimationStart != null)
				{
					UIMatchResultRewards.OnScoreToGoldAnimationStart(hasLevelUps, fillBarAnimationDuration);
				}
				yield return new WaitForSeconds(fillBarAnimationDuration);
				isFirstLevelUp = false;
				// Counters are paused while the card is shown so they stay in step with the bar.
				UpdateScoreAndGoldTweens(false);
				fillBarCompleteFxObject.SetActive(true);
				fillBarMovingObjectRectTransform.gameObject.SetActive(false);
				yield return new WaitForSeconds(1f);
				currentLevel++;
				// Prestige wrap, e.g. with a max of 50, level 49 steps to 50 and is reset to 1
				// with prestige raised by one.
				if (currentLevel == Balancing.Instance.MaxPlayerLevel)
				{
					currentLevel = 1;
					prestigeLevel++;
				}
				// All three cards are hidden and only the one matching the reward type is shown;
				// other types keep skillCard pointing at the previous card.
				selectedSkillCard.gameObject.SetActive(false);
				potionSkillCard.gameObject.SetActive(false);
				currencySkillCard.gameObject.SetActive(false);
				switch (chestContent.Type)
				{
				case RewardType.Gold:
				case RewardType.Rubies:
				case RewardType.Globes:
					currencySkillCard.gameObject.SetActive(true);
					currencySkillCard.InitSkillCard(chestContent);
					skillCard = currencySkillCard;
					break;
				case RewardType.Potion:
				{
					potionSkillCard.gameObject.SetActive(true);
					// ProductID is parsed as an integer buff id; int.Parse throws on non-numeric
					// text.
					Buff buffByID = BuffController.Instance.GetBuffByID(int.Parse(chestContent.ProductID));
					potionSkillCard.InitSkillCard(buffByID, true);
					skillCard = potionSkillCard;
					break;
				}
				case RewardType.Skill:
				{
					selectedSkillCard.gameObject.SetActive(true);
					ActiveSkillData activeSkillData = SkillCardController.Instance.GetSkillDataById(int.Parse(chestContent.ProductID)).CopyValues();
					// Amount is set to 1 on the value returned by CopyValues before it is
					// displayed.
					activeSkillData.Amount = 1;
					selectedSkillCard.InitSkillCard(activeSkillData, true);
					skillCard = selectedSkillCard;
					break;
				}
				}
				if (skillCard != null)
				{
					skillCard.FlipOpenCard();
				}
				yield return new WaitForSeconds(openSkillCardWaitingDuration);
				// The avatar's level-up frame starts after the card has had time to open.
				SetPrestigeLevelFrame(prestigeLevel, currentLevel);
				yield return new WaitForSeconds(levelUpWaitingDuration);
				normalPlayerAvatar.ResetLevelUp();
				SetLevels();
				fillBarFxObject.SetActive(false);
				fillBarCompleteFxObject.SetActive(false);
				// Bar and marker return to the start for the next segment.
				levelFillBarImage.fillAmount = 0f;
				OnUpdateFillBar();
				levelUps--;
			}
			// Final segment fills from the current bar to the new progress with an easing curve.
			fillBarMovingObjectRectTransform.gameObject.SetActive(true);
			fillBarFxObject.SetActive(true);
			float finalAnimationDuration = animationDurationWithOutLevelUp;
			if (hasLevelUps)
			{
				// After level-ups the counters were left paused, so they resume for this last
				// stretch.
				UpdateScoreAndGoldTweens(true);
				finalAnimationDuration = animationDurationToFinalProgressAfterLevelUp;
			}
			fillBarTweener = levelFillBarImage.DOFillAmount(progress, finalAnimationDuration).SetEase(Ease.OutSine).OnUpdate(OnUpdateFillBar);
			if (UIMatchResultRewards.OnScoreToGoldAnimationStart != null)
			{
				UIMatchResultRewards.OnScoreToGoldAnimationStart(false, 0f);
			}
			yield return new WaitForSeconds(finalAnimationDuration);
			// XP text is refreshed only once the bar has settled, reading the Level values current
			// at that moment.
			SetLevelProgression();
			yield return new WaitForSeconds(1f);
			if (UIMatchResultRewards.OnMatchResultRewardAnimationFinish != null)
			{
				UIMatchResultRewards.OnMatchResultRewardAnimationFinish(goldObjectTransform.position);
			}
			if (UIMatchResultRewards.OnLevelUpSkillCardRewardGained != null)
			{
				// With no level-ups the list is empty, so skillCard, still null, is never
				// dereferenced here.
				for (int i = 0; i < chestContents.Count; i++)
				{
					UIMatchResultRewards.OnLevelUpSkillCardRewardGained(chestContents[i], skillCard.transform.position);
				}
			}
			yield return new WaitForSeconds(0.5f);
			ActionClose();
		}

		private void OnUpdateFillBar()
		{
			// Maps fill 0..1 to an x offset of 0..672, e.g. fill 0.5 puts the marker at 336.
			float x = Helpers.FXLinear(levelFillBarImage.fillAmount, 0f, 1f, 0f, 672f);
			fillBarMovingObjectRectTransform.anchoredPosition3D = new Vector3(x, 0f, 0f);
		}

		private void GivePlayerBattleXp()
		{
			// Grants XP from the current game points. When points are above zero, it adds session
			// gold to the lifetime total and adds converted gold to session gold. It then zeroes
			// the points and saves.
			int xpAmount = Mathf.RoundToInt((float)GameController.Instance.GamePoints * Balancing.Instance.EndlessPointToXp);
			Player.Instance.AddReward(new Reward(RewardType.XP, xpAmount, string.Empty));
			if (GameController.Instance.GamePoints > 0u)
			{
				PlayerStats.Instance.TotalCollectedGold += (uint)GameController.Instance.GoldCollectedInSession;
				GameController.Instance.GoldCollectedInSession += Mathf.RoundToInt((float)GameController.Instance.GamePoints * Balancing.Instance.EndlessPointToGold);
			}
			GameController.Instance.GamePoints = 0u;
			GameController.Instance.SaveValues();
		}

		private void InitScreen()
		{
			bool flag = LeagueController.CanShowLeagueObjects();
			KillTweens();
			// Recorded before GivePlayerBattleXp changes GoldCollectedInSession, so the display
			// uses the pre-grant session gold.
			collectedGold = GameController.Instance.GoldCollectedInSession + GameController.Instance.BonusGoldCollectedInSession;
			score = GameController.Instance.GamePoints;
			// Starting score text shows points plus collected gold, while the count tween later
			// starts from score alone.
			uint startScore = score + (uint)collectedGold;
			scoreText.text = startScore.ToString();
			goldText.text = "0";
			rewardText.text = string.Empty;
			scoreObjectTransform.localScale = bigScale;
			goldObjectTransform.localScale = smallScale;
			fillBarFxObject.SetActive(false);
			fillBarCompleteFxObject.SetActive(false);
			// Each existing card is reset to a closed, face-down state before any reward is shown.
			if (potionSkillCard != null)
			{
				potionSkillCard.gameObject.SetActive(true);
				potionSkillCard.SetState(true, true);
				potionSkillCard.FlipCloseCard(true);
			}
			if (selectedSkillCard != null)
			{
				selectedSkillCard.gameObject.SetActive(true);
				selectedSkillCard.SetState(true, true);
				selectedSkillCard.FlipCloseCard(true);
			}
			if (currencySkillCard != null)
			{
				currencySkillCard.gameObject.SetActive(true);
				currencySkillCard.SetState(true, true);
				currencySkillCard.FlipCloseCard(true);
			}
			// Level and prestige are read before the XP grant, so the bar starts from the
			// pre-match state.
			currentLevel = (int)Level.PlayerLevel;
			prestigeLevel = (int)Level.PrestigeLevel;
			SetLevels();
			SetLevelProgression();
			if (levelFillBarImage != null)
			{
				levelFillBarImage.fillAmount = Level.GetLevelProgress();
				OnUpdateFillBar();
			}
			ServerCommunicationController.Instance.UpdateUserLeagueScore();
		}

		private void SetLevels()
		{
			currentPlayerLevelText.text = "Lv. " + currentLevel;
			nextPlayerLevelText.text = "Lv. " + (currentLevel + 1);
		}

		private void AnimateGoldCounter(float value)
		{
			// The cast truncates, e.g. 12.9 is shown as 12.
			goldText.text = ((uint)value).ToString();
		}

		private void AnimateScoreCounter(float value)
		{
			scoreText.text = ((uint)value).ToString();
		}

		private void SetLevelProgression()
		{
			if (textXpProgress != null)
			{
				textXpProgress.text = Level.CurrentXp + "/" + Level.GetRequiredXp();
			}
		}

		private void SetPrestigeLevelFrame(int prestige, int player)
		{
			normalPlayerAvatar.StartLevelUp(prestige, player);
		}

		/// <summary>
		/// true resumes all four counter and scale tweens; false pauses them, leaving the fill
		/// tween untouched.
		/// </summary>
		private void UpdateScoreAndGoldTweens(bool continueTween)
		{
			if (continueTween)
			{
				scoreCountTweener.Play<Tweener>();
				scoreScaleTweener.Play<Tweener>();
				goldCountTweener.Play<Tweener>();
				goldScaleTweener.Play<Tweener>();
			}
			else
			{
				scoreCountTweener.Pause<Tweener>();
				scoreScaleTweener.Pause<Tweener>();
				goldCountTweener.Pause<Tweener>();
				goldScaleTweener.Pause<Tweener>();
			}
		}

		/// <summary>
		/// Kill(false) stops each tween without jumping it to its end value.
		/// </summary>
		private void KillTweens()
		{
			if (scoreCountTweener != null)
			{
				scoreCountTweener.Kill(false);
			}
			if (scoreScaleTweener != null)
			{
				scoreScaleTweener.Kill(false);
			}
			if (goldCountTweener != null)
			{
				goldCountTweener.Kill(false);
			}
			if (goldScaleTweener != null)
			{
				goldScaleTweener.Kill(false);
			}
			if (fillBarTweener != null)
			{
				fillBarTweener.Kill(false);
			}
		}

		private ChestContent GetRandomReward()
		{
			// The tutorial flag is passed through so chest generation can differ while the
			// tutorial runs.
			TreasureChest newChest = TreasureChestController.Instance.GetNewChest(false, TutorialController.Instance.IsInTutorial);
			return newChest.GetRandomChestContent();
		}
	}
}
