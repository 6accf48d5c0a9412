/*
 * Controls the top bar of the upgrades menu during tutorials. A tap blocker and two highlight
 * groups, one for the skill-card tab and one for the hero tab, are shown or hidden by tutorial
 * step changes, dialog closes, screen changes and hero summons. On every enable, the blocker
 * follows the tutorial flag and both highlights start hidden.
 */
using Enums;
using I2.Loc;
using JalraRia.Tutorial;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// UI component of Upgrade side menu.
    /// </summary>
    public class UITutorialUpgradesTopBar : MonoBehaviour
    {
        [SerializeField] private GameObject tapBlocker = null;
        [SerializeField] private GameObject heroTabObjects = null;
        [SerializeField] private GameObject skillCardObjects = null;

        private void OnEnable()
        {
            tapBlocker.SetActive(TutorialController.Instance.IsInTutorial);
            skillCardObjects.SetActive(false);
            heroTabObjects.SetActive(false);

            TutorialController.OnCurrentTutorialStepChanged += HandleOnCurrentTutorialStepChanged;

            FjordUIDialog.OnTutorialDialogClosed += HandleOnTutorialDialogClosed;
            MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
            UIHeroSkillSummonDetails.OnHeroSummoned += HandleOnHeroSummoned;
        }

        private void OnDisable()
        {
            TutorialController.OnCurrentTutorialStepChanged -= HandleOnCurrentTutorialStepChanged;

            FjordUIDialog.OnTutorialDialogClosed -= HandleOnTutorialDialogClosed;
            MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
            UIHeroSkillSummonDetails.OnHeroSummoned -= HandleOnHeroSummoned;
        }

        private void HandleOnCurrentTutorialStepChanged(int currentTutorialStep)
        {
            // Reaching tutorial step 8 removes the blocker; other steps leave it unchanged.
            if(currentTutorialStep == 8)
            {
                tapBlocker.SetActive(false);
            }
        }

        private void HandleOnTutorialDialogClosed(int dialogIndex)
        {
            switch(dialogIndex)
            {
                // Closing 301 frees the bar and highlights the skill-card tab, and closing 302
                // restores the blocker and removes the highlight.
                case 301:
                    tapBlocker.SetActive(false);
                    skillCardObjects.SetActive(true);
                    break;
                case 302:
                    tapBlocker.SetActive(true);
                    skillCardObjects.SetActive(false);
                    break;
                // Closing 40 highlights the hero tab without changing the blocker, and closing any
                // of 41 to 44 blocks the bar again.
                case 40:
                    heroTabObjects.SetActive(true);
                    break;
                case 41:
                case 42:
                case 43:
                case 44:
                    tapBlocker.SetActive(true);
                    break;
            }
        }

        private void HandleOnGameScreenChanged(GameScreen gameScreen)
        {
            // Entering the skill-card or hero screen hides that tab's highlight; other screens
            // change nothing.
            if(gameScreen == GameScreen.SkillCardMenu)
            {
                skillCardObjects.SetActive(false);
            }
            else if(gameScreen == GameScreen.Hero)
            {
                heroTabObjects.SetActive(false);
            }
        }

        private void HandleOnHeroSummoned(global::Hero.HeroIds summonedHero)
        {
            // A summon frees the bar and removes the hero tab highlight.
            tapBlocker.SetActive(false);
            heroTabObjects.SetActive(false);
        }
    }
}
