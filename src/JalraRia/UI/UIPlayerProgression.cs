/*
 * Shows the player's level and XP progress when enabled. It reads the player and prestige levels
 * from Level, writes the current and next level labels, the current/required XP text, and the fill
 * bar ratio from Level.GetLevelProgress. Any text or image whose reference is unassigned is
 * skipped.
 */
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JalraRia;

namespace JalraRia.UI {
    public class UIPlayerProgression : MonoBehaviour {

        public delegate void OnLevelUpAnimationHandler();
        public static event OnLevelUpAnimationHandler OnLevelUpAnimationFinished;

        [SerializeField]
        private Text textXpProgress;
        [SerializeField]
        private Text currentPlayerLevelText;
        [SerializeField]
        private Text nextPlayerLevelText;
        [SerializeField]
        private Image levelFillBarImage;
        [SerializeField]
        private Transform fillBarMovingObjectTransform;
        [SerializeField]
        private UIPotionSkillCard potionSkillCard;
        [SerializeField]
        private UISelectedSkillCard selectedSkillCard;
        [SerializeField]
        private UICurrencySkillCard currencySkillCard;
        [SerializeField]
        private UIPrestigeLevel uiPrestigeLevel;

        private Tweener fillBarTweener;
        private int currentLevel;

        private int prestigeLevel;

        private void OnEnable() {
            // The levels are read once per enable and cast to int, so the labels stay as they were
            // until the object is enabled again.
            currentLevel = (int)Level.PlayerLevel;
            prestigeLevel = (int)Level.PrestigeLevel;
            InitScreen();
        }
        
        private void AnimateXpCounter(float value) {
            textXpProgress.text = ((int)value).ToString(); 
        }

        private void InitScreen() {
            if (currentPlayerLevelText != null) {
                currentPlayerLevelText.text = "LV " + currentLevel;
            }

            if (nextPlayerLevelText != null) {
                // The next level label is simply the current level plus one; for example, LV 7 is
                // followed by LV 8.
                nextPlayerLevelText.text = "LV " + (currentLevel + 1);
            }
            SetLevelXpProgression();
        }

        private void SetLevelXpProgression() {
            if (textXpProgress != null) {
                textXpProgress.text = Level.CurrentXp + "/" + Level.GetRequiredXp() + " XP";
            }

            if (levelFillBarImage != null) {
                levelFillBarImage.fillAmount = Level.GetLevelProgress();
            }
        }

        private void SetPrestigeLevelFrame(int prestige, int player) {
            uiPrestigeLevel.SetPrestigeLevel(prestige, player, true);
        }

    }
}
