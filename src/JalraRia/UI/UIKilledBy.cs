/*
 * Fills and animates the "killed by" screen for the enemy that killed the player. Init resets
 * tweens, panel positions and the respawn button, then fills the prestige level, name, up to two
 * skill cards, the hero card, the potion card, emoji buttons and the league team. It then starts
 * PlayAnimationSequence, which fades in the backgrounds, slides the panels in, counts down 3-2-1
 * and enables the respawn button. The tweens are kept in fields so KillTweens can stop them before
 * a re-run.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using JalraRia.ActiveSkills;
using JalraRia.Hero;
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UIKilledBy : MonoBehaviour
    {
        [SerializeField] private RectTransform leftRectTransform;
        [SerializeField] private RectTransform lowerRectTransform;

        [SerializeField] private UIPrestigeLevel enemyPrestigeLevel;

        [SerializeField] private UISelectedSkillCard enemySkillCard1;
        [SerializeField] private UISelectedSkillCard enemySkillCard2;
        [SerializeField] private UIHeroSkillCard enemyHeroSkillCard;
        [SerializeField] private UIPotionSkillCard enemyPotionSkillCard;
        
        [SerializeField] private TextMeshProUGUI enemyNameText;
        [SerializeField] private Button respawnButton;
        [SerializeField] private TextMeshProUGUI respawnButtonText;

        [SerializeField] private UIShowEmojiReactionButtons uiShowEmojiReactionButtons;
        [SerializeField] private UILeagueTeamMembership uiLeagueTeamMembership;
        
        [SerializeField] private Image[] leftBackgroundTopImages;
        [SerializeField] private Image[] leftBackgroundImages;

        private Tweener leftMoveInTweener;
        private Tweener lowerMoveInTweener;
        private Tweener buttonTextTweener;

        /// <summary>
        /// Also used as the wait before the slide; twice this value is the wait after it.
        /// </summary>
        private const float moveInDuration = 0.5f;
        /// <summary>
        /// Distance the panels start off-screen. With direction -1 the left panel starts at x =
        /// -300 and the lower panel at y = -300, and both tween to 0.
        /// </summary>
        private const float startPositionOffset = 300;

        private Color activeButtonTextColor = Color.white;
        private Color inactiveButtonTextColor = new Color(0.8f, 0.8f, 0.8f);

        public void ActionOnRespawnClicked()
        {
            GUIController.Instance.StartRespawn();
        }

        /// <summary>
        /// The reset calls must run before the coroutine starts, so a reopened screen starts from
        /// the off-screen positions with a locked button.
        /// </summary>
        public void Init(PhotonPlayer killedByPhotonPlayer, SwarmGroupController enemySwarmGroupController)
        {
            KillTweens();
            SetMovingObjectsToStartPosition();
            HideAndResetRespawnButton();

            /* PRESTIGE */
            if (enemySwarmGroupController.IsPlayerGroup())
            {
                enemyPrestigeLevel.InitEnemy(killedByPhotonPlayer);
                enemyNameText.text = Helpers.GetPlayerNameWithoutId(killedByPhotonPlayer.NickName);
            }
            else
            {
                string botName = enemySwarmGroupController.GetPlayerName();
                enemyPrestigeLevel.InitBot(botName);
                enemyNameText.text = Helpers.GetPlayerNameWithoutId(botName);
            }

            /* SKILL CARDS */
            var activeSkills = enemySwarmGroupController.GetActiveSkills();
            if (activeSkills != null && activeSkills.Count > 0)
            {
                // The skill card is given a value from CopyValues with Amount set to 1, not the
                // skill's live data object.
                var activeSkill = activeSkills[0];
                var copySkillData = activeSkill.GetActiveSkillData().CopyValues();
                copySkillData.Amount = 1;
                
                enemySkillCard1.gameObject.SetActive(true);
                enemySkillCard1.InitSkillCard(copySkillData, true);
            }
            else
            {
                enemySkillCard1.gameObject.SetActive(false);
            }
            
            // A second card appears only when there are at least two active skills. With zero
            // skills or a null list, both cards are hidden.
            if (activeSkills != null && activeSkills.Count > 1)
            {
                var activeSkill = activeSkills[1];
                var copySkillData = activeSkill.GetActiveSkillData().CopyValues();
                copySkillData.Amount = 1;

                enemySkillCard2.gameObject.SetActive(true);
                enemySkillCard2.InitSkillCard(copySkillData, true);
            }
            else
            {
                enemySkillCard2.gameObject.SetActive(false);
            }

            /* HERO CARD */
            global::Hero.HeroIds activeHeroId = enemySwarmGroupController.GetActiveHeroId();
            // None means the enemy has no active hero, so the hero card is hidden.
            if (activeHeroId == global::Hero.HeroIds.None)
            {
                enemyHeroSkillCard.gameObject.SetActive(false);
            }
            else
            {
                enemyHeroSkillCard.gameObject.SetActive(true);
                enemyHeroSkillCard.InitSkillCard(activeHeroId, false);
                enemyHeroSkillCard.SetStars(enemySwarmGroupController.HeroStars);
            }

            /* POTION */
            Buff activeBuff = BuffController.Instance.GetBuffByID(enemySwarmGroupController.ActiveBuffId);
            // A null lookup result for the enemy's buff id hides the potion card.
            if (activeBuff == null)
            {
                enemyPotionSkillCard.gameObject.SetActive(false);
            }
            else
            {
                enemyPotionSkillCard.gameObject.SetActive(true);
                enemyPotionSkillCard.InitSkillCard(activeBuff, true);
            }

            /* EMOJIS */
            uiShowEmojiReactionButtons.gameObject.SetActive(true);
            uiShowEmojiReactionButtons.Init(false);
            
            uiLeagueTeamMembership.Init(killedByPhotonPlayer);

            StartCoroutine(PlayAnimationSequence());
        }
        
        
        private void SetMovingObjectsToStartPosition()
        {
            SetMovingObjectToStartPosition(leftRectTransform, true, -1);
            SetMovingObjectToStartPosition(lowerRectTransform, false, -1);
        }
        
        private void SetMovingObjectToStartPosition(RectTransform movingRectTransform, bool moveX, int direction)
        {
            Vector3 anchoredPosition = movingRectTransform.anchoredPosition3D;

            if (moveX)
            {
                anchoredPosition.x = direction * startPositionOffset;
            }
            else
            {
                anchoredPosition.y = direction * startPositionOffset;
            }

            movingRectTransform.anchoredPosition3D = anchoredPosition;
        }

        /// <summary>
        /// Timeline from start: backgrounds fade from transparent black to alpha 0.85 or 0.95 over
        /// 0.5s, then both panels slide in over 0.5s. After a further 1.0s wait the countdown
        /// starts. The button is enabled about 4.5s after the start (0.5 + 1.0 + 3 × 1s).
        /// </summary>
        private IEnumerator PlayAnimationSequence()
        {
            for (int i = 0; i < leftBackgroundImages.Length; i++)
            {
                leftBackgroundImages[i].color = new Color(0, 0, 0, 0);
                leftBackgroundImages[i].DOFade(0.85f, 0.5f);
            }
            
            for (int i = 0; i < leftBackgroundTopImages.Length; i += 1)
            {
                leftBackgroundTopImages[i].color = new Color(0, 0, 0, 0);
                leftBackgroundTopImages[i].DOFade(0.95f, 0.5f);
            }
            
            yield return new WaitForSeconds(moveInDuration);

            leftMoveInTweener = leftRectTransform.DOAnchorPosX(0, moveInDuration).SetEase(Ease.OutSine);
            lowerMoveInTweener = lowerRectTransform.DOAnchorPosY(0, moveInDuration).SetEase(Ease.OutSine);

            // The wait covers the 0.5s slide plus 0.5s, so the slide tweens have finished before
            // KillTweens runs.
            yield return new WaitForSeconds(moveInDuration * 2);

            KillTweens();

            // One WaitForSeconds instance is reused for all three countdown steps.
            WaitForSeconds countDownDuration = new WaitForSeconds(1);
            for (int countDown = 3; countDown > 0; countDown--)
            {
                respawnButtonText.text = countDown.ToString();
                yield return countDownDuration;
            }

            respawnButtonText.text = I2.Loc.ScriptLocalization.Get("Button.Respawn");
            respawnButtonText.color = activeButtonTextColor;
            respawnButton.interactable = true;
            // Pulses the button text between 1x and 1.2x scale, one second each way, until
            // KillTweens runs.
            buttonTextTweener = respawnButtonText.transform.DOScale(new Vector3(1.2f, 1.2f, 1), 1).SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);

            // When the enemy's AI vision status is OutsideVision, the respawn starts on its own
            // without a click.
            if (SwarmGroupController.Instance.AiVision != null && 
                SwarmGroupController.Instance.AiVision.Status == AiVision.AiVisionStatus.OutsideVision)
            {
                GUIController.Instance.StartRespawn();
            }
        }
        
        /// <summary>
        /// Each tweener is null until it has been created once, hence the checks.
        /// </summary>
        private void KillTweens()
        {
            if (leftMoveInTweener != null)
            {
                leftMoveInTweener.Kill();
            }
            
            if (lowerMoveInTweener != null)
            {
                lowerMoveInTweener.Kill();
            }

            if (buttonTextTweener != null)
            {
                buttonTextTweener.Kill();
            }
        }

        /// <summary>
        /// Puts the button back into the countdown's start state. The scale reset undoes any size
        /// left by the looping pulse.
        /// </summary>
        private void HideAndResetRespawnButton()
        {
            respawnButton.interactable = false;
            respawnButtonText.text = "3";

            respawnButtonText.color = inactiveButtonTextColor;
            respawnButtonText.transform.localScale = Vector3.one;
        }
    }
}
