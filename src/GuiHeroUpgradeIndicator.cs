/*
 * Keeps an inherited upgrade indicator in step with hero skill state. It subscribes to five static
 * events on its first enable and unsubscribes only when destroyed. Upgrade start and finish toggle
 * the in-progress indicator. Upgrade finish, save loads, skill unlocks and skill selections in the
 * hero menu re-run CheckIndicatorVisibility.
 */
using JalraRia;
public class GuiHeroUpgradeIndicator : GuiUpgradeIndicator
{
	/// <summary>
	/// Stops the handlers from being added twice, since OnEnable runs on every re-enable while
	/// removal happens only in OnDestroy. A disabled indicator therefore keeps reacting to events.
	/// </summary>
	private bool subscribed;

	private void OnEnable()
	{
		if (!subscribed)
		{
			Subscribe();
		}
	}

	private void OnDestroy()
	{
		UnSubscribe();
	}

	private void OnSaveGameLoaded()
	{
		CheckIndicatorVisibility();
	}

	private void Subscribe()
	{
		HeroSkillController.OnHeroSkillUpgradeStarted += OnHeroSkillUpgradeStarted;
		HeroSkillController.OnHeroSkillUpgradeFinished += OnHeroSkillUpgradeFinished;
		SaveController.OnSaveGameLoaded += OnSaveGameLoaded;
		HeroSkill.OnHeroSkillUnlocked += OnHeroSkillUnlocked;
		GuiHeroMenu.OnSelectHeroSkill += OnSelectHeroSkill;
		subscribed = true;
	}

	private void UnSubscribe()
	{
		HeroSkillController.OnHeroSkillUpgradeStarted -= OnHeroSkillUpgradeStarted;
		HeroSkillController.OnHeroSkillUpgradeFinished -= OnHeroSkillUpgradeFinished;
		SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;
		HeroSkill.OnHeroSkillUnlocked -= OnHeroSkillUnlocked;
		GuiHeroMenu.OnSelectHeroSkill -= OnSelectHeroSkill;
		subscribed = false;
	}

	private void OnHeroSkillUpgradeStarted(int heroID, int skillID)
	{
		EnableOnUpgradeIndicator();
	}

	private void OnHeroSkillUpgradeFinished(int heroID, int skillID)
	{
		DisableOnUpgradeIndicator();
		CheckIndicatorVisibility();
	}

	private void OnSelectHeroSkill(HeroSkill skill)
	{
		CheckIndicatorVisibility();
	}

	private void CheckIndicatorVisibility()
	{
		if (HeroSkillController.Instance == null)
		{
			return;
		}
		// A running upgrade takes precedence and leaves the new-skill indicator as it is.
		// Otherwise the new-skill indicator shows until every unlocked hero skill has been seen.
		if (HeroSkillController.Instance.IsUpgradingSkill())
		{
			EnableOnUpgradeIndicator();
			return;
		}
		if (HeroSkillController.Instance.AreAllUnlockedHeroSkillsSeen())
		{
			DisableNewUpgradeInidcator();
		}
		else
		{
			EnableNewUpgradeIndicator();
		}
	}

	private void OnHeroSkillUnlocked(int upgradeID)
	{
		CheckIndicatorVisibility();
	}
}
