/*
 * Bomb power-up button for live missions, used by a click or the Q key. Using it sends the bomb
 * power-up and starts a cooldown: the button is disabled, its images turn cyan, and two linear
 * tweens of the same length start, one counting the timer text down and one emptying the fill
 * overlay. When the fill tween completes it calls Reset, which kills both tweens and fades the
 * button back to white and enabled.
 */
namespace JalraRia.UI
{
    using DG.Tweening;
    using SwarmLogic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class UILiveMissionBombButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] protected Image bgImage;
        [SerializeField] protected Image frameImage;
        [SerializeField] private Image normalImage;
        [SerializeField] private Image bwImage;
        [SerializeField] private Image fillImage;
        [SerializeField] protected TextMeshProUGUI coolDownTimerText;

        private Tweener fillImageTweener;
        private Tweener coolDownTimerTweener;
        /// <summary>
        /// A 10-second default, replaced in Awake by the balancing value.
        /// </summary>
        private float coolDownDuration = 10f;

        public void ActionOnLiveMissionBombClicked()
        {
            // While InputController's freeze cooldown is active, the click does nothing and starts
            // no cooldown.
            if (InputController.Instance.ActionFreezeCoolDownIsActive)
            {
                return;
            }

            SwarmGroupController.Instance.SendUsePowerUp(ConquerObject.PowerUp.PowerUpType.Bomb);

            StartCoolDown();
        }

        public void Reset()
        {
            if (fillImageTweener != null)
            {
                fillImageTweener.Kill();
            }

            if (coolDownTimerTweener != null)
            {
                coolDownTimerTweener.Kill();
            }

            coolDownTimerText.enabled = false;
            button.enabled = true;
            normalImage.DOColor(new Color(1, 1, 1, 1), 0.25f);
            bgImage.DOColor(new Color(1, 1, 1, 1), 0.25f);
            frameImage.DOColor(new Color(1, 1, 1, 1), 0.25f);
            fillImage.gameObject.SetActive(false);
        }

        private void Awake()
        {
            this.coolDownDuration = Balancing.Instance.LiveMissionMineMarathonCoolDown;
        }

        private void OnEnable()
        {
            this.coolDownTimerText.enabled = false;
        }

        private void Update()
        {
            // The key is ignored while button.enabled is false, that is, during the cooldown.
            if (Input.GetKeyDown(KeyCode.Q) && button.enabled)
            {
                ActionOnLiveMissionBombClicked();
            }
        }

        private void StartCoolDown()
        {
            this.button.enabled = false;
            this.normalImage.DOColor(new Color(0, 1, 1, 1), 0.25f);
            this.bgImage.DOColor(new Color(0, 1, 1, 1), 0.25f);
            this.frameImage.DOColor(new Color(0, 1, 1, 1), 0.25f);
            this.fillImage.gameObject.SetActive(true);
            this.fillImage.fillAmount = 0;
            this.coolDownTimerText.enabled = true;

            // Counts from the duration down to 0 over the same duration, so the value always
            // equals the seconds left.
            this.coolDownTimerTweener = DOTween.To(new DG.Tweening.Core.DOSetter<float>(this.AnimateCoolDownTimer), this.coolDownDuration,
                0, this.coolDownDuration).SetEase(Ease.Linear);
            this.fillImageTweener = DOTween.To(new DG.Tweening.Core.DOSetter<float>(this.SetFillAmount), 0, 1, this.coolDownDuration).SetEase(Ease.Linear).OnComplete(this.Reset);
        }

        private void SetFillAmount(float value)
        {
            // The 0..1 tween value is inverted, so the overlay starts full and empties; halfway
            // through, the fill is 0.5.
            fillImage.fillAmount = 1 - value;
        }

        private void AnimateCoolDownTimer(float value)
        {
            // Below one second the timer shows one decimal, e.g. 0.4; otherwise it shows a whole
            // number, and N0 rounds, so 3.6 shows as 4.
            if (value < 1)
            {
                coolDownTimerText.text = value.ToString("F1");
            }
            else
            {
                coolDownTimerText.text = value.ToString("N0");
            }
        }
    }
}
