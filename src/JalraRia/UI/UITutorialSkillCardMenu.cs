/*
 * Guides the skill-card menu step of the main tutorial. Closing dialog 302 raises a tap blocker,
 * and opening the gamble-or-use feedback screen lowers it again. When the card's flying animation
 * finishes, dialog 31 is shown.
 */
using Enums;
using I2.Loc;
using JalraRia.Hero;
using JalraRia.Tutorial;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// UI component of tutorial Skill Card menu.
    /// </summary>
    public class UITutorialSkillCardMenu : MonoBehaviour
    {
        [SerializeField] private GameObject tapBlockerObjects = null;

        private void OnEnable()
        {
            // The blocker is cleared on every enable. Outside the tutorial the method returns
            // before subscribing, so none of the handlers run.
            tapBlockerObjects.SetActive(false);

            if(TutorialController.Instance.IsInTutorial == false)
                return;

            FjordUIDialog.OnTutorialDialogClosed += HandleOnTutorialDialogClosed;
            UIFeedbackController.OnFeedbackScreenOpened += HandleOnFeedbackScreenOpened;
            UISkillCardMenu.OnSkillCardFlyingAnimationFinished += HandleOnSkillCardFlyingAnimationFinished;
        }

        private void OnDisable()
        {
            FjordUIDialog.OnTutorialDialogClosed -= HandleOnTutorialDialogClosed;
            UIFeedbackController.OnFeedbackScreenOpened -= HandleOnFeedbackScreenOpened;
            UISkillCardMenu.OnSkillCardFlyingAnimationFinished -= HandleOnSkillCardFlyingAnimationFinished;
        }

        private void HandleOnTutorialDialogClosed(int dialogIndex)
        {
            if(dialogIndex == 302)
            {
                tapBlockerObjects.SetActive(true);
            }
        }

        private void HandleOnFeedbackScreenOpened()
        {
            // Any other feedback screen leaves the blocker as it is.
            if(UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.GambleOrUseSkillCard)
                return;

            tapBlockerObjects.SetActive(false);
        }

        private void HandleOnSkillCardFlyingAnimationFinished()
        {
            // Checked again because the tutorial state is read here at event time, not only when
            // this component subscribed.
            if(TutorialController.Instance.IsInTutorial == false)
                return;
            FjordUIDialog.Instance.ShowTutorialDialog(31,
                                                      FjordDialogCharacter.SoldierHappy,
                                                      FjordDialogLayout.TapContinue);
        }
    }
}
