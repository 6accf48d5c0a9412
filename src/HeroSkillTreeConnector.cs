/*
 * Fills the connector lines of the hero skill tree from how many of the shown hero's skills are
 * owned, counting a skill whose state is Done, Rented or Premium. It redraws when enabled, when
 * another hero is selected and when any hero's values change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HeroSkillTreeConnector : MonoBehaviour {

	[SerializeField]
	private Image root;

	[SerializeField]
	private Image connectorPassive1To2;

	[SerializeField]
	private Image connectorPassive2To3;

	[SerializeField]
	private Image connectorActive1To2;

	private void OnEnable()
	{
		GuiHeroMenu.OnHeroSelected += HandleOnHeroSelected;
		Hero.OnHeroValuesChanged += HandleOnHeroValuesChanged;
		HandleOnHeroSelected (Player.Instance.CurrentNation.GetCurrentHero ());
	}

	private void OnDisable()
	{
		GuiHeroMenu.OnHeroSelected -= HandleOnHeroSelected;
		Hero.OnHeroValuesChanged -= HandleOnHeroValuesChanged;
	}

	private void HandleOnHeroValuesChanged(Hero hero, bool levelUp)
	{
		HandleOnHeroSelected (hero);
	}

	private void HandleOnHeroSelected(Hero hero)
	{
		// A null hero leaves the previous fills in place.
		if (hero == null) 
		{
			return;
		}

		// Example: two owned passive skills and no active one fill both passive connectors and
		// leave the active one empty.
		int passiveNum = 0;
		List<HeroSkill> passiveHeroSkills = hero.GetHeroSkillsOfType (Enums.SkillType.Passive);
		for (int i = 0; i < passiveHeroSkills.Count; i++) 
		{
			if (passiveHeroSkills [i].SkillState == SkillState.Done || passiveHeroSkills [i].SkillState == SkillState.Rented || passiveHeroSkills [i].SkillState == SkillState.Premium) 
			{
				passiveNum++;
			}
		}

		int activeNum = 0;
		List<HeroSkill> activeHeroSkills = hero.GetHeroSkillsOfType (Enums.SkillType.Active);
		for (int i = 0; i < activeHeroSkills.Count; i++) 
		{
			if (activeHeroSkills [i].SkillState == SkillState.Done || activeHeroSkills [i].SkillState == SkillState.Rented || activeHeroSkills [i].SkillState == SkillState.Premium) 
			{
				activeNum++;
			}
		}

		// The root is always full; the other connectors are cleared before being set, so switching
		// to a hero with fewer owned skills empties lines the previous hero had filled.
		root.fillAmount = 1f;

		connectorPassive1To2.fillAmount = 0f;
		connectorPassive2To3.fillAmount = 0f;
		connectorActive1To2.fillAmount = 0f;

		if (passiveNum > 0) 
		{
			connectorPassive1To2.fillAmount = 1f;
		}
		if (passiveNum > 1) 
		{
			connectorPassive2To3.fillAmount = 1f;
		}
		if (activeNum > 0) 
		{
			connectorActive1To2.fillAmount = 1f;
		}
	}
}
