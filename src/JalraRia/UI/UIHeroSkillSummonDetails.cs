using JalraRia.ActiveSkills;
using JalraRia.Hero;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    /// <summary>
    /// Summon panel of the hero menu. For the hero card picked, the player chooses the star count
    /// (1 to 3) of the hero's active skill, then summons the hero: it keeps those stars and becomes
    /// the nation's current hero. A hero bought in the store always has 3 stars.
    /// </summary>
    public class UIHeroSkillSummonDetails : MonoBehaviour
    {
        public delegate void OnHeroSkillStarSelectedHandler(global::Hero.HeroIds selectedHero, int star);
        public delegate void OnHeroSummonedHandler(global::Hero.HeroIds summonedHero);

        /// <summary>
        /// Static; the hero cards and the hero tutorial listen to it.
        /// </summary>
        public static event OnHeroSkillStarSelectedHandler OnHeroSkillStarSelected;
        public static event OnHeroSummonedHandler OnHeroSummoned;

        /// <summary>
        /// The marks of star buttons 1 to 3; the chosen star and those below it are shown.
        /// </summary>
        [SerializeField]
        private GameObject[] starSelectedObjects = new GameObject[0];

        [SerializeField]
        private Text skillTitleText;

        [SerializeField]
        private Button summonButton;

        private global::Hero.HeroIds selectedHero = global::Hero.HeroIds.Vikings_Nurgrim;

        private int selectedStar = 1;

        /// <summary>
        /// Star button callback (1 to 3).
        /// </summary>
        public void ActionSelectStar(int star)
        {
            global::Hero heroData = GetSelectedHeroData();
            selectedStar = heroData != null && heroData.IapUnlocked ? 3 : Mathf.Clamp(star, 1, 3);
            UpdateView();

            if (OnHeroSkillStarSelected != null)
            {
                OnHeroSkillStarSelected(selectedHero, selectedStar);
            }
        }

        /// <summary>
        /// Summons the picked hero with the chosen stars; a hero the nation has not unlocked yet
        /// cannot be summoned.
        /// </summary>
        public void ActionSummonHero()
        {
            global::Hero heroData = GetSelectedHeroData();
            if (heroData == null || heroData.LockState != LockState.Unlocked)
            {
                return;
            }

            heroData.SkillStars = selectedStar;
            Player.Instance.CurrentNation.SetCurrentHero(heroData);

            if (OnHeroSummoned != null)
            {
                OnHeroSummoned(selectedHero);
            }
        }

        /// <summary>
        /// Starts from the current hero (or Vikings_Nurgrim without one), as the other hero menu
        /// panels do.
        /// </summary>
        private void OnEnable()
        {
            UIHeroSkillCard.OnHeroCardSelected += HandleOnHeroCardSelected;

            global::Hero currentHero = Player.Instance.CurrentNation.GetCurrentHero();
            HandleOnHeroCardSelected(currentHero != null ? (global::Hero.HeroIds)currentHero.Id : global::Hero.HeroIds.Vikings_Nurgrim);
        }

        private void OnDisable()
        {
            UIHeroSkillCard.OnHeroCardSelected -= HandleOnHeroCardSelected;
        }

        /// <summary>
        /// A newly picked hero starts at the stars it was last summoned with (3 when bought).
        /// </summary>
        private void HandleOnHeroCardSelected(global::Hero.HeroIds hero)
        {
            selectedHero = hero;
            global::Hero heroData = GetSelectedHeroData();
            selectedStar = heroData == null ? 1 : (heroData.IapUnlocked ? 3 : heroData.SkillStars);
            UpdateView();
        }

        private void UpdateView()
        {
            for (int i = 0; i < starSelectedObjects.Length; i++)
            {
                if (starSelectedObjects[i] != null)
                {
                    starSelectedObjects[i].SetActive(i < selectedStar);
                }
            }

            if (skillTitleText != null)
            {
                ActiveSkillData skillData = SkillCardController.Instance != null
                    ? SkillCardController.Instance.GetHeroSkillDataByHeroId((int)selectedHero, selectedStar)
                    : null;
                // Key is built from the skill ID, as on the skill cards, e.g. "SkillCard.7.Title".
                skillTitleText.text = skillData != null ? I2.Loc.ScriptLocalization.Get("SkillCard." + skillData.ID + ".Title") : string.Empty;
            }

            if (summonButton != null)
            {
                global::Hero heroData = GetSelectedHeroData();
                summonButton.interactable = heroData != null && heroData.LockState == LockState.Unlocked;
            }
        }

        private global::Hero GetSelectedHeroData()
        {
            return Player.Instance.CurrentNation.GetHeroByID((int)selectedHero);
        }
    }
}
