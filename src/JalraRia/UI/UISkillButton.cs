/*
 * Drives one in-game skill button that mirrors the state of an active skill (usable, cooling down
 * or unusable) through tinting, a draining fill overlay, a countdown label and an optional
 * keyboard shortcut. It learns about state and health through static events subscribed in Awake
 * and released in OnDestroy, and it re-reads the current skill state from SwarmGroupController
 * each time it is enabled. A press either asks the matching skill to use itself or, with no such
 * skill, starts the cool-down locally. EnableButton, StartCoolDown and DisableButton each set the
 * visuals and then CurrentActiveSkillState, which Update and Show check.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using JalraRia.ActiveSkills;
using JalraRia.FX;
using JalraRia.Hero;
using JalraRia.SwarmLogic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UISkillButton : MonoBehaviour
    {
        /// <summary>
        /// Raised by EnableButton with the button's skill type, after the button is back in its
        /// usable state.
        /// </summary>
        public delegate void OnSkillButtonEnabledHandler(ActiveSkillType skillButtonType);

        public static event OnSkillButtonEnabledHandler OnSkillButtonEnabled;

        [SerializeField]
        protected Button button;

        [SerializeField]
        protected Image bgImage;

        [SerializeField]
        protected Image frameImage;
        
        [SerializeField]
        protected Image normalImage;

        [SerializeField]
        protected Image fillImage;

        [SerializeField]
        protected Image skillHealthBarImage;

        [SerializeField]
        protected Image skillHealthBarBackgroundImage;

        [SerializeField]
        protected TextMeshProUGUI coolDownTimerText;

        protected GameObject buttonPressFxObject;
        /// <summary>
        /// Set only from HandleOnSkillStateChanged; it stays zero until a state change for this
        /// button's type arrives.
        /// </summary>
        protected float CoolDown;
        /// <summary>
        /// KeyCode.None means no keyboard shortcut, and Update then skips input polling.
        /// </summary>
        protected KeyCode KeyCode;

        [SerializeField]
        protected ActiveSkillType SkillButtonType;

        protected ActiveSkillState CurrentActiveSkillState;

        /// <summary>
        /// Last health fraction shown, kept so a rise can be told from a drop; it starts at 1, so
        /// the first update is applied instantly unless the progress exceeds 1.
        /// </summary>
        private float skillHealth = 1;
        private Tweener fillImageTweener;
        private Tweener buttonTransformTweener;
        private Tweener animateCoolDownTimerTweener;
        private bool animateColorToActive;
        
        public ActiveSkillType GetActiveSkillType()
        {
            return SkillButtonType;
        }

        public void Show()
        {
            // Might have been disabled on mission end, without the Hide, so call enable

            if (CurrentActiveSkillState == ActiveSkillState.CanUse)
            {
                EnableButton();
            }

            StopCoroutine(AnimateIn());
            StartCoroutine(AnimateIn());
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
        
        public void SetKeyCode(KeyCode key)
        {
            KeyCode = key;
        }

        public virtual void UseButton()
        {
            // A card's skill is used; its state change then starts the button's cool-down.
            ActiveSkill activeSkill = SwarmGroupController.Instance.GetActiveSkill(SkillButtonType);
            // With no card skill of this type, the button runs its own cool-down using the last
            // CoolDown value.
            if (activeSkill != null)
            {
                activeSkill.UseSkill();
                return;
            }
            StartCoolDown();
        }

        protected virtual void Awake()
        {
            // These are static events, so each must be removed in OnDestroy; otherwise the event
            // would keep calling handlers on a destroyed button.
            ActiveSkill.OnSkillStateChanged += HandleOnSkillStateChanged;
            SkillCardController.OnSkillCardHealthChanged += HandleOnSkillCardHealthChanged;
            UISkillButtonController.OnResetSkillButton += HandleOnResetSkillButton;
            TerrorGoat.OnTerrorGoatStateChanged += HandleOnTerrorGoatStateChanged;
            MainUIController.OnPotionWheelVisibilityChanged += HandleOnPotionWheelVisibilityChanged;

            var hero = Player.Instance.CurrentNation.GetCurrentHero();
            if (hero == null)
            {
                return;
            }
            var data = SkillCardController.Instance.GetHeroSkillDataById(hero.GetActiveHeroSkillDataId());

            // Only the button whose type matches the current hero's skill takes the star-based
            // background and frame sprites.
            if (data.SkillType == SkillButtonType)
            {
                bgImage.sprite = SpritePool.Instance.GetSkillCardSlotInGameBackgroundSprites(data.Stars);
                frameImage.sprite = SpritePool.Instance.GetSkillCardSlotInGameFrameSprites(data.Stars);
            }
        }

        protected virtual void OnEnable()
        {
            // OnDisable kills the countdown tween without running its completion, so the label is
            // hidden here instead.
            if (coolDownTimerText != null)
            {
                coolDownTimerText.enabled = false;
            }
            
            button.transform.localScale = Vector3.one;

            // Card skills are checked first, then the hero skill, and with neither the button
            // counts as usable; only NotUsable changes the visuals here, the other states are just
            // recorded.
            ActiveSkill activeSkill = null;
            if (SwarmGroupController.Instance != null)
            {
                activeSkill = SwarmGroupController.Instance.GetActiveSkill(SkillButtonType);
            }

            if (activeSkill != null)
            {
                var data = activeSkill.GetActiveSkillData();
                bgImage.sprite = SpritePool.Instance.GetSkillCardSlotInGameBackgroundSprites(data.Stars);
                frameImage.sprite = SpritePool.Instance.GetSkillCardSlotInGameFrameSprites(data.Stars);
                HandleOnSkillCardHealthChanged(data);

                CurrentActiveSkillState = activeSkill.GetActiveSkillState();
                if (CurrentActiveSkillState == ActiveSkillState.NotUsable)
                {
                    DisableButton();
                }
                
                return;
            }

            ActiveSkill activeHeroSkill = null;
            if (SwarmGroupController.Instance != null)
            {
                activeHeroSkill = SwarmGroupController.Instance.GetActiveHeroSkill();
            }

            if (activeHeroSkill != null)
            {
                CurrentActiveSkillState = activeHeroSkill.GetActiveSkillState();
                if (CurrentActiveSkillState == ActiveSkillState.NotUsable)
                {
                    DisableButton();
                }

                return;
            }
            
            CurrentActiveSkillState = ActiveSkillState.CanUse;
        }

        protected virtual void OnDisable()
        {
            KillAnimateCoolDownTimerTween();
            KillScaleTween();
            KillFillImageTween();
        }

        protected virtual void OnDestroy()
        {
            ActiveSkill.OnSkillStateChanged -= HandleOnSkillStateChanged;
            SkillCardController.OnSkillCardHealthChanged -= HandleOnSkillCardHealthChanged;
            UISkillButtonController.OnResetSkillButton -= HandleOnResetSkillButton;
            TerrorGoat.OnTerrorGoatStateChanged -= HandleOnTerrorGoatStateChanged;
            MainUIController.OnPotionWheelVisibilityChanged -= HandleOnPotionWheelVisibilityChanged;
        }

        private void HandleOnSkillCardHealthChanged(ActiveSkillData activeSkillData)
        {
            if (skillHealthBarImage == null)
            {
                return;
            }

            // Progress is also turned into a 0–100 sprite index; for example 0.7 rounds to 70.
            if (SkillButtonType == activeSkillData.SkillType)
            {
                float healthProgress = activeSkillData.GetCurrentHealthProgress();
                skillHealthBarImage.sprite = SpritePool.Instance.GetSkillCardHealthbarIngameSprite(Mathf.RoundToInt(healthProgress * 100f));
                
                // A rise animates the fill over 0.2 s and spawns a pooled effect on the bar, e.g.
                // 0.4 to 0.7; a drop, e.g. 0.4 to 0.3, is set at once without effect.
                if (healthProgress > skillHealth)
                {
                    skillHealthBarImage.DOFillAmount(healthProgress, 0.2f);

                    var fxObject = FXPool.Instance.GetPooledObject(FXPool.PoolType.SkillHealthFx);
                    if (fxObject != null)
                    {
                        fxObject.transform.SetParent(skillHealthBarImage.transform);
                        fxObject.transform.localPosition = Vector3.zero;
                        fxObject.transform.localScale = Vector3.one;
                        fxObject.SetActive(true);
                    }
                }
                else
                {
                    skillHealthBarImage.fillAmount = healthProgress;
                }

                skillHealth = healthProgress;
            }

            if (skillHealthBarBackgroundImage != null && SkillButtonType == activeSkillData.SkillType)
            {
                skillHealthBarBackgroundImage.sprite = SpritePool.Instance.GetSkillCardHealthbarIngameBackgroundSprite(activeSkillData.Stars);                
            }
        }

        private void HandleOnPotionWheelVisibilityChanged(bool visible)
        {
            // Each of the four images fades to half alpha while the wheel is open and back to full
            // when it closes, matching the alpha EnableButton picks.
            normalImage.DOFade(visible ? 0.5f : 1f, 0.25f);
            bgImage.DOFade(visible ? 0.5f : 1f, 0.25f);
            frameImage.DOFade(visible ? 0.5f : 1f, 0.25f);
            skillHealthBarImage.DOFade(visible ? 0.5f : 1f, 0.25f);
            animateColorToActive = false;
        }

        protected virtual void Update()
        {
            if (KeyCode == KeyCode.None)
            {
                return;
            }

            // Keys are polled only in the CanUse state, so presses during a cool-down or while
            // unusable are ignored.
            if (CurrentActiveSkillState == ActiveSkillState.CanUse && Input.GetKeyDown(KeyCode))
            {
                UseButton();
            }
        }

        protected virtual void StartCoolDown()
        {
            KillFillImageTween();

            // The button stays disabled until the fill tween completes and calls EnableButton.
            button.enabled = false;

            // Cool-down and unusable states share this cyan tint; EnableButton returns the images
            // to white.
            normalImage.DOColor(new Color(0f, 1f, 1f, 1f), 0.25f);
            bgImage.DOColor(new Color(0f, 1f, 1f, 1f), 0.25f);
            frameImage.DOColor(new Color(0f, 1f, 1f, 1f), 0.25f);
            skillHealthBarImage.DOColor(new Color(0f, 1f, 1f, 1f), 0.25f);

            fillImage.gameObject.SetActive(true);
            fillImage.fillAmount = 0;

            // The base cooldown is scaled by the swarm upgrade multiplier of this button's skill
            // (split, range attack, or else the hero skill). For example, 10 s × 0.8 gives 8 s.
            // The fill and the countdown both use this duration, so they finish together.
            ArmyUpgradeEffect upgrades = SwarmGroupController.Instance.SwarmUpgrades;
            float upgradeCoolDown = SkillButtonType == ActiveSkillType.Split ? upgrades.SplitCoolDown
                : SkillButtonType == ActiveSkillType.RangeAttack ? upgrades.RangeAttackCoolDown : upgrades.HeroSkillCoolDown;
            float adjustedDuration = CoolDown * upgradeCoolDown;

            // The tween runs 0 to 1 linearly and SetFillAmount inverts it, so the overlay drains
            // from full to empty; with 8 s, after 2 s the fill is 0.75.
            fillImageTweener = DOTween.To(SetFillAmount, 0, 1, adjustedDuration).SetEase(Ease.Linear).OnComplete(EnableButton);

            if (coolDownTimerText != null)
            {
                coolDownTimerText.enabled = true;

                // The label counts from the full duration down to zero over that same duration and
                // is hidden on completion.
                animateCoolDownTimerTweener = DOTween.To(AnimateCoolDownTimer, adjustedDuration, 0, adjustedDuration).OnComplete(HideCoolDownTimer);
            }

            InputController.Instance.ResetIdleTime();
            // State is set last, so Update keeps ignoring key presses from here until EnableButton
            // runs.
            CurrentActiveSkillState = ActiveSkillState.CoolDown;
        }

        /// <summary>
        /// The base class ignores this event; the subscription in Awake exists so derived buttons
        /// can override it.
        /// </summary>
        protected virtual void HandleOnTerrorGoatStateChanged(TerrorGoat terrorGoat, bool isActive)
        {
            // Nothing to do here
        }

        protected virtual void EnableButton()
        {
            if (coolDownTimerText != null)
            {
                coolDownTimerText.enabled = false;
            }

            // Stops a running cool-down so it cannot later call EnableButton a second time.
            KillFillImageTween();

            animateColorToActive = true;

            button.enabled = true;

            // Keeps the restored alpha consistent with the potion wheel fade, half alpha while it
            // is open.
            float alpha = !GuiGame.Instance.IsPotionWheelOpen() ? 1f : 0.5f;
            normalImage.DOColor(new Color(1f, 1f, 1f, alpha), 0.25f);
            bgImage.DOColor(new Color(1f, 1f, 1f, alpha), 0.25f);
            frameImage.DOColor(new Color(1f, 1f, 1f, alpha), 0.25f);
            skillHealthBarImage.DOColor(new Color(1f, 1f, 1f, alpha), 0.25f);
            
            fillImage.gameObject.SetActive(false);

            // Subscribers are notified before CurrentActiveSkillState is set to CanUse.
            if (OnSkillButtonEnabled != null)
            {
                OnSkillButtonEnabled(SkillButtonType);
            }

            CurrentActiveSkillState = ActiveSkillState.CanUse;
        }

        protected virtual void DisableButton()
        {
            if (coolDownTimerText != null)
            {
                coolDownTimerText.enabled = false;
            }

            KillFillImageTween();

            button.enabled = false;

            normalImage.DOColor(new Color(0f, 1f, 1f, 1f), 0.25f);
            bgImage.DOColor(new Color(0f, 1f, 1f, 1f), 0.25f);
            frameImage.DOColor(new Color(0f, 1f, 1f, 1f), 0.25f);
            skillHealthBarImage.DOColor(new Color(0f, 1f, 1f, 1f), 0.25f);

            fillImage.gameObject.SetActive(true);
            // A full, static overlay marks the unusable state, unlike the draining one in
            // StartCoolDown.
            fillImage.fillAmount = 1;

            CurrentActiveSkillState = ActiveSkillState.NotUsable;
        }

        protected virtual void HandleOnSkillStateChanged(ActiveSkillType activeSkillType, ActiveSkillState activeSkillState, float activeSkillCoolDown)
        {
            // Every button receives every skill's state change, so others are filtered out by
            // type.
            if (SkillButtonType != activeSkillType)
            {
                return;
            }

            // Stored before the switch because StartCoolDown reads CoolDown to compute its
            // duration.
            CoolDown = activeSkillCoolDown;

            switch (activeSkillState)
            {
                case ActiveSkillState.CanUse:
                    EnableButton();
                    break;
                case ActiveSkillState.CoolDown:
                    StartCoolDown();
                    break;
                case ActiveSkillState.NotUsable:
                    DisableButton();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Has no type filter, so each subscribed button is re-enabled on this event.
        /// </summary>
        void HandleOnResetSkillButton()
        {
            EnableButton();
        }

        private void AnimateCoolDownTimer(float value)
        {
            // Below one second the label shows one decimal, e.g. 0.4 as "0.4"; from one second up
            // it is rounded to a whole number, e.g. 7.8 as "8".
            if (value < 1f)
            {
                coolDownTimerText.text = value.ToString("F1");
            }
            else
            {
                coolDownTimerText.text = value.ToString("N0");
            }
        }

        private void HideCoolDownTimer()
        {
            coolDownTimerText.enabled = false;
        }

        /// <summary>
        /// Plays a pop-in of about 0.8 s: grow from near zero to 1.25 over 0.3 s, shake around the
        /// z axis for 0.4 s, then settle to normal size over 0.1 s.
        /// </summary>
        private IEnumerator AnimateIn()
        {
            button.transform.localScale = Vector3.one * 0.01f;

            // Each step kills the previous transform tween first, so only one tween drives the
            // button at a time; the waits equal each tween's length.
            KillScaleTween();

            buttonTransformTweener = button.transform.DOScale(Vector3.one * 1.25f, 0.3f).SetEase(Ease.OutSine);

            yield return new WaitForSeconds(0.3f);

            KillScaleTween();

            buttonTransformTweener = button.transform.DOShakeRotation(0.4f, new Vector3(0, 0, 10), 10, 90);

            yield return new WaitForSeconds(0.4f);

            KillScaleTween();

            buttonTransformTweener = button.transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.InSine);

            yield return new WaitForSeconds(0.1f);

            KillScaleTween();

            // The final assignment leaves the scale exactly at one after the last tween is killed.
            button.transform.localScale = Vector3.one;
        }

        private void KillScaleTween()
        {
            if (buttonTransformTweener != null)
            {
                // Kill(false) does not complete the tween, so its OnComplete callback is not
                // invoked.
                buttonTransformTweener.Kill(false);
            }
        }

        private void KillFillImageTween()
        {
            if (fillImageTweener != null)
            {
                // Without completion, a killed cool-down never calls EnableButton; the caller sets
                // the next state itself.
                fillImageTweener.Kill(false);
            }
        }

        private void KillAnimateCoolDownTimerTween()
        {
            if (animateCoolDownTimerTweener != null)
            {
                animateCoolDownTimerTweener.Kill(false);
            }
        }

        private void DeactivateButtonPressFxObject()
        {
            buttonPressFxObject.SetActive(false);
        }

        private void SetFillAmount(float value)
        {
            // Inverts the tween value so the overlay empties as the cool-down progresses: 0 gives
            // a full overlay and 1 an empty one.
            fillImage.fillAmount = 1f - value;
        }
    }
}
