/*
 * Drives the hero screen: browsing heroes in a fixed id cycle, showing the selected one with
 * portrait, level, ability and skill selectors, and buying, unlocking or using heroes and their
 * skills. Every action ends in SetSelectedHero or SetSelectedHeroSkill, which hide the buttons and
 * then re-show them from the hero's and skill's current state. Other components learn of changes
 * through six static events. In the result flow after a match, InitScreen also shows the continue
 * button and reports hero XP progress a moment later.
 */
using JalraRia;
public class GuiHeroMenu : UnityEngine.MonoBehaviour
{
	public delegate void OnHeroSelectedHander(Hero hero);
	public delegate void OnHeroSwitchedHander(Hero hero);
	public delegate void OnInitHeroHandler(Hero hero);
	public delegate void OnNewHeroPresentHander(Hero hero);
	/// <summary>
	/// progress is CurrentXp divided by RequiredXp. lvlUp is true when the match total passes the
	/// level's requirement, as SetHeroXpResults computes it.
	/// </summary>
	public delegate void OnResultHeroXPHandler(float progress, bool lvlUp = false);
	public delegate void OnSelectHeroSkillHandler(HeroSkill skill);
	/// <summary>
	/// Assigned in Awake, so if more than one menu wakes, the last one wins.
	/// </summary>
	public static GuiHeroMenu Instance;
	/// <summary>
	/// Read by InitScreen. When true, InitScreen shows the close and continue buttons, reports XP
	/// results and does not raise OnNewHeroPresent. It is also handed on to the rent screen.
	/// </summary>
	public bool IsResultFlow;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text heroContainerHeroNameText;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text heroContainerHeroSpecialText;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject heroPrefab;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text textHeroName;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text textHeroDescription;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text textHeroSkillName;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text textHeroLevel;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image imageHero;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject animationNugrimHero;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject animationBjornHero;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject animationMjolnarHero;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject animationTeleporterHero;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject animationVoodooHero;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject animationTerrorGoatHero;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject nurgrimFrameFxObject;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject mjolnarFrameFxObject;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject bjornFrameFxObject;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject teleporterFrameFxObject;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject voodooFrameFxObject;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject terrorGoatFrameFxObject;
	/// <summary>
	/// Tint for imageHero: unlockedHero when the hero is unlocked and owned, lockedHero when it is
	/// locked.
	/// </summary>
	[UnityEngine.SerializeField]
	private UnityEngine.Color unlockedHero;
	[UnityEngine.SerializeField]
	private UnityEngine.Color lockedHero;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image questionMark;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button ButtonUse;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button ButtonUnlockGold;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button ButtonUnlockAndBuySkill;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject buttonContinue;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button ButtonClose;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text TextHeroUnlockPrice;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text TextHeroUnlockAndBuyPrice;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject goMaxLevelFx;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject HeroSkillSelectorPref;
	[UnityEngine.SerializeField]
	private GuiHeroSkillSelector[] passiveHeroSkillSelectors;
	[UnityEngine.SerializeField]
	private GuiHeroSkillSelector[] activeHeroSkillSelectors;

	/// <summary>
	/// The shown skill and hero. Most actions read these instead of taking arguments, so InitScreen
	/// or a selection has to set them before any buy or use button is pressed.
	/// </summary>
	private HeroSkill selectedHeroSkill;
	private Hero selectedHero;

	public static event GuiHeroMenu.OnHeroSelectedHander OnHeroSelected;
	public static event GuiHeroMenu.OnNewHeroPresentHander OnNewHeroPresent;
	public static event GuiHeroMenu.OnHeroSwitchedHander OnHeroSwitched;
	public static event GuiHeroMenu.OnResultHeroXPHandler OnResultHeroXP;
	public static event GuiHeroMenu.OnSelectHeroSkillHandler OnSelectHeroSkill;
	public static event GuiHeroMenu.OnInitHeroHandler OnInitHero;

	public void ActionNextHero()
	{
		// Hero browsing stays blocked until tutorial step 5, the same step at which OnEnable makes
		// the close button pressable.
		if (TutorialController.Instance.CurrentTutorialStep < 5)
		{
			return;
		}
		// Steps through ids 100 to 105. When no hero has the next id, for example after 105, it
		// wraps to 100.
		Hero hero = Player.Instance.CurrentNation.GetHeroByID(selectedHero.Id + 1);
		if (hero == null)
		{
			hero = Player.Instance.CurrentNation.GetHeroByID(100);
		}
		// With new heroes disabled, 103 is skipped and the cycle goes from 102 back to 100. Ids
		// 104 and 105 are then not reached this way, since 103 is the only step past 102.
		if (!Balancing.Instance.IsNewHeroesEnabled && hero.Id == 103)
		{
			hero = Player.Instance.CurrentNation.GetHeroByID(100);
		}
		// The event fires only for a real change, and before the display is refreshed.
		if (OnHeroSelected != null && selectedHero != hero)
		{
			OnHeroSelected(hero);
		}
		SetSelectedHero(hero);
	}

	public void ActionPreviousHero()
	{
		if (TutorialController.Instance.CurrentTutorialStep < 5)
		{
			return;
		}
		Hero hero = Player.Instance.CurrentNation.GetHeroByID(selectedHero.Id - 1);
		// Wrapping backwards lands on the last id of the enabled set: from 100 to 105, or to 102
		// when new heroes are disabled.
		if (hero == null)
		{
			if (Balancing.Instance.IsNewHeroesEnabled)
			{
				hero = Player.Instance.CurrentNation.GetHeroByID(105);
			}
			else
			{
				hero = Player.Instance.CurrentNation.GetHeroByID(102);
			}
		}
		if (OnHeroSelected != null && selectedHero != hero)
		{
			OnHeroSelected(hero);
		}
		SetSelectedHero(hero);
	}

	public void InitScreen(int selectedHeroId = 100, HeroSkill heroSkill = null)
	{
		// The default id 100 means showing the current hero if there is one. Any other id, or
		// having no current hero, shows that id instead, so passing 100 explicitly also shows the
		// current hero.
		if (Player.Instance.CurrentNation.GetCurrentHero() != null && selectedHeroId == 100)
		{
			SetSelectedHero(Player.Instance.CurrentNation.GetCurrentHero());
			// OnNewHeroPresent is raised only outside the result flow. In this branch it comes
			// after the refresh; in the other branch it comes before it.
			if (!IsResultFlow && OnNewHeroPresent != null)
			{
				OnNewHeroPresent(Player.Instance.CurrentNation.GetCurrentHero());
			}
		}
		else
		{
			Hero hero = Player.Instance.CurrentNation.GetHeroByID(selectedHeroId);
			if (!IsResultFlow && OnNewHeroPresent != null)
			{
				OnNewHeroPresent(hero);
			}
			SetSelectedHero(hero);
		}
		if (IsResultFlow)
		{
			ButtonClose.gameObject.SetActive(true);
			ButtonClose.interactable = true;
			buttonContinue.SetActive(true);
			if (heroSkill == null)
			{
				// Invoke finds the method by its name, so renaming SetHeroXpResults stops the XP
				// report. The report runs 1.5 s after the screen opens and is skipped when a skill
				// is passed in.
				Invoke("SetHeroXpResults", 1.5f);
			}
		}
		if (heroSkill != null)
		{
			// A passed skill is rented only after the hero display has been set up.
			HeroSkillController.Instance.RentHeroSkillUpgrade(heroSkill);
		}
	}

	/// <summary>
	/// After a hero pack was bought on this screen: the selected hero is shown unlocked, its
	/// question mark giving way to its animated portrait and frame effect.
	/// </summary>
	public void PlayHeroUnlockAnimation()
	{
		if (selectedHero != null)
		{
			SetSelectedHero(selectedHero);
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		// Before tutorial step 5 the close button is visible but cannot be pressed. The continue
		// button stays hidden until InitScreen shows it in the result flow.
		ButtonClose.interactable = TutorialController.Instance.CurrentTutorialStep >= 5;
		ButtonClose.gameObject.SetActive(true);
		buttonContinue.SetActive(false);
		// Subscribed here and removed in OnDisable, so a hidden menu ignores skill unlocks. The
		// timed analytics event likewise starts here and ends there.
		HeroSkill.OnHeroSkillUnlocked += HandleOnHeroSkillUnlocked;
		AnalyticsController.Instance.LogTimedEvent("StayHeroScreen");
		MainUIController.Instance.SetVideoOverlay(false);
	}

	private void OnDisable()
	{
		HeroSkill.OnHeroSkillUnlocked -= HandleOnHeroSkillUnlocked;
		AnalyticsController.Instance.LogEndTimedEvent("StayHeroScreen");
	}

	private void HandleOnHeroSkillUnlocked(int upgradeID)
	{
		// Only selectors whose skill id matches are refreshed, and null slots are skipped.
		for (int i = 0; i < passiveHeroSkillSelectors.Length; i++)
		{
			if (passiveHeroSkillSelectors[i] != null && passiveHeroSkillSelectors[i].HeroSkill.ID == upgradeID)
			{
				passiveHeroSkillSelectors[i].UpdateSkillSelector();
			}
		}
		for (int i = 0; i < activeHeroSkillSelectors.Length; i++)
		{
			if (activeHeroSkillSelectors[i] != null && activeHeroSkillSelectors[i].HeroSkill.ID == upgradeID)
			{
				activeHeroSkillSelectors[i].UpdateSkillSelector();
			}
		}
	}

	private void ResetButtons()
	{
		ButtonUse.gameObject.SetActive(false);
		ButtonUnlockGold.gameObject.SetActive(false);
		ButtonUnlockAndBuySkill.gameObject.SetActive(false);
		// StopCoroutine with a name stops only coroutines that were started with that same name
		// string.
		StopCoroutine("StartSkillTimer");
	}

	private void SetSelectedHero(Hero hero)
	{
		ResetButtons();
		if (hero != null)
		{
			selectedHero = hero;
			// Falls back to the raw key when localization returns nothing, so a missing
			// translation shows the key.
			string heroName = I2.Loc.ScriptLocalization.Get(selectedHero.NameKey);
			if (string.IsNullOrEmpty(heroName))
			{
				heroName = selectedHero.NameKey;
			}
			heroContainerHeroNameText.text = heroName;
			textHeroName.text = heroName;
			// Exactly one portrait animation and one frame effect match each id from 100 to 105.
			// Any other id shows none of them.
			animationMjolnarHero.SetActive(hero.Id == 101);
			animationNugrimHero.SetActive(hero.Id == 100);
			animationBjornHero.SetActive(hero.Id == 102);
			animationTeleporterHero.SetActive(hero.Id == 103);
			animationVoodooHero.SetActive(hero.Id == 104);
			animationTerrorGoatHero.SetActive(hero.Id == 105);
			mjolnarFrameFxObject.SetActive(hero.Id == 101);
			nurgrimFrameFxObject.SetActive(hero.Id == 100);
			bjornFrameFxObject.SetActive(hero.Id == 102);
			teleporterFrameFxObject.SetActive(hero.Id == 103);
			voodooFrameFxObject.SetActive(hero.Id == 104);
			terrorGoatFrameFxObject.SetActive(hero.Id == 105);
			if (hero.HasMaxLevel())
			{
				textHeroLevel.text = I2.Loc.ScriptLocalization.Get("Level.Max");
			}
			else
			{
				// Format D prints the whole number with no separators, so 7 is shown as "7".
				textHeroLevel.text = selectedHero.Level.ToString("D");
			}
			string abilityName = hero.GetHeroAbilityName();
			if (string.IsNullOrEmpty(abilityName))
			{
				heroContainerHeroSpecialText.text = string.Empty;
				textHeroSkillName.text = string.Empty;
			}
			else
			{
				// The ability name is used as the suffix of a localization key that starts with
				// "EffectType.".
				string abilityText = I2.Loc.ScriptLocalization.Get("EffectType." + abilityName);
				heroContainerHeroSpecialText.text = abilityText;
				textHeroSkillName.text = abilityText;
			}
			int ownedPassiveSkills = 0;
			System.Collections.Generic.List<HeroSkill> passiveSkills = hero.GetHeroSkillsOfType(Enums.SkillType.Passive);
			for (int i = 0; i < passiveSkills.Count; i++)
			{
				// Skills beyond the number of selectors are not shown. Selectors past the skill
				// count keep their previous content.
				if (passiveHeroSkillSelectors.Length <= i)
				{
					break;
				}
				passiveHeroSkillSelectors[i].InitSkillSelector(passiveSkills[i], selectedHero.Id);
				if (passiveSkills[i].SkillState == SkillState.Done || passiveSkills[i].SkillState == SkillState.Rented || passiveSkills[i].SkillState == SkillState.Premium)
				{
					ownedPassiveSkills++;
				}
			}
			int ownedActiveSkills = 0;
			System.Collections.Generic.List<HeroSkill> activeSkills = hero.GetHeroSkillsOfType(Enums.SkillType.Active);
			for (int i = 0; i < activeSkills.Count; i++)
			{
				if (activeHeroSkillSelectors.Length <= i)
				{
					break;
				}
				activeHeroSkillSelectors[i].InitSkillSelector(activeSkills[i], selectedHero.Id);
				if (activeSkills[i].SkillState == SkillState.Done || activeSkills[i].SkillState == SkillState.Rented || activeSkills[i].SkillState == SkillState.Premium)
				{
					ownedActiveSkills++;
				}
				if (i == 0)
				{
					// Selecting the first active skill runs ResetButtons again and may show
					// ButtonUse. The lock-state block below then sets the buttons for the hero.
					SetSelectedHeroSkill(activeSkills[i]);
				}
			}
			TextHeroUnlockPrice.text = hero.Price.ToString("D");
			TextHeroUnlockAndBuyPrice.text = hero.UnlockPrice.ToString("D");
			// Owned and unlocked: the animated portrait replaces imageHero, and ButtonUse appears
			// unless this is already the current hero. Locked: a tinted image with a question mark
			// replaces every animation, while the frame effects stay on. Any other state leaves
			// imageHero and questionMark as the previous hero left them.
			if (hero.LockState == LockState.Unlocked && hero.Ownership == Ownership.Owning)
			{
				if (Player.Instance.CurrentNation.GetCurrentHero() != hero)
				{
					ButtonUse.gameObject.SetActive(true);
				}
				imageHero.color = unlockedHero;
				questionMark.enabled = false;
				imageHero.enabled = false;
			}
			else if (hero.LockState == LockState.Locked)
			{
				imageHero.color = lockedHero;
				questionMark.enabled = true;
				imageHero.enabled = true;
				animationMjolnarHero.SetActive(false);
				animationNugrimHero.SetActive(false);
				animationBjornHero.SetActive(false);
				animationTeleporterHero.SetActive(false);
				animationVoodooHero.SetActive(false);
				animationTerrorGoatHero.SetActive(false);
			}
		}
		else
		{
			// With a null hero only the name and level are cleared, and selectedHero keeps the
			// previous hero.
			textHeroName.text = string.Empty;
			textHeroLevel.text = string.Empty;
		}
	}

	private void SetHeroXpResults()
	{
		if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
		{
			return;
		}
		int bonusXp = GameController.Instance.BonusXpGetSession;
		int sessionXp = GameController.Instance.XpGetSession;
		int rankXp = GameController.Instance.CalcRankXp();
		int fixedBonusXp = Balancing.Instance.FixedBonusXpAtRoundFinished;
		int xpAtMatchStart = GameController.Instance.XpHeroAtMatchStart;
		// Example: 80 XP at match start, 10 for rank, 15 from the session, 0 bonus and 5 fixed
		// make 110. Against 100 required for the level, 110 / 100 = 1.1 > 1, so the event reports
		// a level-up.
		float totalXp = xpAtMatchStart + rankXp + sessionXp + bonusXp + fixedBonusXp;
		Hero hero = Player.Instance.CurrentNation.GetCurrentHero();
		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt level = hero.Level;
		float requiredXp = hero.GetRequiredXpForLevel((int)level);
		if (OnResultHeroXP != null)
		{
			// Progress is the hero's stored XP share, for example 40 / 100 = 0.4. It is computed
			// in float, so it is not cut to 0.
			OnResultHeroXP((float)hero.CurrentXp / (float)hero.RequiredXp, totalXp / requiredXp > 1f);
		}
	}

	public void ActionSelectSkill(HeroSkill skill)
	{
		SetSelectedHeroSkill(skill);
	}

	private void SetSelectedHeroSkill(HeroSkill skill)
	{
		if (skill != null)
		{
			// Selecting a skill marks it as seen.
			skill.IsNew = false;
			selectedHeroSkill = skill;
			ResetButtons();
			// Buttons change only when a current hero exists and a different hero is shown. For
			// the current hero they stay hidden after ResetButtons.
			if (Player.Instance.CurrentNation.GetCurrentHero() != null && selectedHero.Id != Player.Instance.CurrentNation.GetCurrentHero().Id)
			{
				if (skill.SkillState != SkillState.Locked || skill.LockState == LockState.Locked)
				{
					if (selectedHero.Ownership == Ownership.Owning)
					{
						ButtonUse.gameObject.SetActive(true);
					}
					else if (selectedHero.LockState == LockState.Locked)
					{
						ButtonUnlockGold.gameObject.SetActive(false);
					}
					else
					{
						ButtonUnlockGold.gameObject.SetActive(false);
					}
				}
			}
			if (OnSelectHeroSkill != null)
			{
				// Raised on every non-null selection, including the automatic first-skill
				// selection from SetSelectedHero. GuiHeroUpgradeIndicator rechecks its indicator
				// when this fires.
				OnSelectHeroSkill(skill);
			}
		}
		else
		{
			textHeroLevel.text = string.Empty;
		}
	}

	public void ActionStartSkillUpgrade()
	{
		// Kept apart, since the refresh below selects the hero's first active skill on its way.
		HeroSkill skill = selectedHeroSkill;
		if (HeroSkillController.Instance.CanDoSkillUpgrade())
		{
			Nation nation = Player.Instance.CurrentNation;
			// Gold is checked and removed before the upgrade starts. The upgrade is stamped with
			// local time from DateTime.Now.
			if (nation.HasEnoughGold((int)selectedHeroSkill.UnlockPrice))
			{
				nation.RemoveGold((int)selectedHeroSkill.UnlockPrice);
				HeroSkillController.Instance.StartUpgradeSkillForHero(selectedHeroSkill.ID, selectedHero.Id, System.DateTime.Now);
			}
			else
			{
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Gold, (int)selectedHeroSkill.UnlockPrice));
			}
		}
		else
		{
			DebugController.Log("Can't start skill upgrade!");
		}
		// The refresh runs whether or not the upgrade started, so the buttons and selectors show
		// the new state.
		SetSelectedHero(selectedHero);
		SetSelectedHeroSkill(skill);
		AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "SkillBuy_" + skill.NameKey, true);
	}

	public void ActionInstantSkillUpgrade()
	{
		// Locked or rented skills go to InstantUpgradeSkill with InstantBuyAndUnlockPrice, and
		// every other state goes to SkipUpgradeSkill. Only the skill, not the hero, is refreshed
		// afterwards.
		if (selectedHeroSkill.SkillState == SkillState.Locked || selectedHeroSkill.SkillState == SkillState.Rented)
		{
			HeroSkillController.Instance.InstantUpgradeSkill(selectedHeroSkill.ID, selectedHero.Id, (int)selectedHeroSkill.InstantBuyAndUnlockPrice);
		}
		else
		{
			HeroSkillController.Instance.SkipUpgradeSkill(selectedHeroSkill.ID, selectedHero.Id, false);
		}
		SetSelectedHeroSkill(selectedHeroSkill);
		AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "SkillBuyItNow_" + selectedHeroSkill.NameKey, true);
	}

	public void ActionRentWithVideo()
	{
		// The gold price is paid before the video mini-game opens. That screen receives the
		// result-flow flag, the skill, and the hero screen as its last argument.
		if (!Player.Instance.CurrentNation.HasEnoughGold((int)selectedHeroSkill.UnlockPrice))
		{
			UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Gold, (int)selectedHeroSkill.UnlockPrice));
			return;
		}
		Player.Instance.CurrentNation.RemoveGold((int)selectedHeroSkill.UnlockPrice);
		AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "StartRent_" + selectedHeroSkill.NameKey, true);
		MainUIController.Instance.OpenScreen(GameScreen.ForgeVideoMiniGame, IsResultFlow, selectedHeroSkill, GameScreen.Hero);
	}

	public GuiHeroSkillSelector[] GetHeroSkillSelectors(Enums.SkillType type)
	{
		// Returns the serialized arrays themselves, not copies, so callers see and can change the
		// menu's selectors. Any other type gives an empty array.
		GuiHeroSkillSelector[] selectors = new GuiHeroSkillSelector[0];
		switch (type)
		{
			case Enums.SkillType.Active:
				selectors = activeHeroSkillSelectors;
				break;
			case Enums.SkillType.Passive:
				selectors = passiveHeroSkillSelectors;
				break;
		}
		return selectors;
	}

	public void ActionUseHero()
	{
		// After the switch, the refresh hides ButtonUse because the shown hero is now the current
		// one.
		Player.Instance.CurrentNation.SetCurrentHero(selectedHero);
		if (OnHeroSwitched != null)
		{
			OnHeroSwitched(selectedHero);
		}
		SetSelectedHero(selectedHero);
		SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID");
		AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "HeroUse_" + selectedHero.NameKey, true);
	}

	public void ActionBuyHero()
	{
		if (selectedHero != null)
		{
			// On success the hero is bought, made current and refreshed, and then ActionUseHero
			// runs as well. Without enough gold, the feedback screen asks for the price. The
			// analytics event is logged in both cases.
			if (Player.Instance.CurrentNation.HasEnoughGold((int)selectedHero.Price))
			{
				Player.Instance.CurrentNation.RemoveGold((int)selectedHero.Price);
				selectedHero.SetBought();
				Player.Instance.CurrentNation.SetCurrentHero(selectedHero);
				if (OnHeroSwitched != null)
				{
					OnHeroSwitched(selectedHero);
				}
				SetSelectedHero(selectedHero);
				ActionUseHero();
			}
			else
			{
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Gold, (int)selectedHero.Price));
			}
			AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "HeroBuy_" + selectedHero.NameKey, true);
		}
	}

	public void ActionUnlockAndBuyHero()
	{
		if (selectedHero != null)
		{
			// Paid in rubies: the hero is unlocked, marked bought, re-shown through
			// ActionSelectHero and made current. ActionSelectHero raises no OnHeroSelected here,
			// because the hero is already selected.
			if (Player.Instance.HasEnoughRubies((int)selectedHero.UnlockPrice))
			{
				Player.Instance.RemoveRubies((int)selectedHero.UnlockPrice, SinkType.Hero);
				selectedHero.UnlockHero();
				selectedHero.SetBought();
				ActionSelectHero(selectedHero);
				ActionUseHero();
			}
			else
			{
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Rubies, (int)selectedHero.UnlockPrice));
			}
			AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "HeroUnlockAndBuy_" + selectedHero.NameKey, true);
		}
	}

	public void ActionSelectHero(Hero hero)
	{
		// Raises OnHeroSelected only when the hero differs from the one shown. The display is
		// refreshed either way.
		if (OnHeroSelected != null && selectedHero != hero)
		{
			OnHeroSelected(hero);
		}
		SetSelectedHero(hero);
	}

	public void ActionClose()
	{
		MainUIController.Instance.OpenScreen(GameScreen.MainScreen, null, null, null);
	}

	public void ActionContinue()
	{
		// A cancelled game returns to the main screen. Otherwise, training creates a new training
		// room and other modes join the lobby to start a battle.
		if (GameController.Instance.GameCanceled)
		{
			ActionClose();
			return;
		}
		if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
		{
			NetworkController.Instance.CreateTrainingRoom();
		}
		else
		{
			NetworkController.Instance.JoinLobbyAndStartBattle(null, null);
		}
	}
}
