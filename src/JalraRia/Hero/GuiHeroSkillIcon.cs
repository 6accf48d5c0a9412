using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.Hero {
	/// <summary>
	/// GUI icon that shows crrent selected hero's skill.
	/// </summary>
	public class GuiHeroSkillIcon : MonoBehaviour {
		[SerializeField]
		private Image heroSkillIconCurrent;
		[SerializeField]
		private Sprite heroSkillIconBjoern;
		[SerializeField]
		private Sprite heroSkillIconNurgrim;
		[SerializeField]
		private Sprite heroSkillIconMjolnar;
		#region Base methodes
		void OnEnable() {
			// The icon is drawn right away because the menu events only report later changes. This
			// is skipped when the nation has no current hero.
			if (Player.Instance.CurrentNation.GetCurrentHero() != null)
				HandleOnHeroUpdate(Player.Instance.CurrentNation.GetCurrentHero());
			UI.GuiHeroMenu.OnHeroSelected += HandleOnHeroUpdate;
			UI.GuiHeroMenu.OnNewHeroPresent += HandleOnHeroUpdate;
		}
		void OnDisable() {
			UI.GuiHeroMenu.OnHeroSelected -= HandleOnHeroUpdate;
			UI.GuiHeroMenu.OnNewHeroPresent -= HandleOnHeroUpdate;
		}
		#endregion

		#region Eventhandler

		/// <summary>
		/// Updates the hero skill image with the new hero skill data.
		/// </summary>
		/// <param name="hero"> new hero </param>
		void HandleOnHeroUpdate(Hero hero) {
			SetHeroSkillImage(hero.Id);
		}

		#endregion

		#region private methodes

		/// <summary>
		/// Sets the heroSkill image based on hero id.
		/// </summary>
		/// <param name="heroId"> hero id </param>
		private void SetHeroSkillImage(int heroId) {
			// Only ids 100 to 102 have a skill sprite; any other id leaves the previous sprite in
			// place.
			switch (heroId) {
				case 100:
					this.heroSkillIconCurrent.sprite = this.heroSkillIconNurgrim;
					break;
				case 101:
					this.heroSkillIconCurrent.sprite = this.heroSkillIconMjolnar;
					break;
				case 102:
					this.heroSkillIconCurrent.sprite = this.heroSkillIconBjoern;
					break;
			}
		}
		#endregion
	}
}
