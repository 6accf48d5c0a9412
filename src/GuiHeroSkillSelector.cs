/*
 * One skill slot in the hero menu. InitSkillSelector stores the hero id and builds the slot.
 * UpdateSkillSelector rebuilds it from the stored skill and id. The build picks hero-coloured
 * frames and an animator controller, resets the animation triggers, and sets the ribbons, tint and
 * icon from the skill's lock and skill state. The slot then reacts to menu selection, skill
 * changes and finished upgrades. The "new" marker runs through DOTweenVisualManager, and an
 * expired rent ribbon is shrunk away by a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class GuiHeroSkillSelector : MonoBehaviour
{
	public HeroSkill HeroSkill = new HeroSkill();


	[SerializeField]
	private Animator animator;
	[SerializeField]
	private Image ImageSkill;
	[SerializeField]
	private Image imageBackground;
	[SerializeField]
	private Sprite imageBackgroundYellowSprite;
	[SerializeField]
	private Sprite imageBackgroundRedSprite;
	[SerializeField]
	private Sprite imageBackgroundBlueSprite;

	[SerializeField]
	private Image imagePremiumFrame;
	[SerializeField]
	private Sprite imagePremiumYellowSprite;
	[SerializeField]
	private Sprite imagePremiumRedSprite;
	[SerializeField]
	private Sprite imagePremiumBlueSprite;

	[SerializeField]
	private Image imageSelectedFrame;
	[SerializeField]
	private GameObject UnlockRibbon;
	[SerializeField]
	private GameObject UpgradeNewRibbon;
	[SerializeField]
	private GameObject RentedRibbon;
	[SerializeField]
	private Text TextUnlockLevel;
	[SerializeField]
	private Text TextNew;
	[SerializeField]
	private DOTweenVisualManager doTweenVisualManager;
	private Tween scaleTweener = null;
	/// <summary>
	/// This flag is true while HideRentRibbon runs, so a rebuild during the hide does not start a
	/// second hide.
	/// </summary>
	private bool isRentScaleTweenActive;

	[SerializeField]
	private List<AnimatorOverrideController > animationController = new List<AnimatorOverrideController>(6);

	private int heroID = 0;
	private bool canUpgrade = false;
	private Vector3 tweenScaleStartValue = Vector3.one;
	/// <summary>
	/// The hide tween squashes only the x axis, down to 0.001 rather than to zero.
	/// </summary>
	private Vector3 tweenScaleEndValue = new Vector3(0.001f, 1f, 1f);


	public void ActionSelectSkill()
	{
		StopNewTween();
		GuiHeroMenu guiHeroMenu = GetComponentInParent<GuiHeroMenu>();
		if(guiHeroMenu != null)
		{
			guiHeroMenu.ActionSelectSkill(HeroSkill);
		}
	}

	public void InitSkillSelector(HeroSkill skill, int hID)
	{
		SetSkillSelector(skill, hID, false);
	}

	public void UpdateSkillSelector()
	{
		SetSkillSelector(HeroSkill, heroID, true);
	}

	private void SetSkillSelector(HeroSkill skill, int hID, bool isUpdate)
	{
		// Only a fresh init stores the id. An update reuses the stored heroID.
		if (!isUpdate)
		{
			heroID = hID;
		}

		SetFrameImages(hID);

		// Setup Animations
		if (animator != null)
		{
			if(animationController.Count > 0)
			{
				// For example, hero 102 uses animationController[2], so the list needs more
				// entries than the largest index used.
				int skillIndex = heroID%100;
				animator.runtimeAnimatorController = animationController[skillIndex];
			}

			// Resetting all four triggers keeps a trigger left over from an earlier state from
			// firing. SetAnimation also sets the speed to 1000 until a later trigger sets it back
			// to 1.
			SetAnimation("StartIdle",true);
			SetAnimation("StartFinished",true);
			SetAnimation("StartUnlock",true);
			SetAnimation("StartSelect",true);
		}
		// Stop Tweens
		StopNewTween();

		// Init Skill Image and State
		if (skill != null)
		{
			HeroSkill = skill;
			// canUpgrade must be set before StartNewTween reads it, including the call delayed by
			// Invoke.
			canUpgrade = skill.CanUpgrade(Player.Instance.CurrentNation, Player.Instance.CurrentNation.GetHeroByID(hID));

			if(skill.LockState == LockState.Unlocked)
			{
				switch(skill.SkillState)
				{
					case SkillState.Open:
						// The New marker is shown at once only on a fresh init when the unlock has
						// already been seen. In every other case, including each update, the
						// unlock sequence plays.
						if (skill.HasSeenUnlock && !isUpdate)
						{
							StartNewTween();
						}
						else
						{
							StartUnlock();
						}
						ImageSkill.color = Color.gray;
						break;

					case SkillState.Upgrading:
						UnlockRibbon.SetActive(false);
						ImageSkill.color = Color.gray;
						break;

					case SkillState.Done:
					case SkillState.Rented:
					case SkillState.Premium:
						UnlockRibbon.SetActive(false);
						ImageSkill.color = Color.white;
						break;

				}
				TextUnlockLevel.text = string.Empty;
			}
			else
			{
				ImageSkill.color = Color.gray;
				UnlockRibbon.SetActive(true);
				SetAnimation("StartIdle", false);
				TextUnlockLevel.text = skill.UnlockLevel.ToString("D");
			}
			ImageSkill.sprite = Resources.Load<Sprite>("HeroSkillIcons/" + skill.IconName);




			// Set State Ribbons n Frame
			imageBackground.enabled = true;
			imagePremiumFrame.enabled = false;

			// Example: a rented skill falls back to Open while its ribbon is still showing. The
			// ribbon is then animated away instead of switched off. Otherwise the ribbon simply
			// follows the Rented state.
			if (!isRentScaleTweenActive && RentedRibbon.activeInHierarchy && HeroSkill.SkillState == SkillState.Open)
			{
				StartCoroutine(HideRentRibbon());
			}
			else
			{
				RentedRibbon.SetActive(HeroSkill.SkillState == SkillState.Rented);
			}
			
			if (HeroSkill.SkillState == SkillState.Premium)
			{
				imagePremiumFrame.enabled = true;
			}
			// The selected frame stays hidden until HandleOnSelectHeroSkill turns it back on.
			imageSelectedFrame.enabled = false;
		}
	}

	void OnEnable()
	{
		GuiHeroMenu.OnSelectHeroSkill 		+= HandleOnSelectHeroSkill;
		HeroSkill.OnHeroSkillChanged 		+= HandleOnHeroSkillChanged;
		HeroSkillController.OnHeroSkillUpgradeFinished	+= HandleOnHeroSkillUpgradeFinished;
	}

	void OnDisable()
	{
		GuiHeroMenu.OnSelectHeroSkill 		-= HandleOnSelectHeroSkill;
		HeroSkill.OnHeroSkillChanged 		-= HandleOnHeroSkillChanged;
		HeroSkillController.OnHeroSkillUpgradeFinished	-= HandleOnHeroSkillUpgradeFinished;
	}

	void HandleOnHeroSkillUpgradeFinished(int theHeroID, int theSkillID)
	{
		// Both ids must match, because skill ids can repeat across heroes.
		if(heroID == theHeroID && HeroSkill.ID == theSkillID)
		{
			SetAnimation("StartFinished", false);
		}
	}

	/// <summary>
	/// The unlock animation and its 2-second seen flag need an animator. The New marker follows 0.5
	/// seconds later either way. Invoke calls these methods by name, so renaming them breaks the
	/// calls silently.
	/// </summary>
	private void StartUnlock()
	{
		if (animator != null)
		{
			UnlockRibbon.SetActive(true);
			SetAnimation("StartUnlock", false);
			Invoke("MarkUnlockAnimationAsSeen", 2f);
		}

		Invoke("StartNewTween", 0.5f);
	}

	private void MarkUnlockAnimationAsSeen()
	{
		HeroSkill.HasSeenUnlock = true;
	}

	private void StartNewTween()
	{
		UnlockRibbon.SetActive(false);
		// The unlock ribbon is always hidden. The upgrade ribbon, the tween manager and the New
		// text only appear for skills marked IsNew.
		if (!HeroSkill.IsNew)
		{
			return;
		}
		if (UpgradeNewRibbon != null)
		{
			UpgradeNewRibbon.SetActive(HeroSkill.IsNew && canUpgrade && HeroSkill.LockState == LockState.Unlocked);
		}
		if (doTweenVisualManager != null)
		{
			doTweenVisualManager.enabled = true;
			TextNew.enabled = true;
		}
	}

	private void StopNewTween()
	{
		if(UpgradeNewRibbon != null)
		{
			UpgradeNewRibbon.SetActive(false);
		}
		if(doTweenVisualManager != null)
		{
			doTweenVisualManager.enabled = false;
			TextNew.enabled = false;
		}
	}

	void HandleOnSelectHeroSkill(HeroSkill hs)
	{
		// Every slot gets every selection, so each one refreshes its ribbons. Only the matching
		// slot shows its frame.
		imageBackground.enabled = true;
		imagePremiumFrame.enabled = false;
		RentedRibbon.SetActive(HeroSkill.SkillState == SkillState.Rented);
		if (HeroSkill.SkillState == SkillState.Premium)
		{
			imagePremiumFrame.enabled = true;
		}

		if(HeroSkill.ID == hs.ID)
		{
			if(UpgradeNewRibbon != null)
			{
				UpgradeNewRibbon.SetActive(false);
			}
			// StartSelect fires only when the frame goes from hidden to shown, so picking the same
			// skill again does not replay it.
			if (imageSelectedFrame.enabled == false)
			{
				imageSelectedFrame.enabled = true;
				SetAnimation("StartSelect", false);
			}
		}
		else
		{
			imageSelectedFrame.enabled = false;
			SetAnimation("StartSelect", true);
		}
	}

	void HandleOnHeroSkillChanged(HeroSkill skill)
	{
		if(HeroSkill.ID == skill.ID && skill.HeroID == heroID)
		{
			// This is a fresh init, not an update, so an Open skill whose unlock was already seen
			// goes straight to the New marker.
			InitSkillSelector(skill, skill.HeroID);
		}
	}

	private void SetFrameImages(int heroId)
	{
		// Other hero ids keep the current sprites.
		switch (heroId)
		{
			case 100:
				imageBackground.sprite = imageBackgroundRedSprite;
				imagePremiumFrame.sprite = imagePremiumRedSprite;
				break;

			case 102:
				imageBackground.sprite = imageBackgroundYellowSprite;
				imagePremiumFrame.sprite = imagePremiumYellowSprite;
				break;

			case 101:
				imageBackground.sprite = imageBackgroundBlueSprite;
				imagePremiumFrame.sprite = imagePremiumBlueSprite;
				break;
		}
	}

	private IEnumerator HideRentRibbon()
	{
		isRentScaleTweenActive = true;
		KillRentScaleTween();
		// The ribbon stays for 2 seconds, then shrinks over 0.3 seconds with InBack easing. It is
		// then deactivated and its scale is restored, so it appears full-size the next time it is
		// shown.
		yield return new WaitForSeconds(2f);
		scaleTweener = DOTween.To(() => tweenScaleStartValue, SetRentRibbonScale, tweenScaleEndValue, 0.3f).SetEase(Ease.InBack);
		yield return new WaitForSeconds(0.3f);
		KillRentScaleTween();
		RentedRibbon.SetActive(false);
		SetRentRibbonScale(tweenScaleStartValue);
		isRentScaleTweenActive = false;
	}

	private void SetRentRibbonScale(Vector3 scaleTo)
	{
		RentedRibbon.transform.localScale = scaleTo;
	}

	private void KillRentScaleTween()
	{
		if (scaleTweener != null)
		{
			scaleTweener.Kill();
		}
	}

	private void SetAnimation(string animationName, bool reset = false)
	{
		// Without an animator, every trigger call is a no-op.
		if (!animator)
		{
			return;
		}

		if (!reset)
		{
			animator.speed = 1;
			animator.SetTrigger(animationName);
		}
		else
		{
			animator.speed = 1000;
			animator.ResetTrigger(animationName);
		}
	}
}
