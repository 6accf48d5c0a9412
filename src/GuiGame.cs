/*
 * Runs the in-battle action buttons (split, range attack, hero ability, terror goat explosion) and
 * keeps each one's ready flag, radial fill overlay, countdown text and cooldown tween in step.
 * Click handlers check the ready flag and ask SwarmGroupController to act. Switching a button off
 * with a positive cooldown starts a linear DOTween from 0 to 1 whose update callback shows the
 * remaining seconds and shrinks the overlay, and whose completion makes the button ready and
 * raises OnButtonReady. InitButtons, ActionRespawn and DisableButtons reset all three buttons
 * together. Static events subscribed in OnEnable swap which buttons show while aiming or in terror
 * goat mode.
 */
using JalraRia.SwarmLogic;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GuiGame : MonoBehaviour
{
	/// <summary>
	/// Receives the button whose cooldown tween has just finished.
	/// </summary>
	public delegate void OnButtonReadyHandler(IngameButtonType type);

	/// <summary>
	/// Assigned in Awake, so the most recently awakened instance replaces any earlier one.
	/// </summary>
	public static GuiGame Instance;

	[SerializeField]
	private GameObject PanelAnnouncer;

	[SerializeField]
	private GameObject PanelTop;

	[SerializeField]
	private GameObject CancelButtonObject;

	[SerializeField]
	private Button ButtonSplitt;

	[SerializeField]
	private GameObject ButtonSplitPressFx;

	[SerializeField]
	private GameObject ButtonSplitReadyFx;

	[SerializeField]
	private Image ImageFillSplitt;

	[SerializeField]
	private Text textSplitCoolDown;

	[SerializeField]
	private Button ButtonRangeAttack;

	[SerializeField]
	private GameObject ButtonRangeAttackPressFx;

	[SerializeField]
	private GameObject ButtonRangeAttackReadyFx;

	[SerializeField]
	private Image ImageFillRangeAttack;

	[SerializeField]
	private GameObject ButtonRangeAttackObject;

	[SerializeField]
	private GameObject ButtonRangeAttackCancelObject;

	[SerializeField]
	private Text textRangeAttackCoolDown;

	[SerializeField]
	private Button ButtonHeroAbility;

	[SerializeField]
	private GameObject ButtonHeroPressFx;

	[SerializeField]
	private GameObject ButtonHeroReadyFx;

	[SerializeField]
	private Image ImageHeroAbility;

	[SerializeField]
	private Image ImageFillHeroAbility;

	[SerializeField]
	private GameObject ButtonHeroAbilityObject;

	[SerializeField]
	private GameObject ButtonHeroAbilityCancelObject;

	[SerializeField]
	private Text textHeroAbilityCoolDown;

	[SerializeField]
	private Button ButtonTerrorGoatExplosion;

	/// <summary>
	/// Spectator button of a last man standing round: steps the camera through the living armies.
	/// </summary>
	[SerializeField]
	private GameObject ButtonLiveMissionLastManStandingObject;

	/// <summary>
	/// Set true in OnEnable and ActionRespawn, and false on leaving the game, on disable and in
	/// spectator mode.
	/// </summary>
	public bool InGameButtonsAvailable;

	/// <summary>
	/// The three ready flags gate the click handlers: a click does nothing while its flag is false.
	/// </summary>
	public bool IsHeroAbilityButtonActive;

	public bool IsRangeAttackButtonActive;

	public bool IsSplitButtonActive;

	/// <summary>
	/// One cooldown tween per button; each is killed before a new one starts and on every reset.
	/// </summary>
	private Tweener heroButtonTween;

	private Tweener splitButtonTween;

	private Tweener rangeAttackButtonTween;

	/// <summary>
	/// Light blue tint on a button's graphic while it cools down; activeColor is opaque white and
	/// removes the tint.
	/// </summary>
	private readonly Color32 coolDownColor = new Color32(161, 192, byte.MaxValue, byte.MaxValue);

	private readonly Color32 activeColor = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	/// <summary>
	/// Length in seconds of the running split cooldown, used by the fill callback to compute the
	/// remaining time; zero when no cooldown runs.
	/// </summary>
	private float splitCooldown;

	private float rangeAttackCooldown;

	private float heroAbilityCooldown;

	/// <summary>
	/// Cached in InitButtons from the upgrade state.
	/// </summary>
	private bool rangeAttackUpgraded;

	/// <summary>
	/// Raised only when a cooldown tween completes, not when InitButtons or ActionRespawn make a
	/// button ready.
	/// </summary>
	public static event OnButtonReadyHandler OnButtonReady;

	/// <summary>
	/// Does nothing unless the flag is set, no action freeze is active, a swarm controller exists
	/// and UseHeroSkill reports success. Only then do the press effect, the idle time reset and the
	/// analytics count happen.
	/// </summary>
	public void ActionHeroAbilityClick()
	{
		if (!IsHeroAbilityButtonActive)
		{
			return;
		}
		if (InputController.Instance.ActionFreezeCoolDownIsActive || SwarmGroupController.Instance == null || !SwarmGroupController.Instance.UseHeroSkill())
		{
			return;
		}
		ButtonHeroPressFx.SetActive(true);
		// Invoke finds the method by its string name, so renaming the method breaks the call
		// without a compile error. DisableButtons' CancelInvoke also cancels it.
		Invoke("DeactivateButtonHeroPressFx", 1f);
		InputController.Instance.ResetIdleTime();
		AnalyticsController.Instance.HeroAbilityCount++;
	}

	/// <summary>
	/// Unlike the hero and range attack clicks, this one does not check
	/// ActionFreezeCoolDownIsActive; only the flag and SplitSwarm's result decide.
	/// </summary>
	public void ActionSplitClick()
	{
		if (!IsSplitButtonActive)
		{
			return;
		}
		if (SwarmGroupController.Instance != null && SwarmGroupController.Instance.SplitSwarm())
		{
			ButtonSplitPressFx.SetActive(true);
			Invoke("DeactivateButtonSplitPressFx", 1f);
			InputController.Instance.ResetIdleTime();
			AnalyticsController.Instance.SplitAttackCount++;
		}
	}

	/// <summary>
	/// Analytics count the click only when StartPrepareRangeAttack returns true.
	/// </summary>
	public void ActionRangeAttackClick()
	{
		if (!IsRangeAttackButtonActive)
		{
			return;
		}
		if (!InputController.Instance.ActionFreezeCoolDownIsActive && SwarmGroupController.Instance != null && SwarmGroupController.Instance.StartPrepareRangeAttack())
		{
			ButtonRangeAttackPressFx.SetActive(true);
			Invoke("DeactivateButtonRangeAttackPressFx", 1f);
			InputController.Instance.ResetIdleTime();
			AnalyticsController.Instance.RangeAttackCount++;
		}
	}

	/// <summary>
	/// Has no ready flag; it depends only on a swarm controller existing.
	/// </summary>
	public void ActionTerrorGoatExplosionClick()
	{
		if (SwarmGroupController.Instance != null)
		{
			SwarmGroupController.Instance.GroupTerrorGoat.InitExplosion();
		}
	}

	/// <summary>
	/// Outside a network room the click is ignored. Inside one, buttons and match input are
	/// switched off before the leave dialog shows.
	/// </summary>
	public void ActionLeaveGameClick()
	{
		if (PhotonNetwork.inRoom)
		{
			InGameButtonsAvailable = false;
			InputController.Instance.IsInMatch = false;
			InputController.Instance.ResetIdleTime();
			GUIController.Instance.ShowLeaveGame();
		}
	}

	/// <summary>
	/// Has no guard, so the analytics count rises on every call.
	/// </summary>
	public void ActionUsePowerUp()
	{
		SwarmGroupController.Instance.SendUsePowerUp();
		AnalyticsController.Instance.PowerUpCount++;
	}

	public void ShowHidePanelTop(bool showHidePanelTop)
	{
		PanelTop.SetActive(showHidePanelTop);
	}

	/// <summary>
	/// The potion wheel (where the potion for the respawn is picked) is open.
	/// </summary>
	public bool IsPotionWheelOpen()
	{
		return ScrollRectSnap.Instance != null && ScrollRectSnap.Instance.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Spectator mode of a last man standing round: the button that steps the camera through the
	/// living armies shows, and the battle buttons are off; a respawn (ActionRespawn) brings them
	/// back after the round.
	/// </summary>
	public void SetLiveMissionLastManStandingActive(bool active)
	{
		ButtonLiveMissionLastManStandingObject.SetActive(active);
		if (active)
		{
			DisableButtons();
		}
		InGameButtonsAvailable = !active;
	}

	/// <summary>
	/// Stops any cooldown and leaves the button not ready under a full overlay with no countdown,
	/// so it stays greyed until SetSplitButtonActive runs from a tween completion or ActionRespawn.
	/// </summary>
	public void SetSplitButtonInActive()
	{
		splitButtonTween.Kill();
		splitCooldown = 0f;
		IsSplitButtonActive = false;
		textSplitCoolDown.text = string.Empty;
		ImageFillSplitt.enabled = true;
		ImageFillSplitt.fillAmount = 1f;
	}

	/// <summary>
	/// Same reset for the range attack, which also restores the normal face in place of the cancel
	/// face.
	/// </summary>
	public void SetRangeAttackButtonInActive()
	{
		rangeAttackButtonTween.Kill();
		rangeAttackCooldown = 0f;
		ButtonRangeAttackObject.SetActive(true);
		ButtonRangeAttackCancelObject.SetActive(false);
		IsRangeAttackButtonActive = false;
		textRangeAttackCoolDown.text = string.Empty;
		ImageFillRangeAttack.enabled = true;
		ImageFillRangeAttack.fillAmount = 1f;
	}

	/// <summary>
	/// Same reset for the hero ability, which also restores its normal face.
	/// </summary>
	public void SetHeroButtonInActive()
	{
		heroButtonTween.Kill();
		heroAbilityCooldown = 0f;
		ButtonHeroAbilityObject.SetActive(true);
		ButtonHeroAbilityCancelObject.SetActive(false);
		IsHeroAbilityButtonActive = false;
		textHeroAbilityCoolDown.text = string.Empty;
		ImageFillHeroAbility.enabled = true;
		ImageFillHeroAbility.fillAmount = 1f;
	}

	/// <summary>
	/// Skips when the button is unassigned, an action freeze is active, or the state would not
	/// change and no cooldown is given. So Switch(false) on an inactive button does nothing, while
	/// Switch(false, 5) restarts a five-second cooldown. When reenable is false, the button goes
	/// inactive under a full overlay with no tween, so nothing makes it ready again.
	/// </summary>
	public void SwitchSplitButton(bool active, float cooldownTime = 0f, bool reenable = true)
	{
		if (!(ButtonSplitt == null) && !InputController.Instance.ActionFreezeCoolDownIsActive && (IsSplitButtonActive != active || cooldownTime > 0f))
		{
			ButtonSplitt.gameObject.SetActive(true);
			IsSplitButtonActive = active;
			if (!active)
			{
				ImageFillSplitt.enabled = true;
			}
			// Overlay 0 means uncovered and 1 means fully covered.
			ImageFillSplitt.fillAmount = (active ? 0 : 1);
			if (!active && reenable && cooldownTime > 0f)
			{
				splitButtonTween.Kill();
				splitCooldown = cooldownTime;
				ButtonSplitt.targetGraphic.color = coolDownColor;
				// Value runs linearly from 0 to 1 over cooldownTime seconds. For 5 seconds, the
				// callback gets 0.5 at 2.5 s and the completion fires at 5 s.
				splitButtonTween = DOTween.To(SetSplitButtonFillAmount, 0f, 1f, cooldownTime).SetEase(Ease.Linear).OnComplete(ReactivateSplitButton);
			}
		}
	}

	/// <summary>
	/// Same guard as the split version, but with no reenable option, and it does not force the
	/// button visible. With no cooldown, the fill image's enabled state is left as it is.
	/// </summary>
	public void SwitchRangeAttackButton(bool active, float cooldownTime = 0f)
	{
		if (!(ButtonRangeAttack == null) && !InputController.Instance.ActionFreezeCoolDownIsActive && (IsRangeAttackButtonActive != active || cooldownTime > 0f))
		{
			IsRangeAttackButtonActive = active;
			ImageFillRangeAttack.fillAmount = (active ? 0 : 1);
			if (!active && cooldownTime > 0f)
			{
				rangeAttackButtonTween.Kill();
				rangeAttackCooldown = cooldownTime;
				// Starting a cooldown also leaves aiming mode: the normal face shows and the
				// cancel face hides.
				ButtonRangeAttackObject.SetActive(true);
				ButtonRangeAttackCancelObject.SetActive(false);
				ImageFillRangeAttack.enabled = true;
				ButtonRangeAttack.targetGraphic.color = coolDownColor;
				rangeAttackButtonTween = DOTween.To(SetRangeAttackButtonFillAmount, 0f, 1f, cooldownTime).SetEase(Ease.Linear).OnComplete(ReactivateRangeAttackButton);
			}
		}
	}

	/// <summary>
	/// Mirrors SwitchRangeAttackButton for the hero ability button and its faces.
	/// </summary>
	public void SwitchHeroAbilityButton(bool active, float cooldownTime = 0f)
	{
		if (!(ButtonHeroAbility == null) && !InputController.Instance.ActionFreezeCoolDownIsActive && (IsHeroAbilityButtonActive != active || cooldownTime > 0f))
		{
			IsHeroAbilityButtonActive = active;
			ImageFillHeroAbility.fillAmount = (active ? 0 : 1);
			if (!active && cooldownTime > 0f)
			{
				heroButtonTween.Kill();
				heroAbilityCooldown = cooldownTime;
				ButtonHeroAbilityObject.SetActive(true);
				ButtonHeroAbilityCancelObject.SetActive(false);
				ImageFillHeroAbility.enabled = true;
				ButtonHeroAbility.targetGraphic.color = coolDownColor;
				heroButtonTween = DOTween.To(SetHeroAbilityButtonFillAmount, 0f, 1f, cooldownTime).SetEase(Ease.Linear).OnComplete(ReactivateHeroAbilityButton);
			}
		}
	}

	/// <summary>
	/// The split flag comes from the tutorial's show setting, while its overlay comes from
	/// CanSwarmBeSplitted. The button can therefore be flagged ready yet drawn fully covered.
	/// IsHeroSkillAvailable also loads the hero icon as a side effect.
	/// </summary>
	public void InitButtons()
	{
		CancelButtonObject.SetActive(!TutorialController.Instance.IsInTutorial);
		rangeAttackUpgraded = UpgradeController.Instance.IsRangAttackEnabled();
		ButtonRangeAttack.gameObject.SetActive(rangeAttackUpgraded);
		ImageFillRangeAttack.fillAmount = (rangeAttackUpgraded ? 0 : 1);
		IsRangeAttackButtonActive = rangeAttackUpgraded;
		if (IsHeroSkillAvailable())
		{
			IsHeroAbilityButtonActive = true;
			ButtonHeroAbility.gameObject.SetActive(true);
			ImageFillHeroAbility.fillAmount = 0f;
			ButtonHeroAbilityCancelObject.SetActive(false);
			ButtonHeroAbilityObject.SetActive(true);
		}
		else
		{
			ButtonHeroAbility.gameObject.SetActive(false);
			IsHeroAbilityButtonActive = false;
			ImageFillHeroAbility.fillAmount = 1f;
		}
		bool isShowSplitButton = TutorialController.Instance.IsShowSplitButton;
		ButtonSplitt.gameObject.SetActive(isShowSplitButton);
		bool canSwarmSplit = false;
		if (SwarmGroupController.Instance != null)
		{
			canSwarmSplit = SwarmGroupController.Instance.CanSwarmBeSplitted();
		}
		ImageFillSplitt.fillAmount = (canSwarmSplit ? 0 : 1);
		IsSplitButtonActive = isShowSplitButton;
		ButtonTerrorGoatExplosion.gameObject.SetActive(false);
		textSplitCoolDown.text = string.Empty;
		textRangeAttackCoolDown.text = string.Empty;
		textHeroAbilityCoolDown.text = string.Empty;
	}

	/// <summary>
	/// Tweens are killed and cooldowns zeroed first. The Switch calls then only turn off buttons
	/// whose flag is still true; during an action freeze they skip and the flags stay as they were.
	/// CancelInvoke drops every pending Invoke on this component, so each effect is hidden directly
	/// afterwards.
	/// </summary>
	public void DisableButtons()
	{
		ImageFillRangeAttack.fillAmount = 1f;
		ImageFillHeroAbility.fillAmount = 1f;
		ImageFillSplitt.fillAmount = 1f;
		heroButtonTween.Kill();
		splitButtonTween.Kill();
		rangeAttackButtonTween.Kill();
		heroAbilityCooldown = 0f;
		splitCooldown = 0f;
		rangeAttackCooldown = 0f;
		SwitchSplitButton(false, 0f);
		SwitchRangeAttackButton(false, 0f);
		SwitchHeroAbilityButton(false, 0f);
		CancelInvoke();
		DeactivateButtonHeroPressFx();
		DeactivateButtonHeroReadyFx();
		DeactivateButtonRangeAttackPressFx();
		DeactivateButtonRangeAttackReadyFx();
		DeactivateButtonSplitPressFx();
		DeactivateButtonSplitReadyFx();
		ButtonTerrorGoatExplosion.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears every cooldown and rebuilds readiness from the current state. When the player or the
	/// range attack upgrade is missing, that button's state is left untouched. The hero and split
	/// paths play their ready effects through the Set...Active helpers.
	/// </summary>
	public void ActionRespawn()
	{
		CancelButtonObject.SetActive(true);
		heroButtonTween.Kill();
		splitButtonTween.Kill();
		rangeAttackButtonTween.Kill();
		heroAbilityCooldown = 0f;
		splitCooldown = 0f;
		rangeAttackCooldown = 0f;
		if (Player.Instance != null)
		{
			Hero currentHero = Player.Instance.CurrentNation.GetCurrentHero();
			if (currentHero != null)
			{
				if (currentHero.GetCurrentActiveHeroSkill() != null)
				{
					SetHeroAbilityButtonActive();
				}
				else
				{
					IsHeroAbilityButtonActive = false;
					ImageFillHeroAbility.fillAmount = 1f;
				}
			}
			else
			{
				IsHeroAbilityButtonActive = false;
				ImageFillHeroAbility.fillAmount = 1f;
			}
		}
		if (UpgradeController.Instance != null && UpgradeController.Instance.IsRangAttackEnabled())
		{
			ButtonRangeAttack.targetGraphic.color = activeColor;
			IsRangeAttackButtonActive = true;
			ImageFillRangeAttack.fillAmount = 0f;
			ButtonRangeAttackCancelObject.SetActive(false);
			ButtonRangeAttackObject.SetActive(true);
		}
		if (SwarmGroupController.Instance != null && SwarmGroupController.Instance.IsSwarmBigEnoughToBeSplitted())
		{
			SetSplitButtonActive();
		}
		else
		{
			IsSplitButtonActive = false;
			ImageFillSplitt.enabled = true;
			ImageFillSplitt.fillAmount = 1f;
		}
		textSplitCoolDown.text = string.Empty;
		textRangeAttackCoolDown.text = string.Empty;
		textHeroAbilityCoolDown.text = string.Empty;
		InGameButtonsAvailable = true;
		ButtonTerrorGoatExplosion.gameObject.SetActive(false);
	}

	/// <summary>
	/// The fill method is set in code, so each overlay sweeps like a clock whatever the inspector
	/// holds.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		PanelTop.SetActive(true);
		ImageFillSplitt.fillMethod = Image.FillMethod.Radial360;
		ImageFillRangeAttack.fillMethod = Image.FillMethod.Radial360;
		ImageFillHeroAbility.fillMethod = Image.FillMethod.Radial360;
	}

	/// <summary>
	/// These are static events, so every subscription here needs its removal in OnDisable;
	/// otherwise the events keep calling this disabled instance.
	/// </summary>
	private void OnEnable()
	{
		SwarmGroupController.OnZoomInCameraForRangeAttack += HandleOnZoomInCameraForRangeAttack;
		SwarmGroupController.OnZoomOutCameraForRangeAttack += HandleOnZoomOutCameraForRangeAttack;
		SwarmGroupController.OnZoomOutCameraForTeleporter += HandleOnZoomOutCameraForTeleporter;
		MissionController.OnMissionCreated += HandleOnMissionCreated;
		TerrorGoat.OnTerrorGoatStateChanged += HandleOnTerrorGoatStateChanged;
		TerrorGoatBomb.OnTerrorGoatBombExplosionStarted += HandleOnTerrorGoatBombExplosionStarted;
		PanelAnnouncer.SetActive(!TutorialController.Instance.IsInTutorial);
		CancelButtonObject.SetActive(!TutorialController.Instance.IsInTutorial);
		if (TutorialController.Instance != null && !TutorialController.Instance.IsInTutorial)
		{
			PanelTop.SetActive(true);
		}
		InGameButtonsAvailable = true;
	}

	private void OnDisable()
	{
		InGameButtonsAvailable = false;
		SwarmGroupController.OnZoomInCameraForRangeAttack -= HandleOnZoomInCameraForRangeAttack;
		SwarmGroupController.OnZoomOutCameraForRangeAttack -= HandleOnZoomOutCameraForRangeAttack;
		SwarmGroupController.OnZoomOutCameraForTeleporter -= HandleOnZoomOutCameraForTeleporter;
		MissionController.OnMissionCreated -= HandleOnMissionCreated;
		TerrorGoat.OnTerrorGoatStateChanged -= HandleOnTerrorGoatStateChanged;
		TerrorGoatBomb.OnTerrorGoatBombExplosionStarted -= HandleOnTerrorGoatBombExplosionStarted;
	}

	/// <summary>
	/// A teleporter zoom-out is treated like a hero attack zoom-out; zoomFactor is ignored.
	/// </summary>
	private void HandleOnZoomOutCameraForTeleporter(int zoomFactor)
	{
		HandleOnZoomOutCameraForRangeAttack(true);
	}

	/// <summary>
	/// In aiming mode the attack being aimed shows its cancel face with an empty overlay, while the
	/// other attack button and the split button hide.
	/// </summary>
	private void HandleOnZoomOutCameraForRangeAttack(bool isHeroRangeAttack)
	{
		if (isHeroRangeAttack)
		{
			ButtonHeroAbility.gameObject.SetActive(true);
			ButtonHeroAbilityObject.SetActive(false);
			ButtonHeroAbilityCancelObject.SetActive(true);
			ImageFillHeroAbility.fillAmount = 0f;
			ButtonRangeAttack.gameObject.SetActive(false);
		}
		else
		{
			ButtonRangeAttack.gameObject.SetActive(true);
			ButtonRangeAttackObject.SetActive(false);
			ButtonRangeAttackCancelObject.SetActive(true);
			ImageFillRangeAttack.fillAmount = 0f;
			ButtonHeroAbility.gameObject.SetActive(false);
			// During the tutorial, when the current mission's ID is "8", the range attack button
			// is hidden even while aiming; HandleOnMissionCreated shows it for that mission.
			if (TutorialController.Instance.IsInTutorial && MissionController.Instance.GetCurrentMission() != null && MissionController.Instance.GetCurrentMission().MissionID.Equals("8"))
			{
				ButtonRangeAttack.gameObject.SetActive(false);
			}
		}
		ButtonSplitt.gameObject.SetActive(false);
	}

	/// <summary>
	/// Back from aiming, normal faces return. The range overlay resets to empty only when no range
	/// cooldown runs, so a running countdown keeps its fill.
	/// </summary>
	private void HandleOnZoomInCameraForRangeAttack()
	{
		ButtonRangeAttack.gameObject.SetActive(true);
		ButtonRangeAttackObject.SetActive(true);
		ButtonRangeAttackCancelObject.SetActive(false);
		ButtonHeroAbilityObject.SetActive(true);
		ButtonHeroAbilityCancelObject.SetActive(false);
		if (!SwarmGroupController.Instance.IsRangeAttackCooldownActive)
		{
			ImageFillRangeAttack.fillAmount = 0f;
		}
		ButtonHeroAbility.gameObject.SetActive(IsHeroSkillAvailable());
		ButtonSplitt.gameObject.SetActive(true);
	}

	private void HandleOnMissionCreated(Mission mission)
	{
		if (TutorialController.Instance.IsInTutorial && mission != null && mission.MissionID.Equals("8"))
		{
			ButtonRangeAttack.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Reacts only to the player's own swarm group. While the goat is active, all battle buttons
	/// hide and the explosion button shows only when the hero has exactly 2 available active
	/// upgrades.
	/// </summary>
	private void HandleOnTerrorGoatStateChanged(TerrorGoat terrorGoat, bool isActive)
	{
		SwarmGroupController swarmGroupById = SwarmsController.Instance.GetSwarmGroupByID(terrorGoat.GroupId);
		if (!swarmGroupById.IsMine())
		{
			return;
		}
		if (isActive)
		{
			CancelButtonObject.SetActive(false);
			ButtonRangeAttack.gameObject.SetActive(false);
			ButtonSplitt.gameObject.SetActive(false);
			ButtonHeroAbility.gameObject.SetActive(false);
			int countOfAvailableActiveHeroUpgrades = HeroSkillController.GetCountOfAvailableActiveHeroUpgrades(Player.Instance.CurrentNation.GetCurrentHero());
			ButtonTerrorGoatExplosion.gameObject.SetActive(countOfAvailableActiveHeroUpgrades == 2);
		}
		else
		{
			ResetButtonsAfterTerrorGoatMode();
		}
	}

	/// <summary>
	/// Once the player's own bomb starts exploding, the explosion button hides.
	/// </summary>
	private void HandleOnTerrorGoatBombExplosionStarted(int ownerId, Vector3 explosionPosition)
	{
		SwarmGroupController swarmGroupById = SwarmsController.Instance.GetSwarmGroupByID(ownerId);
		if (!swarmGroupById.IsMine())
		{
			return;
		}
		ButtonTerrorGoatExplosion.gameObject.SetActive(false);
	}

	/// <summary>
	/// Restores visibility only; ready flags, fills and cooldowns are not touched.
	/// </summary>
	private void ResetButtonsAfterTerrorGoatMode()
	{
		CancelButtonObject.SetActive(true);
		if (IsHeroSkillAvailable())
		{
			ButtonHeroAbility.gameObject.SetActive(true);
		}
		if (UpgradeController.Instance.IsRangAttackEnabled())
		{
			ButtonRangeAttack.gameObject.SetActive(true);
		}
		ButtonSplitt.gameObject.SetActive(true);
		ButtonTerrorGoatExplosion.gameObject.SetActive(false);
	}

	/// <summary>
	/// Besides returning whether an active hero skill exists, it loads "UpgradeEffectIcons/" plus
	/// the skill's effect type from Resources on every call and assigns it to both hero images. If
	/// no such sprite exists, Resources.Load yields null.
	/// </summary>
	private bool IsHeroSkillAvailable()
	{
		Hero currentHero = Player.Instance.CurrentNation.GetCurrentHero();
		if (currentHero != null)
		{
			HeroSkill currentActiveHeroSkill = currentHero.GetCurrentActiveHeroSkill();
			if (currentActiveHeroSkill != null)
			{
				Sprite sprite = UnityEngine.Resources.Load<Sprite>("UpgradeEffectIcons/" + currentActiveHeroSkill.GetActiveSkillEffectType());
				ImageFillHeroAbility.sprite = sprite;
				ImageHeroAbility.sprite = sprite;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// value comes from the tween, from 0 to 1. With a 5 s cooldown and value 0.4, 3 s remain,
	/// shown as "3" with the overlay at 0.6. At value 0.9, 0.5 s remain, shown as "0.5".
	/// </summary>
	private void SetSplitButtonFillAmount(float value)
	{
		float remainingSeconds = splitCooldown - value * splitCooldown;
		if (remainingSeconds < 1f)
		{
			textSplitCoolDown.text = remainingSeconds.ToString("F1");
		}
		else
		{
			textSplitCoolDown.text = remainingSeconds.ToString("N0");
		}
		ImageFillSplitt.fillAmount = 1f - value;
	}

	/// <summary>
	/// The button is made ready before the event is raised, so listeners already see
	/// IsSplitButtonActive set.
	/// </summary>
	private void ReactivateSplitButton()
	{
		SetSplitButtonActive();
		if (GuiGame.OnButtonReady != null)
		{
			GuiGame.OnButtonReady(IngameButtonType.Split);
		}
	}

	/// <summary>
	/// Hides the overlay image entirely instead of setting its fill to 0. Switching to inactive
	/// re-enables it.
	/// </summary>
	private void SetSplitButtonActive()
	{
		IsSplitButtonActive = true;
		textSplitCoolDown.text = string.Empty;
		ImageFillSplitt.enabled = false;
		ButtonSplitt.targetGraphic.color = activeColor;
		ButtonSplitReadyFx.SetActive(true);
		Invoke("DeactivateButtonSplitReadyFx", 1f);
	}

	private void DeactivateButtonSplitReadyFx()
	{
		ButtonSplitReadyFx.SetActive(false);
	}

	private void DeactivateButtonSplitPressFx()
	{
		ButtonSplitPressFx.SetActive(false);
	}

	/// <summary>
	/// Same countdown arithmetic as the split callback, using rangeAttackCooldown.
	/// </summary>
	private void SetRangeAttackButtonFillAmount(float value)
	{
		float remainingSeconds = rangeAttackCooldown - value * rangeAttackCooldown;
		if (remainingSeconds < 1f)
		{
			textRangeAttackCoolDown.text = remainingSeconds.ToString("F1");
		}
		else
		{
			textRangeAttackCoolDown.text = remainingSeconds.ToString("N0");
		}
		ImageFillRangeAttack.fillAmount = 1f - value;
	}

	private void ReactivateRangeAttackButton()
	{
		SetRangeAttackButtonActive();
		if (GuiGame.OnButtonReady != null)
		{
			GuiGame.OnButtonReady(IngameButtonType.RangeAttack);
		}
	}

	/// <summary>
	/// The ready effect hides itself after one second through a name-based Invoke.
	/// </summary>
	private void SetRangeAttackButtonActive()
	{
		IsRangeAttackButtonActive = true;
		textRangeAttackCoolDown.text = string.Empty;
		ImageFillRangeAttack.enabled = false;
		ButtonRangeAttack.targetGraphic.color = activeColor;
		ButtonRangeAttackReadyFx.SetActive(true);
		Invoke("DeactivateButtonRangeAttackReadyFx", 1f);
	}

	private void DeactivateButtonRangeAttackReadyFx()
	{
		ButtonRangeAttackReadyFx.SetActive(false);
	}

	private void DeactivateButtonRangeAttackPressFx()
	{
		ButtonRangeAttackPressFx.SetActive(false);
	}

	/// <summary>
	/// Same countdown arithmetic, using heroAbilityCooldown.
	/// </summary>
	private void SetHeroAbilityButtonFillAmount(float value)
	{
		float remainingSeconds = heroAbilityCooldown - value * heroAbilityCooldown;
		if (remainingSeconds < 1f)
		{
			textHeroAbilityCoolDown.text = remainingSeconds.ToString("F1");
		}
		else
		{
			textHeroAbilityCoolDown.text = remainingSeconds.ToString("N0");
		}
		ImageFillHeroAbility.fillAmount = 1f - value;
	}

	private void ReactivateHeroAbilityButton()
	{
		SetHeroAbilityButtonActive();
		if (GuiGame.OnButtonReady != null)
		{
			GuiGame.OnButtonReady(IngameButtonType.Hero);
		}
	}

	/// <summary>
	/// Unlike the other two activators, this one also makes the button visible, restores the normal
	/// face and sets the overlay fill to 0.
	/// </summary>
	private void SetHeroAbilityButtonActive()
	{
		ButtonHeroAbility.gameObject.SetActive(true);
		IsHeroAbilityButtonActive = true;
		textHeroAbilityCoolDown.text = string.Empty;
		ImageFillHeroAbility.enabled = false;
		ButtonHeroAbility.targetGraphic.color = activeColor;
		ButtonHeroReadyFx.SetActive(true);
		ButtonHeroAbilityCancelObject.SetActive(false);
		ButtonHeroAbilityObject.SetActive(true);
		ImageFillHeroAbility.fillAmount = 0f;
		Invoke("DeactivateButtonHeroReadyFx", 1f);
	}

	private void DeactivateButtonHeroReadyFx()
	{
		ButtonHeroReadyFx.SetActive(false);
	}

	private void DeactivateButtonHeroPressFx()
	{
		ButtonHeroPressFx.SetActive(false);
	}
}
