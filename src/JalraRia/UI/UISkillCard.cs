/*
 * Binds one skill's ActiveSkillData to a card's icon, background, star, amount and health-bar
 * images, and plays DOTween sequences that highlight, punch, spin or flip the card. Data comes in
 * through InitSkillCard, which also runs again when the amount-changed event fires for this card.
 * The selection-changed event and the per-tick timer adjust the same widgets in place without
 * rebinding. Each of these paths shows one less than the stored amount while the card is selected,
 * except that InitSkillCard skips this on the video repair screen. That shown amount picks the
 * activated or deactivated tint and decides whether the add button is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JalraRia.ActiveSkills;
using DG.Tweening;

namespace JalraRia.UI
{
	public class UISkillCard : MonoBehaviour
	{
		/// <summary>
		/// Root that the animation sequences scale, move along Z and rotate; when it is null every
		/// animation method returns immediately.
		/// </summary>
		[SerializeField] protected GameObject skillCardAnimationParent = null;
		[SerializeField] protected Image skillCardIconImage = null;
		[SerializeField] protected Image skillCardBackgroundIconImage = null;
		/// <summary>
		/// Overlay whose color is tweened to make the white, red or green flashes in the sequences;
		/// alpha 0 hides it.
		/// </summary>
		[SerializeField] protected Image skillCardWhiteFlashImage = null;
		[SerializeField] protected Image skillCardSlotBackgroundImage = null;
		[SerializeField] protected Image skillCardAmountBackgroundImage = null;
		[SerializeField] protected Text skillCardAmountText = null;
		/// <summary>
		/// Only its enabled flag is changed here: on when the skill has a type, the shown amount is
		/// above zero and upgrading does not block it.
		/// </summary>
		[SerializeField] Button skillCardAddButton = null;
		/// <summary>
		/// Star objects that SetStars shows up to the skill's star count.
		/// </summary>
		[SerializeField] protected List<GameObject> skillCardStars = null;
		[SerializeField] protected ActiveSkillData activeSkillData = null;
		[SerializeField] protected Image imageBannerPurchased = null;
		[SerializeField] protected Image selectedSkillCardHealthBar = null;
		[SerializeField] protected Image selectedSkillCardHealthbarBackground = null;
		/// <summary>
		/// Tint used while the shown amount is above zero; white leaves each sprite's own colors
		/// unchanged.
		/// </summary>
		protected Color activatedIconColor = Color.white;
		/// <summary>
		/// Tint for the card images once the shown amount is zero or below, and for all of them in
		/// DisableCard.
		/// </summary>
		protected Color deactivatedIconColor = new Color(0, 1, 1);

		[SerializeField] GameObject upgradingGo = null;
		[SerializeField] Image imageUpgradeTimer = null;
		[SerializeField] Text upgradeTimerText = null;

		/// <summary>
		/// Last fold state passed to SetState.
		/// </summary>
		protected bool isFold = false;

		/// <summary>
		/// Kept so KillAmountTween can stop the running amount punch before the amount text is
		/// changed and punched again.
		/// </summary>
		private Tweener skillCardAmountChangeTweener = null;
		/// <summary>
		/// Length of the amount punch, also reused as the time at which PunchHighlightCard and
		/// QuickPunchHighlightCard start settling back to normal size.
		/// </summary>
		private const float skillCardAmountChangeTweenerDuration = 0.4f;

		public delegate void OnGambleWonHandler();
		/// <summary>
		/// Static, so one subscriber hears a win from any card; raised at the start of
		/// DeHighlightCardWon.
		/// </summary>
		public static event OnGambleWonHandler OnGambleWon;

		/// <summary>
		/// False until the first private InitSkillCard finishes; after that the old amount text is
		/// compared with the new amount to choose a red or green pulse.
		/// </summary>
		private bool isInit = false;

		/// <summary>
		/// Plays the short punch on this card and opens the gamble-or-use feedback screen for its
		/// current skill data.
		/// </summary>
		public virtual void ActionAddSkill()
		{
			QuickPunchHighlightCard();
			UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.GambleOrUseSkillCard, activeSkillData);
		}

		/// <summary>
		/// Forwards to the private overload, which rebinds every widget to skillData.
		/// </summary>
		public virtual void InitSkillCard(ActiveSkillData skillData, bool isInit)
		{
			InitSkillCard(skillData);
		}

		/// <summary>
		/// Returns -1 both when no data is bound and when the skill type is None, so callers get
		/// one value for an empty card.
		/// </summary>
		public int GetCurrentActiveSkillId()
		{
			if (activeSkillData == null || activeSkillData.SkillType == ActiveSkillType.None)
			{
				return -1;
			}

			return activeSkillData.ID;
		}

		public ActiveSkillData GetActiveSkillData()
		{
			return activeSkillData;
		}

		public void SetAmountParentTransform(Transform parentTransform)
		{
			// Moves the amount text's parent, and any badge images under it, beneath
			// parentTransform.
			skillCardAmountText.transform.parent.SetParent(parentTransform);
		}

		public void AddSkillHealth(float value)
		{
			// Health is changed on the data first so the sprite and fill below read the new
			// progress.
			activeSkillData.AddSkillHealth(value);
			// The sprite is picked by whole percent: a progress of 0.456 rounds to index 46, while
			// the fill below uses the unrounded 0.456.
			selectedSkillCardHealthBar.sprite = SpritePool.Instance.GetSkillCardHealthbarSprite(Mathf.RoundToInt(activeSkillData.GetCurrentHealthProgress() * 100.0f));
			selectedSkillCardHealthBar.fillAmount = activeSkillData.GetCurrentHealthProgress();
		}

		/// <summary>
		/// With isInit true the card's Y angle is snapped (180 for folded, 0 for open) with no
		/// animation; otherwise the flip sequences play.
		/// </summary>
		public virtual void SetState(bool isFold = false, bool isInit = false)
		{
			this.isFold = isFold;

			DebugController.Log("SetState " + isFold + " isInit " + isInit);

			if (isFold)
			{
				if (isInit)
				{
					skillCardAnimationParent.transform.localEulerAngles = new Vector3(0, 180, 0);
				}
				else
				{
					// Called with its default, so the animated close runs rather than the instant
					// one.
					FlipCloseCard();
				}
			}
			else
			{
				if (isInit)
				{
					skillCardAnimationParent.transform.localEulerAngles = new Vector3(0, 0, 0);
				}
				else
				{
					FlipOpenCard();
				}
			}
		}

		protected virtual void OnEnable()
		{
			// These events are static, so they keep a reference to this card until OnDisable
			// removes the handlers.
			SkillCardController.OnSkillCardSelectionStateChanged += HandleOnSkillCardSelectionStateChanged;
			SkillCardController.OnSkillCardAmountChanged += HandleOnSkillCardAmountChanged;
			TimeController.OnTickAction += HandleOnTickAction;
		}

		protected virtual void OnDisable()
		{
			SkillCardController.OnSkillCardSelectionStateChanged -= HandleOnSkillCardSelectionStateChanged;
			SkillCardController.OnSkillCardAmountChanged -= HandleOnSkillCardAmountChanged;
			TimeController.OnTickAction -= HandleOnTickAction;
		}

		protected virtual void HandleOnSkillCardSelectionStateChanged(ActiveSkillData skillData, bool selected)
		{
			// Every enabled card receives the events for all cards, so anything that doesn't match
			// this card's ID is ignored.
			if (activeSkillData == null || activeSkillData.ID != skillData.ID)
			{
				return;
			}

			// Selecting takes one copy from the stock: an Amount of 3 shows 2 while selected and 3
			// again once deselected.
			int activeSkillDataAmount = activeSkillData.Amount - (selected == false ? 0 : 1);

			if (skillCardAddButton != null)
			{
				// Unlike InitSkillCard, here an upgrading skill disables the button on any screen.
				skillCardAddButton.enabled = (activeSkillData.SkillType != ActiveSkillType.None && activeSkillDataAmount > 0 && skillData.IsUpgrading == false);
			}

			skillCardIconImage.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);

			if (skillCardBackgroundIconImage != null)
			{
				skillCardBackgroundIconImage.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);
			}

			if (skillCardAmountBackgroundImage != null)
			{
				skillCardAmountBackgroundImage.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);
			}

			if (selectedSkillCardHealthBar != null)
			{
				selectedSkillCardHealthBar.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);
			}

			if (selectedSkillCardHealthbarBackground != null)
			{
				selectedSkillCardHealthbarBackground.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);
			}

			if (skillCardAmountText != null)
			{
				// The running punch is stopped before the text changes and restarted by
				// StartAmountTween below.
				KillAmountTween();

				if (selected)
				{
					skillCardAmountText.text = (activeSkillData.Amount - 1).ToString();
					// Two yoyo loops go to red and back, so the text ends at its starting color
					// after 0.5 seconds.
					skillCardAmountText.DOColor(Color.red, 0.25f).SetLoops(2, LoopType.Yoyo);
				}
				else
				{
					// Deselecting gives the copy back, shown with a green pulse.
					skillCardAmountText.text = activeSkillData.Amount.ToString();
					skillCardAmountText.DOColor(Color.green, 0.25f).SetLoops(2, LoopType.Yoyo);
				}

				StartAmountTween();
			}
		}

		private void HandleOnTickAction()
		{
			// Cards without an upgrade overlay skip the whole tick, including the button update at
			// the end.
			if (upgradingGo == null)
			{
				return;
			}

			// The overlay follows IsUpgrading every tick, so it appears and disappears without a
			// rebind, and the time left is refreshed while it shows.
			upgradingGo.SetActive(activeSkillData.IsUpgrading);

			if (activeSkillData.IsUpgrading)
			{
				upgradeTimerText.text = Helpers.GetTimeStringFromTimeSpan(activeSkillData.GetUpgradeTimeLeft());

				Vector3 euler = imageUpgradeTimer.transform.localEulerAngles;

				// HandleOnTickRotationFinish zeroes the angle after each turn, so a tick normally
				// turns the timer image from 0 to 180 degrees and then snaps it back.
				if (euler.z > 0.0f)
				{
					imageUpgradeTimer.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), 0.25f).OnComplete(HandleOnTickRotationFinish);
				}
				else
				{
					imageUpgradeTimer.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, 180.0f), 0.25f).OnComplete(HandleOnTickRotationFinish);
				}
			}

			// On the skill card menu an upgrading skill may still keep its button enabled.
			bool state = (MainUIController.Instance.CurrentGameScreen == GameScreen.SkillCardMenu);

			int amount = activeSkillData.Amount;

			// Same one-copy deduction as the selection handler, read here from SkillCardController
			// rather than from an event argument.
			if (SkillCardController.Instance.IsSkillCardSelected(activeSkillData))
			{
				amount--;
			}

			// While the quick-equip feedback screen is open, or when no feedback controller
			// exists, the button keeps its current state.
			if (UIFeedbackController.Instance != null && UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.QuickEquipSkillCard)
			{
				skillCardAddButton.enabled = (activeSkillData.SkillType != ActiveSkillType.None && amount > 0 && (activeSkillData.IsUpgrading == false || state));
			}
		}

		private void HandleOnTickRotationFinish()
		{
			// Resetting to zero rather than keeping 180 means the next tick sees z at 0 and turns
			// the image again.
			imageUpgradeTimer.transform.localEulerAngles = Vector3.zero;
		}

		protected virtual void HandleOnSkillCardAmountChanged(ActiveSkillData skillData)
		{
			// Only the matching card rebinds; the rebind kills any running punch, and
			// StartAmountTween then plays a new one.
			if (activeSkillData.ID != skillData.ID)
			{
				return;
			}

			InitSkillCard(skillData);

			StartAmountTween();
		}

		private void InitSkillCard(ActiveSkillData skillData)
		{
			// The stored data object is replaced, so later ticks and events read from skillData.
			activeSkillData = skillData;

			KillAmountTween();

			bool isNoneSkillType = (activeSkillData.SkillType == ActiveSkillType.None);

			int activeSkillDataAmount = activeSkillData.Amount;

			if (upgradingGo != null)
			{
				upgradingGo.SetActive(activeSkillData.IsUpgrading);

				if (activeSkillData.IsUpgrading)
				{
					upgradeTimerText.text = Helpers.GetTimeStringFromTimeSpan(activeSkillData.GetUpgradeTimeLeft());
				}
			}

			// Outside the video repair screen a selected card shows one fewer; with no
			// MainUIController instance nothing is deducted.
			if (MainUIController.Instance != null && MainUIController.Instance.CurrentGameScreen != GameScreen.VideoSkillRepair && SkillCardController.Instance.IsSkillCardSelected(skillData))
			{
				activeSkillDataAmount--;
			}

			// Allows the button on the skill card menu even while the skill is upgrading.
			bool state = (MainUIController.Instance != null && MainUIController.Instance.CurrentGameScreen == GameScreen.SkillCardMenu);

			if (skillCardAddButton != null)
			{
				// For example, a skill that is not None, has Amount 1 and is selected outside
				// video repair shows 0, so its button is disabled.
				skillCardAddButton.enabled = (isNoneSkillType == false && activeSkillDataAmount > 0 && (skillData.IsUpgrading == false || state));
			}

			skillCardIconImage.sprite = SpritePool.Instance.GetActiveSkillSprite(activeSkillData.SkillType);
			skillCardIconImage.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);

			if (skillCardAmountBackgroundImage != null)
			{
				skillCardAmountBackgroundImage.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);
			}

			if (skillCardBackgroundIconImage != null)
			{
				skillCardBackgroundIconImage.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);
				// The background, slot and health-bar background sprites are all chosen by the
				// skill's star count.
				skillCardBackgroundIconImage.sprite = SpritePool.Instance.GetSkillCardBackgroundSprite(activeSkillData.Stars);
			}

			if (skillCardAmountBackgroundImage != null)
			{
				skillCardAmountBackgroundImage.sprite = SpritePool.Instance.GetSkillCardAmountBackgroundSprite();
			}

			if (skillCardSlotBackgroundImage != null)
			{
				skillCardSlotBackgroundImage.sprite = SpritePool.Instance.GetSkillCardSlotBackgroundSprite(activeSkillData.Stars);
			}

			if (skillCardAmountText != null)
			{
				// The text still holds the amount from the previous bind, so the comparison runs
				// only once isInit is set: 3 to 2 pulses red, 2 to 3 pulses green, and an equal
				// amount gives no pulse.
				if (isInit && int.Parse(skillCardAmountText.text) > activeSkillDataAmount)
				{
					skillCardAmountText.DOColor(Color.red, 0.25f).SetLoops(2, LoopType.Yoyo);
				}

				if (isInit && int.Parse(skillCardAmountText.text) < activeSkillDataAmount)
				{
					skillCardAmountText.DOColor(Color.green, 0.25f).SetLoops(2, LoopType.Yoyo);
				}

				// The text is overwritten only after both comparisons have read the old value.
				skillCardAmountText.text = activeSkillDataAmount.ToString();
			}

			if (selectedSkillCardHealthbarBackground != null)
			{
				selectedSkillCardHealthbarBackground.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);
				selectedSkillCardHealthbarBackground.sprite = SpritePool.Instance.GetSkillCardHealthbarBackgroundSprite(activeSkillData.Stars);
			}

			if (selectedSkillCardHealthBar != null)
			{
				float progressValue = activeSkillData.GetCurrentHealthProgress();

				selectedSkillCardHealthBar.color = (activeSkillDataAmount <= 0 ? deactivatedIconColor : activatedIconColor);
				// Same percent-indexed sprite and raw fill as AddSkillHealth, so both paths draw
				// the bar the same way.
				selectedSkillCardHealthBar.sprite = SpritePool.Instance.GetSkillCardHealthbarSprite(Mathf.RoundToInt(progressValue * 100.0f));
				selectedSkillCardHealthBar.fillAmount = progressValue;
			}

			// Only a shown amount of exactly 0 hides all stars.
			SetStars(activeSkillDataAmount == 0);

			// Set last, so the first bind never compares against the text the card started with.
			isInit = true;
		}

		private void SetStars(bool deactivateAll)
		{
			// With Stars at 3 and five star objects, indexes 0 to 2 show and 3 and 4 hide; if
			// there are fewer objects than stars, all of them show.
			for (int i = 0; i < skillCardStars.Count; i++)
			{
				skillCardStars[i].SetActive(i < activeSkillData.Stars && deactivateAll == false);
			}
		}

		private void StartAmountTween()
		{
			if (skillCardAmountText != null)
			{
				// Punches the text's scale by 0.3 on each axis for 0.4 seconds, with 10 vibrations
				// and full elasticity, ending at its starting scale.
				skillCardAmountChangeTweener = skillCardAmountText.transform.DOPunchScale(Vector3.one * 0.3f, skillCardAmountChangeTweenerDuration, 10, 1.0f);
			}
		}

		private void KillAmountTween()
		{
			if (skillCardAmountChangeTweener != null)
			{
				// Kill stops the punch where it is without completing it.
				skillCardAmountChangeTweener.Kill();
			}
		}

		/// <summary>
		/// Tints every card image as deactivated and disables the button without touching the
		/// amount, stars or data; the next bind or selection event overrides this. The ContextMenu
		/// attributes here and on the animation methods let them be run from the component's
		/// inspector menu.
		/// </summary>
		[ContextMenu("DisableCard")]
		public void DisableCard()
		{
			if (skillCardAddButton != null)
			{
				skillCardAddButton.enabled = false;
			}

			skillCardIconImage.color = deactivatedIconColor;

			if (skillCardAmountBackgroundImage != null)
			{
				skillCardAmountBackgroundImage.color = deactivatedIconColor;
			}

			if (skillCardBackgroundIconImage != null)
			{
				skillCardBackgroundIconImage.color = deactivatedIconColor;
			}

			if (selectedSkillCardHealthBar != null)
			{
				selectedSkillCardHealthBar.color = deactivatedIconColor;
			}

			if (selectedSkillCardHealthbarBackground != null)
			{
				selectedSkillCardHealthbarBackground.color = deactivatedIconColor;
			}
		}

		/// <summary>
		/// Moves the card 10 along Z, grows it to 1.2 and flashes white while the icon wobbles and
		/// settles. PrependInterval delays every inserted tween by 0.25 seconds, so the motion runs
		/// from 0.25 to 1.0 and the sequence ends at 1.25. The card is left at scale 1.2, the state
		/// the DeHighlight methods start from.
		/// </summary>
		[ContextMenu("HighlightCard")]
		public void HighlightCard()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			Sequence s = DOTween.Sequence();
			s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalMoveZ(10.0f, 0.01f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOScale(Vector3.one * 1.2f, 0.5f));
			s.Insert(0.0f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(0.1f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.Insert(0.0f, skillCardIconImage.transform.DOScale(Vector3.one * 1.2f, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(0.0f, skillCardIconImage.transform.DOShakeRotation(0.25f, new Vector3(0.0f, 0.0f, 5.0f), 10, 90.0f));
			s.Insert(0.5f, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
			s.PrependInterval(0.25f);
			s.AppendInterval(0.25f);
			s.Play();
		}

		/// <summary>
		/// Returns a raised card to scale 1 and Z 0 with a white flash; every tween is inserted at
		/// 1.0 second, so with the 0.25 prepended the return starts 1.25 seconds after Play.
		/// </summary>
		[ContextMenu("DeHighlightCard")]
		public void DeHighlightCard()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one * 1.2f;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			Sequence s = DOTween.Sequence();
			s.Insert(1.0f, skillCardAnimationParent.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(1.0f, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f));
			s.Insert(1.0f, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f));
			s.Insert(1.0f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(1.1f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.PrependInterval(0.25f);
			s.AppendInterval(0.25f);
			s.Play();
		}

		/// <summary>
		/// Same timing as DeHighlightCard, but the flash starts red before fading to transparent
		/// white.
		/// </summary>
		[ContextMenu("DeHighlightCardLost")]
		public void DeHighlightCardLost()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one * 1.2f;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			Sequence s = DOTween.Sequence();
			s.Insert(1.0f, skillCardAnimationParent.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(1.0f, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f));
			s.Insert(1.0f, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f));
			s.Insert(1.0f, skillCardWhiteFlashImage.DOColor(Color.red, 0.1f));
			s.Insert(1.1f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.PrependInterval(0.25f);
			s.AppendInterval(0.25f);
			s.Play();
		}

		/// <summary>
		/// Raises OnGambleWon before animating, and only when the animation parent is assigned. The
		/// icon grows to 1.3 and shakes, then at 0.75 seconds (1.0 after the prepended interval)
		/// the card and icon return to rest with a green flash.
		/// </summary>
		[ContextMenu("DeHighlightCardWon")]
		public void DeHighlightCardWon()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			if (OnGambleWon != null)
			{
				OnGambleWon();
			}

			skillCardAnimationParent.transform.localScale = Vector3.one * 1.2f;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			Sequence s = DOTween.Sequence();
			s.Insert(0.0f, skillCardIconImage.transform.DOScale(Vector3.one * 1.3f, 0.5f).SetEase(Ease.OutQuint));
			s.Insert(0.0f, skillCardIconImage.transform.DOShakeRotation(0.5f, new Vector3(0.0f, 0.0f, 5.0f), 10, 90.0f));

			s.Insert(0.75f, skillCardAnimationParent.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(0.75f, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f));
			s.Insert(0.75f, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f));
			s.Insert(0.75f, skillCardIconImage.transform.DOLocalRotateQuaternion(Quaternion.identity, 0.25f));
			s.Insert(0.75f, skillCardWhiteFlashImage.DOColor(Color.green, 0.1f));
			s.Insert(0.85f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.PrependInterval(0.25f);
			s.AppendInterval(0.25f);
			s.Play();
		}

		/// <summary>
		/// Starts the icon at scale zero and the background icon fully transparent, then grows the
		/// icon while fading the background in; from 1.0 second the card settles back to scale 1
		/// and Z 0.
		/// </summary>
		[ContextMenu("AppearCard")]
		public void AppearCard()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localScale = Vector3.zero;
			skillCardIconImage.transform.localRotation = Quaternion.identity;
			skillCardBackgroundIconImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

			Sequence s = DOTween.Sequence();
			s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalMoveZ(10.0f, 0.01f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOScale(Vector3.one * 1.2f, 0.5f));
			s.Insert(0.0f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(0.1f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.Insert(0.1f, skillCardBackgroundIconImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(0.0f, skillCardIconImage.transform.DOScale(Vector3.one * 1.2f, 0.75f).SetEase(Ease.OutQuint));
			s.Insert(0.0f, skillCardIconImage.transform.DOShakeRotation(0.75f, new Vector3(0.0f, 0.0f, 5.0f), 10, 90.0f));

			s.Insert(1.0f, skillCardAnimationParent.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(1.0f, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f));
			s.Insert(1.0f, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f));
			s.Insert(1.0f, skillCardIconImage.transform.DOLocalRotateQuaternion(Quaternion.identity, 0.25f));
			s.Insert(1.0f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(1.1f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.PrependInterval(0.25f);
			s.AppendInterval(0.25f);
			s.Play();
		}

		/// <summary>
		/// Squeezes card and icon to 0.7 and springs them to 1.1, then from 0.4 seconds, the amount
		/// punch length, settles them back; the prepended interval is zero, so it begins as soon as
		/// Play is called.
		/// </summary>
		[ContextMenu("PunchHighlightCard")]
		public void PunchHighlightCard()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			Sequence s = DOTween.Sequence();
			s.Insert(0.0f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(0.1f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalMoveZ(10.0f, 0.01f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOScale(Vector3.one * 0.7f, 0.1f));
			s.Insert(0.0f, skillCardIconImage.transform.DOScale(Vector3.one * 0.7f, 0.1f).SetEase(Ease.OutQuint));
			s.Insert(0.1f, skillCardAnimationParent.transform.DOScale(Vector3.one * 1.1f, 0.25f));
			s.Insert(0.1f, skillCardIconImage.transform.DOScale(Vector3.one * 1.1f, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(0.1f, skillCardIconImage.transform.DOShakeRotation(0.25f, new Vector3(0.0f, 0.0f, 5.0f), 10, 90.0f));

			s.Insert(skillCardAmountChangeTweenerDuration, skillCardAnimationParent.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardIconImage.transform.DOLocalRotateQuaternion(Quaternion.identity, 0.25f));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.PrependInterval(0.0f);
			s.AppendInterval(0.25f);
			s.Play();
		}

		/// <summary>
		/// Milder form of PunchHighlightCard with 0.9 and 1.05 scales and the same timing, used by
		/// ActionAddSkill.
		/// </summary>
		[ContextMenu("QuickPunchHighlightCard")]
		public void QuickPunchHighlightCard()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			Sequence s = DOTween.Sequence();
			s.Insert(0.0f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(0.1f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalMoveZ(10.0f, 0.01f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOScale(Vector3.one * 0.9f, 0.1f));
			s.Insert(0.0f, skillCardIconImage.transform.DOScale(Vector3.one * 0.9f, 0.1f).SetEase(Ease.OutQuint));
			s.Insert(0.1f, skillCardAnimationParent.transform.DOScale(Vector3.one * 1.05f, 0.25f));
			s.Insert(0.1f, skillCardIconImage.transform.DOScale(Vector3.one * 1.05f, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(0.1f, skillCardIconImage.transform.DOShakeRotation(0.25f, new Vector3(0.0f, 0.0f, 5.0f), 10, 90.0f));

			s.Insert(skillCardAmountChangeTweenerDuration, skillCardAnimationParent.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardIconImage.transform.DOLocalRotateQuaternion(Quaternion.identity, 0.25f));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(skillCardAmountChangeTweenerDuration, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.PrependInterval(0.0f);
			s.AppendInterval(0.25f);
			s.Play();
		}

		/// <summary>
		/// Turns the card 1800 degrees on Y, five full turns, over 2 seconds;
		/// RotateMode.FastBeyond360 lets DOTween turn the whole amount instead of taking the
		/// shortest path to an equal angle.
		/// </summary>
		[ContextMenu("SpinCard")]
		public void SpinCard()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one * 1.2f;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			Sequence s = DOTween.Sequence();
			s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalMoveZ(10.0f, 0.01f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOScale(Vector3.one * 1.2f, 0.5f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalRotate(new Vector3(0, 1800.0f, 0), 2.0f, RotateMode.FastBeyond360)).SetEase(Ease.Linear);
			s.PrependInterval(0.25f);
			s.AppendInterval(0.25f);
			s.Play();
		}

		/// <summary>
		/// Turns the card to 180 degrees on Y, the folded angle SetState uses, either by snapping
		/// or over 0.5 seconds with a grow to 1.2 and a white flash as it settles. The instant
		/// branch still moves Z back to 0 with a 0.1 second tween.
		/// </summary>
		[ContextMenu("FlipCloseCard")]
		public void FlipCloseCard(bool instant = false)
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			if (instant)
			{
				skillCardAnimationParent.transform.localEulerAngles = new Vector3(0, 180, 0);
				skillCardAnimationParent.transform.localScale = Vector3.one;
				skillCardIconImage.transform.localScale = Vector3.one;
				skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f);
				skillCardWhiteFlashImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			}
			else
			{
				Sequence s = DOTween.Sequence();
				s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.01f));
				s.Insert(0.0f, skillCardAnimationParent.transform.DOScale(Vector3.one * 1.2f, 0.5f));
				s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalRotate(new Vector3(0, 180.0f, 0), 0.5f, RotateMode.FastBeyond360));

				s.Insert(0.5f, skillCardAnimationParent.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
				s.Insert(0.5f, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f));
				s.Insert(0.5f, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f));
				s.Insert(0.5f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
				s.Insert(0.5f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
				s.PrependInterval(0.25f);
				s.AppendInterval(0.25f);
				s.Play();
			}
		}

		/// <summary>
		/// Mirror of the animated FlipCloseCard that turns Y back to 0; it has no instant form, so
		/// SetState sets the angle itself when initialising.
		/// </summary>
		[ContextMenu("FlipOpenCard")]
		public void FlipOpenCard()
		{
			if (skillCardAnimationParent == null)
			{
				return;
			}

			skillCardAnimationParent.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localScale = Vector3.one;
			skillCardIconImage.transform.localRotation = Quaternion.identity;

			Sequence s = DOTween.Sequence();
			s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.01f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOScale(Vector3.one * 1.2f, 0.5f));
			s.Insert(0.0f, skillCardAnimationParent.transform.DOLocalRotate(new Vector3(0, 0.0f, 0), 0.5f, RotateMode.FastBeyond360));

			s.Insert(0.5f, skillCardAnimationParent.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutQuint));
			s.Insert(0.5f, skillCardIconImage.transform.DOScale(Vector3.one, 0.25f));
			s.Insert(0.5f, skillCardAnimationParent.transform.DOLocalMoveZ(0.0f, 0.1f));
			s.Insert(0.5f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.1f));
			s.Insert(0.5f, skillCardWhiteFlashImage.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f));
			s.PrependInterval(0.25f);
			s.AppendInterval(0.25f);
			s.Play();
		}
	}
}
