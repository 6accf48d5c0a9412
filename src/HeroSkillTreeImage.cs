/*
 * Loads the skill tree sprite matching the selected hero's colour, this piece's shape and the
 * filled or empty variant, on enable and whenever a hero is selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroSkillTreeImage : MonoBehaviour {
	[SerializeField]
	private SkillTreeImageType currentImageType;
	[SerializeField]
	private bool isFillSprite;

	[SerializeField]
	private Image currentImage;

	private void OnEnable()
	{
		GuiHeroMenu.OnHeroSelected += HandleOnHeroSelected;
		HandleOnHeroSelected (Player.Instance.CurrentNation.GetCurrentHero ());
	}

	private void OnDisable()
	{
		GuiHeroMenu.OnHeroSelected -= HandleOnHeroSelected;
	}

	private void HandleOnHeroSelected(Hero hero)
	{
		if (hero == null) 
		{
			return;
		}

		string color = "Red";

		if (hero.Id == 102) 
		{
			color = "Yellow";
		}
		if (hero.Id == 101) 
		{
			color = "Blue";
		}

		// Example: shape L (value 2), filled, and a hero whose Id is neither 101 nor 102 loads
		// "SkillTree/fillTreeRed02"; the empty variant appends "Empty".
		Sprite spriteToBeSet = Resources.Load<Sprite> ("SkillTree/fillTree" + color + "0" + (int)currentImageType + (isFillSprite ? string.Empty : "Empty"));

		currentImage.sprite = spriteToBeSet;
	}

	public enum SkillTreeImageType
	{
		L = 2,
		T = 1,
		I = 4
	}
}
