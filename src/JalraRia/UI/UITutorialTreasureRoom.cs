/*
 * Points the player at claimable skill cards in the treasure room during the tutorial and inserts
 * explanation dialogs. A looping coroutine moves a pointer over the card slot of each chest that
 * is open or ready. Selecting a card stops the pointer, then either restarts it for the remaining
 * chests or, when exactly one remains, shows dialog 300; closing 300 restarts the pointer. When
 * the bonus item reward animation ends, the right-bar blocker is replaced by a whole-screen
 * blocker and dialog 301 is shown.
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
    /// UI component of Tutorial Treasure Room.
    /// </summary>
    public class UITutorialTreasureRoom : MonoBehaviour
    {
        [SerializeField] private GameObject skillCardPointer = null;
        [SerializeField] private GameObject rightBarBlocker = null;
        [SerializeField] private GameObject wholeScreenBlocker = null;

        private void OnEnable()
        {
            bool isInTutorial = TutorialController.Instance.IsInTutorial;
            // The right-bar blocker follows the tutorial flag on every enable, and the
            // whole-screen blocker always starts hidden.
            rightBarBlocker.SetActive(isInTutorial);
            wholeScreenBlocker.SetActive(false);

            // Subscribes during either the main or the hero tutorial. Most handlers still require
            // IsInTutorial, but HandleOnTutorialDialogClosed does not check it.
            if(isInTutorial == false && TutorialController.Instance.IsPlayingHeroTutorial == false)
                return;

            UIFeedbackController.OnFeedbackScreenClosed += HandleOnFeedbackScreenClosed;
            UITreasureSlotSkillCard.OnTreasureSlotSkillCardSelected += HandleOnTreasureSlotSkillCardSelected;
            UiTreasureRoom.OnBonusItemRewardAnimationFinished += HandleOnBonusItemRewardAnimationFinished;
            FjordUIDialog.OnTutorialDialogClosed += HandleOnTutorialDialogClosed;
        }

        private void OnDisable()
        {
            UIFeedbackController.OnFeedbackScreenClosed -= HandleOnFeedbackScreenClosed;
            UITreasureSlotSkillCard.OnTreasureSlotSkillCardSelected -= HandleOnTreasureSlotSkillCardSelected;
            UiTreasureRoom.OnBonusItemRewardAnimationFinished -= HandleOnBonusItemRewardAnimationFinished;
            FjordUIDialog.OnTutorialDialogClosed -= HandleOnTutorialDialogClosed;
        }

        private void HandleOnFeedbackScreenClosed()
        {
            if(TutorialController.Instance.IsInTutorial == false)
                return;

            // The pointer starts only when a feedback screen closes while dialog 30 is current.
            if(TutorialController.Instance.CurrentDialogIndex != 30)
                return;

            StopAllCoroutines();

            skillCardPointer.SetActive(false);
            StartCoroutine(PlayPointerAnimation(0.0f));
        }

        private void HandleOnTreasureSlotSkillCardSelected(int id)
        {
            if(TutorialController.Instance.IsInTutorial == false)
                return;

            StopAllCoroutines();
            skillCardPointer.SetActive(false);

            // The chest list is read after the selection: exactly one chest left shows the
            // explanation, more than one restarts the pointer after 0.5 s, and zero does nothing.
            if(TreasureRoomController.GetListOfOpenToReadyChestsIds().Count == 1)
            {
                // Invoke calls the method by its string name, so renaming it would stop the
                // dialog.
                Invoke("ShowBonusItemExplanation", 1.5f); // 1.5 means button scaling times
            }
            else if(TreasureRoomController.GetListOfOpenToReadyChestsIds().Count > 0)
            {
                StartCoroutine(PlayPointerAnimation(0.5f));
            }
        }

        private void ShowBonusItemExplanation()
        {
            FjordUIDialog.Instance.ShowTutorialDialog(300,
                                                      FjordDialogCharacter.SoldierNeutral,
                                                      FjordDialogLayout.TapContinue);
        }

        private void HandleOnBonusItemRewardAnimationFinished()
        {
            if(TutorialController.Instance.IsInTutorial == false)
                return;

            rightBarBlocker.SetActive(false);
            wholeScreenBlocker.SetActive(true);

            FjordUIDialog.Instance.ShowTutorialDialog(301,
                                                      FjordDialogCharacter.SoldierNeutral,
                                                      FjordDialogLayout.TapContinue);
        }

        private void HandleOnTutorialDialogClosed(int currentTutorialStep)
        {
            // Only closing dialog 300 restarts the pointer.
            if(currentTutorialStep != 300)
                return;

            StartCoroutine(PlayPointerAnimation(0.0f));
        }

        private IEnumerator PlayPointerAnimation(float startDelay)
        {
            yield return new WaitForSeconds(startDelay);

            // Positions are read once per coroutine, so chests that change later are not reflected
            // until the coroutine is restarted.
            List<Vector3> skillCardPositions = GetSkillCardPositions();
            if(skillCardPositions.Count <= 0)
                yield break;

            while(true)
            {
                for(int i = 0; i < skillCardPositions.Count; i++)
                {
                    // Each slot gets 1 s hidden followed by 1 s shown, so three chests make a 6 s
                    // cycle. The loop runs until StopAllCoroutines is called.
                    yield return new WaitForSeconds(1.0f);

                    skillCardPointer.SetActive(true);
                    skillCardPointer.GetComponent<RectTransform>().anchoredPosition3D = skillCardPositions[i];

                    yield return new WaitForSeconds(1.0f);
                    skillCardPointer.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Maps chest ids 0, 1 and 2 to pointer positions at x 100, 270 and 430, each with y 40;
        /// any other id is skipped. For example, chests [0, 2] give (100, 40) and (430, 40).
        /// </summary>
        private List<Vector3> GetSkillCardPositions()
        {
            List<Vector3> positions = new List<Vector3>();
            List<int> availableChests = TreasureRoomController.GetListOfOpenToReadyChestsIds();

            for(int i = 0; i < availableChests.Count; i++)
            {
                switch(availableChests[i])
                {
                    case 0:
                        positions.Add(new Vector3(100.0f, 40.0f, 0.0f));
                        break;
                    case 1:
                        positions.Add(new Vector3(270.0f, 40.0f, 0.0f));
                        break;
                    case 2:
                        positions.Add(new Vector3(430.0f, 40.0f, 0.0f));
                        break;
                }
            }

            return positions;
        }
    }
}
