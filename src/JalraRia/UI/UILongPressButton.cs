/*
 * Turns one pointer press on a skill button into either a tap or a long press. The pointer
 * callbacks only record state: the start time and whether the pointer is down. Update polls that
 * state each frame, fills the indicator ring while the press is held, and fires the long press
 * once the delay has passed. A release soon after pressing, with no long press, counts as a tap
 * and uses the skill. A long press opens the quick-equip skill card screen, unless the mission or
 * swarm state blocks it.
 */
using JalraRia.ActiveSkills;
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalraRia.UI {
    public class UILongPressButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {

        [SerializeField]
        private UISkillButton skillButton;
        [SerializeField]
        private Image imageLongPressIndicator;

        /// <summary>
        /// Seconds a press must be held before the long press fires. A tap must end within a third
        /// of this, which is 0.2 s at 0.6, so a release between 0.2 s and 0.6 s does neither.
        /// </summary>
        private float longPressDelay = 0.6f;
        private bool isPointerDown;
        private bool longPressTriggered;
        private float timePressStarted;

        /// <summary>
        /// Keine Logik im Callback rein packen, stattdessen Update verwenden -> OnLongPress
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerDown(PointerEventData eventData) {
            timePressStarted = Time.time;
            isPointerDown = true;
            longPressTriggered = false;
        }

        public void OnPointerUp(PointerEventData eventData) {
            isPointerDown = false;
            imageLongPressIndicator.fillAmount = 0;
            // Example: pressed at 10.00 s and released at 10.15 s gives 0.15 < 0.2, so the skill
            // is used; released at 10.40 s gives no action.
            if (!longPressTriggered && Time.time - timePressStarted < longPressDelay / 3f) {
                OnPress();
            }
        }

        public void OnPointerExit(PointerEventData eventData) {
            // Clearing the down flag stops Update from advancing the fill or firing the long press
            // for this press.
            isPointerDown = false;
            imageLongPressIndicator.fillAmount = 0;
        }

        private void OnEnable() {
            imageLongPressIndicator.fillAmount = 0;
            // Places the indicator on the side away from this button's horizontal position. The
            // indicator goes at x = -40 with normal scale, or at x = 40 mirrored with scale -1,
            // which reverses the visible fill direction even though fillClockwise stays true.
            if (transform.localPosition.x > 0) {
                Vector3 pos = imageLongPressIndicator.transform.localPosition;
                pos.x = -40;
                imageLongPressIndicator.transform.localPosition = pos;
                imageLongPressIndicator.transform.localScale = new Vector3(1, 1, 1);
                imageLongPressIndicator.fillClockwise = true;
            } else {
                Vector3 pos = imageLongPressIndicator.transform.localPosition;
                pos.x = 40;
                imageLongPressIndicator.transform.localPosition = pos;
                imageLongPressIndicator.transform.localScale = new Vector3(-1, 1, 1);
                imageLongPressIndicator.fillClockwise = true;
            }
        }

        /// <summary>
        /// Resets the hold so that a press interrupted by disabling does not resume or fire when
        /// the button is enabled again.
        /// </summary>
        private void OnDisable() {
            imageLongPressIndicator.fillAmount = 0;
            longPressTriggered = false;
            isPointerDown = false;
        }

        private void Update() {
            // Past tutorial dialog 6 the hold never progresses, so no long press can fire; taps
            // still go through OnPointerUp.
            if((TutorialController.Instance.IsInTutorial && TutorialController.Instance.CurrentDialogIndex > 6)) {
                return;
            }

            if (isPointerDown && !longPressTriggered) {
                // Example: pressed at 10.0 s, the fill is 0.5 at 10.3 s; after 10.6 s the long
                // press fires once, because longPressTriggered blocks this branch until the next
                // pointer down.
                if (Time.time - timePressStarted > longPressDelay) {
                    longPressTriggered = true;
                    OnLongPress();
                    imageLongPressIndicator.fillAmount = 0;
                } else {
                    imageLongPressIndicator.fillAmount = (Time.time - timePressStarted) / longPressDelay;
                }
            }
        }

        private void OnLongPress() {
            // Quick equip is refused during the ArrowFestival mission, while the swarm is dead, or
            // while it is the golden goat. Update has already set longPressTriggered, so releasing
            // afterwards still does not count as a tap.
            if(LiveMissionController.Instance.GetCurrentLiveMissionType() == LiveMissionType.ArrowFestival) {
                return;
            }
            if (SwarmGroupController.Instance != null) {
                if (!SwarmGroupController.Instance.IsAlive()) {
                    return;
                }

                if (SwarmGroupController.Instance.IsGoldenGoat) {
                    return;
                }
            }           

            // Without a linked skill button, the quick-equip screen opens with
            // ActiveSkillType.None.
            if (skillButton != null) {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.QuickEquipSkillCard, skillButton.GetActiveSkillType());
            } else {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.QuickEquipSkillCard, ActiveSkillType.None); 
            }
            longPressTriggered = true;
            AnalyticsController.Instance.LogEvent("QuickEquipUsed");

        }

        private void OnPress() {
            if (skillButton != null) {
                skillButton.UseButton();
            }
        }

    }
}
