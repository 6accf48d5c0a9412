/*
 * Shows the skill icon for one hero. On enable it takes the nation's current hero, but in the
 * tutorial hero 100 overrides that. After that it follows the menu's hero-selected and new-hero
 * events.
 */
using UnityEngine;
using UnityEngine.UI;


public class GuiHeroSkillIcon : MonoBehaviour
{
	[SerializeField]
	private Image heroSkillIconCurrent;

	[SerializeField]
	private Sprite heroSkillIconBjoern;
	[SerializeField]
	private Sprite heroSkillIconNurgrim;
	[SerializeField]
	private Sprite heroSkillIconMjolnar;


	void OnEnable()
	{
		if(Player.Instance.CurrentNation.GetCurrentHero() != null)
		{
			HandleOnHeroUpdate(Player.Instance.CurrentNation.GetCurrentHero());
		}
		// This check comes after the current-hero lookup, so the tutorial icon replaces whatever
		// was set just before.
		if(TutorialController.Instance.IsInTutorial)
		{
			SetHeroSkillImage(100);
		}
		GuiHeroMenu.OnHeroSelected += HandleOnHeroUpdate;
		GuiHeroMenu.OnNewHeroPresent += HandleOnHeroUpdate;
	}

	void OnDisable()
	{
		GuiHeroMenu.OnHeroSelected -= HandleOnHeroUpdate;
		GuiHeroMenu.OnNewHeroPresent -= HandleOnHeroUpdate;
	}

	void HandleOnHeroUpdate(Hero hero)
	{
		SetHeroSkillImage(hero.Id);
	}

	/// <summary>
	/// Only ids 100, 101 and 102 are mapped. Any other id leaves the previous sprite in place.
	/// </summary>
	private void SetHeroSkillImage(int heroId)
	{
		switch(heroId)
		{
		case 102:
			heroSkillIconCurrent.sprite = heroSkillIconBjoern;
			break;

		case 101:
			heroSkillIconCurrent.sprite = heroSkillIconMjolnar;
			break;

		case 100:
			heroSkillIconCurrent.sprite = heroSkillIconNurgrim;
			break;
		}
	}
}
