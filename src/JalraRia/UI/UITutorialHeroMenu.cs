/*
 * Runs the hero-menu tutorial as a chain of dialog and UI events. On enable it either starts the
 * tutorial by loading the dialog scene first or, if the tutorial is already running, reopens the
 * first dialog, and then it listens for dialog closes, hero card picks, star picks and summons.
 * Closing dialogs 41 and 42 opens the next dialog, a hero pick while dialog 43 is current shows
 * dialog 44, and closing 44 moves the player on to the star buttons. Tap blockers limit where the
 * player can touch, and looping coroutines move pointer fingers over the next target; each step
 * stops the running animation before it starts the next one.
 */
using System.Collections;
using System.Collections.Generic;
using Enums;
using I2.Loc;
using JalraRia.Hero;
using JalraRia.Tutorial;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// UI of tutorial in Hero Menu.
    /// </summary>
    public class UITutorialHeroMenu : MonoBehaviour
    {
        /// <summary>
        /// Overlays that block taps outside the current target; they are switched on and off as the
        /// tutorial moves from the hero grid to the star buttons and then to the summon button.
        /// </summary>
        [SerializeField] private GameObject tapBlockerForSelectHero = null;
        [SerializeField] private GameObject tapBlockerForSelectHeroStar = null;
        [SerializeField] private GameObject summonButtonTabBlocker = null;

        /// <summary>
        /// Pointer fingers driven by the animation coroutines; HideAllFingers turns all four off.
        /// </summary>
        [SerializeField] private GameObject heroShowFinger = null;
        [SerializeField] private GameObject heroStar2Finger = null;
        [SerializeField] private GameObject heroStar3Finger = null;
        [SerializeField] private GameObject heroSummonFinger = null;

        /// <summary>
        /// Set when the player taps star 2 or star 3 while dialog 44 is current. Nothing here
        /// clears them, so they stay set for the life of this component, and both must be true
        /// before the summon button is unblocked.
        /// </summary>
        private bool hasTappedOnStar2 = false;

        private bool hasTappedOnStar3 = false;

        private void OnEnable()
        {
            // Not yet playing: start only if the tutorial has never been played and hero logic is
            // unlocked. Otherwise return before any event is subscribed, so this component does
            // nothing.
            if(TutorialController.Instance.IsPlayingHeroTutorial == false)
            {
                if(TutorialController.Instance.HasPlayedHeroTutorial)
                    return;

                if(HeroSkillController.Instance.IsHeroLogicUnlocked() == false)
                    return;

                TutorialController.Instance.IsPlayingHeroTutorial = true;

                StartCoroutine(LoadFjordDialogAndStartHeroTutorial());
            }
            else
            {
                // Tutorial already running: skip the scene load and restart the chain at dialog
                // 41.
                FjordUIDialog.Instance.ShowTutorialDialog(41,
                                                          FjordDialogCharacter.SoldierHappy,
                                                          FjordDialogLayout.TapContinue);
            }

            // Reached only on paths that did not return above. OnDisable removes these handlers,
            // and removing a handler that was never added has no effect.
            FjordUIDialog.OnTutorialDialogClosed += HandleOnTutorialDialogClosed;
            UIHeroSkillCard.OnHeroCardSelected += HandleOnHeroCardSelected;
            UIHeroSkillSummonDetails.OnHeroSkillStarSelected += HandleOnHeroSkillStarSelected;
            UIHeroSkillSummonDetails.OnHeroSummoned += HandleOnHeroSummoned;
        }

        private void OnDisable()
        {
            FjordUIDialog.OnTutorialDialogClosed -= HandleOnTutorialDialogClosed;
            UIHeroSkillCard.OnHeroCardSelected -= HandleOnHeroCardSelected;
            UIHeroSkillSummonDetails.OnHeroSkillStarSelected -= HandleOnHeroSkillStarSelected;
            UIHeroSkillSummonDetails.OnHeroSummoned -= HandleOnHeroSummoned;
        }

        /// <summary>
        /// Closing 41 opens 42, and closing 42 opens 43. Closing 43 waits for a hero pick, and
        /// closing 44 moves on to the stars.
        /// </summary>
        private void HandleOnTutorialDialogClosed(int dialogIndex)
        {
            switch(dialogIndex)
            {
                case 41:
                    FjordUIDialog.Instance.ShowTutorialDialog(42,
                                                              FjordDialogCharacter.HeroOpponentMjolnar,
                                                              FjordDialogLayout.TapContinue);
                    break;
                case 42:
                    FjordUIDialog.Instance.ShowTutorialDialog(43,
                                                              FjordDialogCharacter.HeroVaal,
                                                              FjordDialogLayout.TapContinue);
                    break;
                case 43:
                    // Block everything but the hero cards, and loop the finger over them until
                    // HandleOnHeroCardSelected reacts.
                    tapBlockerForSelectHero.SetActive(true);
                    StartCoroutine(PlayHeroShowFingerAnimation());
                    break;
                case 44:
                    // Swap the hero-grid blocker for the star and summon blockers. The summon
                    // blocker stays up until both stars have been tapped.
                    tapBlockerForSelectHero.SetActive(false);
                    tapBlockerForSelectHeroStar.SetActive(true);
                    summonButtonTabBlocker.SetActive(true);
                    // Stops every coroutine started on this component before the star loop begins,
                    // so no older finger loop runs alongside it.
                    StopAllCoroutines();
                    HideAllFingers();
                    StartCoroutine(PlayStarAndSummonFingerAnimation());
                    break;
            }
        }

        private void HandleOnHeroCardSelected(global::Hero.HeroIds selectedHero)
        {
            if(TutorialController.Instance.IsPlayingHeroTutorial == false)
                return;

            // A pick counts only while dialog 43 is current, so card taps at any other point are
            // ignored.
            if(TutorialController.Instance.CurrentDialogIndex != 43)
                return;

            tapBlockerForSelectHero.SetActive(false);
            tapBlockerForSelectHeroStar.SetActive(true);
            StopAllCoroutines();
            HideAllFingers();

            // Dialog 44 is shown with a speaker matched to the picked hero. An id not listed here
            // shows no dialog, but the blockers and fingers have already been changed above.
            switch(selectedHero)
            {
                case global::Hero.HeroIds.Vikings_Nurgrim:
                    FjordUIDialog.Instance.ShowTutorialDialog(44,
                                                              FjordDialogCharacter.HeroNurgrim,
                                                              FjordDialogLayout.TapContinue);
                    break;
                case global::Hero.HeroIds.Vikings_Bjoern:
                    FjordUIDialog.Instance.ShowTutorialDialog(44,
                                                              FjordDialogCharacter.HeroBjorn,
                                                              FjordDialogLayout.TapContinue);
                    break;
                case global::Hero.HeroIds.Vikings_Mjolnar:
                    FjordUIDialog.Instance.ShowTutorialDialog(44,
                                                              FjordDialogCharacter.HeroMjolnar,
                                                              FjordDialogLayout.TapContinue);
                    break;
                case global::Hero.HeroIds.Vikings_Teleporter:
                    FjordUIDialog.Instance.ShowTutorialDialog(44,
                                                              FjordDialogCharacter.SoldierHappy,
                                                              FjordDialogLayout.TapContinue);
                    break;
                case global::Hero.HeroIds.Vikings_Voodoo:
                    FjordUIDialog.Instance.ShowTutorialDialog(44,
                                                              FjordDialogCharacter.HeroBoatongo,
                                                              FjordDialogLayout.TapContinue);
                    break;
                case global::Hero.HeroIds.Vikings_TerrorGoat:
                    FjordUIDialog.Instance.ShowTutorialDialog(44,
                                                              FjordDialogCharacter.HeroVaal,
                                                              FjordDialogLayout.TapContinue);
                    break;
            }
        }

        private void HandleOnHeroSkillStarSelected(global::Hero.HeroIds selectedHero, int star)
        {
            if(TutorialController.Instance.IsPlayingHeroTutorial == false)
                return;

            if(TutorialController.Instance.CurrentDialogIndex != 44)
                return;

            // A star value other than 2 or 3 sets no flag, but it still restarts the animation
            // below.
            if(star == 2)
                hasTappedOnStar2 = true;
            if(star == 3)
                hasTappedOnStar3 = true;

            if((hasTappedOnStar2 && hasTappedOnStar3))
                summonButtonTabBlocker.SetActive(false);

            // Restart the loop so it reads the updated flags at once instead of after its current
            // 2-second wait.
            StopAllCoroutines();
            HideAllFingers();
            StartCoroutine(PlayStarAndSummonFingerAnimation());
        }

        private void HandleOnHeroSummoned(global::Hero.HeroIds summonedHero)
        {
            // A summon clears every finger and blocker, whatever dialog is current.
            StopAllCoroutines();
            HideAllFingers();
            tapBlockerForSelectHero.SetActive(false);
            tapBlockerForSelectHeroStar.SetActive(false);
            summonButtonTabBlocker.SetActive(false);
        }

        /// <summary>
        /// Started from OnEnable: shows a spinner, loads the dialog scene additively, then opens
        /// dialog 41 once the scene is active.
        /// </summary>
        private IEnumerator LoadFjordDialogAndStartHeroTutorial()
        {
            // activate loading spinner
            MainUIController.Instance.ShowWaitingSpinner();

            // load fjord dialog scene in background
            AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("FjordDialog_Scene", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            // While activation is held back, Unity stops reporting progress at 0.9 and isDone
            // stays false. The loop therefore breaks at 0.9 instead of waiting for isDone.
            async.allowSceneActivation = false;
            while(async.isDone == false)
            {
                if(async.progress >= 0.9f)
                {
                    break;
                }

                yield return new WaitForSeconds(0.001f);
            }

            yield return new WaitForSeconds(0.001f);
            async.allowSceneActivation = true;

            // Yielding the operation waits until activation has finished before the spinner is
            // hidden and the dialog is shown.
            yield return async;

            // deactivate loading spinner
            MainUIController.Instance.HideWaitingSpinner();

            FjordUIDialog.Instance.ShowTutorialDialog(41,
                                                      FjordDialogCharacter.SoldierHappy,
                                                      FjordDialogLayout.TapContinue);
        }

        /// <summary>
        /// Endless loop over six finger spots on a 2-column by 3-row grid, 0.6 s each. x is 80 +
        /// 140·j and y is -170 - 135·i, so i=1, j=1 gives (220, -305), and one full pass takes 3.6
        /// s. Only StopAllCoroutines ends it.
        /// </summary>
        private IEnumerator PlayHeroShowFingerAnimation()
        {
            while(true)
            {
                for(int i = 0; i < 3; i++)
                {
                    for(int j = 0; j < 2; j++)
                    {
                        heroShowFinger.SetActive(true);
                        heroShowFinger.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(80f + (j * (140)), -170 + (i * -135), 0f);
                        yield return new WaitForSeconds(0.6f);
                        heroShowFinger.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Endless loop that points at star 2, then star 3, skipping any star already tapped, and
        /// at the summon button once both are tapped. Every flag combination reaches at least one
        /// 2-second wait per pass, so the loop always yields.
        /// </summary>
        private IEnumerator PlayStarAndSummonFingerAnimation()
        {
            while(true)
            {
                if(hasTappedOnStar2 == false)
                {
                    heroStar2Finger.SetActive(true);
                    yield return new WaitForSeconds(2f);
                    HideAllFingers();
                }
                if(hasTappedOnStar3 == false)
                {
                    heroStar3Finger.SetActive(true);
                    yield return new WaitForSeconds(2f);
                    HideAllFingers();
                }
                if((hasTappedOnStar2 && hasTappedOnStar3))
                {
                    heroSummonFinger.SetActive(true);
                    yield return new WaitForSeconds(2f);
                    HideAllFingers();
                }
            }
        }

        /// <summary>
        /// Called between animation steps and whenever the coroutines are stopped, because stopping
        /// a coroutine mid-wait would leave its finger visible.
        /// </summary>
        private void HideAllFingers()
        {
            heroStar2Finger.SetActive(false);
            heroStar3Finger.SetActive(false);
            heroSummonFinger.SetActive(false);
            heroShowFinger.SetActive(false);
        }
    }
}
