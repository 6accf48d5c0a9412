/*
 * Plays a preview animation for the selected hero, starting with the nation's current hero, or
 * Vikings_Nurgrim when there is none, and switching whenever a hero card is selected. The local
 * position captured in Awake is a fixed anchor. Each selection resets the scale and position
 * before applying any per-hero adjustment, so offsets never build up.
 */
using UnityEngine;
using JalraRia.Hero;

namespace JalraRia.UI
{
    public class UIHeroPreview : MonoBehaviour
    {
        [SerializeField]
        Animator heroPreviewAnimator;

        /// <summary>
        /// Placements are relative to this anchor, so it must be captured before any selection
        /// moves the object.
        /// </summary>
        Vector3 spawnPosition;

        global::Hero.HeroIds currentHero;

        void Awake()
        {
            spawnPosition = transform.localPosition;

            if(Player.Instance.CurrentNation.GetCurrentHero() != null)
            {
                currentHero = (global::Hero.HeroIds)Player.Instance.CurrentNation.GetCurrentHero().Id;
            }
            else
            {
                currentHero = global::Hero.HeroIds.Vikings_Nurgrim;
            }
        }

        void OnEnable()
        {
            UIHeroSkillCard.OnHeroCardSelected += HandleOnHeroCardSelected;
            // Replays the remembered hero on each enable, so reopening the view shows the last
            // selected hero rather than recomputing the current one.
            HandleOnHeroCardSelected(currentHero);
        }

        void OnDisable()
        {
            UIHeroSkillCard.OnHeroCardSelected -= HandleOnHeroCardSelected;    
        }

        void HandleOnHeroCardSelected(global::Hero.HeroIds selectedHero)
        {
            currentHero = selectedHero;
            // Restores the default scale and anchor before the switch, because only the TerrorGoat
            // case changes them.
            transform.localScale = new Vector3(1f, 1f, 1f) * 1.0f;
            transform.localPosition = spawnPosition + new Vector3(0.0f, 0.0f, 0.0f);

            // An ID with no case here gets only the reset; no animator trigger is set.
            switch(selectedHero)
            {
                case global::Hero.HeroIds.Vikings_Nurgrim:
                {
                    heroPreviewAnimator.SetTrigger("playNurgrim");
                    break;
                }
                case global::Hero.HeroIds.Vikings_Mjolnar:
                {
                    heroPreviewAnimator.SetTrigger("playMjolnar");
                    break;
                }
                case global::Hero.HeroIds.Vikings_Bjoern:
                {
                    heroPreviewAnimator.SetTrigger("playBjorn");
                    break;
                }
                case global::Hero.HeroIds.Vikings_Voodoo:
                {
                    heroPreviewAnimator.SetTrigger("playBoatongo");
                    break;
                }
                case global::Hero.HeroIds.Vikings_Teleporter:
                {
                    heroPreviewAnimator.SetTrigger("playFreya");
                    break;
                }
                case global::Hero.HeroIds.Vikings_TerrorGoat:
                {
                    heroPreviewAnimator.SetTrigger("playBeastMaster");

                    // This hero alone is drawn 1.3 times larger and 10 units above the anchor.
                    transform.localScale = new Vector3(1f, 1f, 1f) * 1.3f;
                    transform.localPosition = spawnPosition + new Vector3(0.0f, 10.0f, 0.0f);
                    break;
                }
            }
        }
    }
}
