/*
 * Shows the localized name and description of a hero, starting with the nation's current hero and
 * then following each hero card selection. Awake fills the texts once, and the static selection
 * event is subscribed only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using JalraRia.Hero;

namespace JalraRia.UI
{
    public class UIHeroDetails : MonoBehaviour
    {
        [SerializeField]
        Text heroNameText;

        [SerializeField]
        Text heroDescriptionText;

        void Awake()
        {
            // Used as the fallback when the current nation has no current hero.
            global::Hero.HeroIds currentSelectedHeroId = global::Hero.HeroIds.Vikings_Nurgrim;

            if(Player.Instance.CurrentNation.GetCurrentHero() != null)
            {
                currentSelectedHeroId = (global::Hero.HeroIds)Player.Instance.CurrentNation.GetCurrentHero().Id;
            }

            HandleOnHeroCardSelected(currentSelectedHeroId);
        }

        void OnEnable()
        {
            UIHeroSkillCard.OnHeroCardSelected += HandleOnHeroCardSelected;
        }

        void OnDisable()
        {
            UIHeroSkillCard.OnHeroCardSelected -= HandleOnHeroCardSelected;
        }

        void HandleOnHeroCardSelected(global::Hero.HeroIds selectedHero)
        {
            // Underscores become dots, so Vikings_Nurgrim gives the key Hero.Vikings.Nurgrim, and
            // the description key appends .Description.
            heroNameText.text = ScriptLocalization.Get("Hero." + selectedHero.ToString().Replace("_", "."));
            heroDescriptionText.text = ScriptLocalization.Get("Hero." + selectedHero.ToString().Replace("_", ".") + ".Description");
        }
    }
}
