using System.Collections;
using System.Collections.Generic;
using JalraRia.ActiveSkills;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// Skill card menu of the upgrades screen: the selection slots above the owned cards. When a
    /// card is added to the selection, a copy of it flies from the owned card to the slot it takes;
    /// once it lands, the slot shows the card and listeners are told.
    /// </summary>
    public class UISkillCardMenu : MonoBehaviour
    {
        public delegate void OnSkillCardFlyingAnimationFinishedHandler();
        public static event OnSkillCardFlyingAnimationFinishedHandler OnSkillCardFlyingAnimationFinished;

        [SerializeField]
        private GameObject inventoryContent;

        /// <summary>
        /// The selection slots, in the order of the selection.
        /// </summary>
        [SerializeField]
        private UISkillCard[] selectedSkillCards = new UISkillCard[0];

        [SerializeField]
        private GameObject flyingSkillCardPrefab;

        [SerializeField]
        private float flyingSkillCardMoveAnimationDuration = 0.6f;

        [SerializeField]
        private float flyingSkillCardScaleAnimationDuration = 0.3f;

        private void OnEnable()
        {
            SkillCardController.OnSkillCardSelectionStateChanged += HandleOnSkillCardSelectionStateChanged;
            InitSelectedSkillCards(true);
        }

        private void OnDisable()
        {
            SkillCardController.OnSkillCardSelectionStateChanged -= HandleOnSkillCardSelectionStateChanged;
            StopAllCoroutines();
        }

        /// <summary>
        /// A removed card empties its slot at once; an added one flies to its slot first.
        /// </summary>
        private void HandleOnSkillCardSelectionStateChanged(ActiveSkillData skillData, bool selected)
        {
            int slotIndex = SkillCardController.Instance.GetCurrentSelectedSkillIds().IndexOf(skillData.ID);
            if (!selected || slotIndex < 0 || slotIndex >= selectedSkillCards.Length || flyingSkillCardPrefab == null)
            {
                InitSelectedSkillCards(true);
                return;
            }

            StartCoroutine(PlayFlyingSkillCardAnimation(skillData, selectedSkillCards[slotIndex]));
        }

        private IEnumerator PlayFlyingSkillCardAnimation(ActiveSkillData skillData, UISkillCard slotSkillCard)
        {
            GameObject flyingSkillCardObject = Instantiate(flyingSkillCardPrefab);
            // Parenting to this menu places the card under its UI canvas.
            flyingSkillCardObject.transform.SetParent(transform);

            UIFlyingSkillCard flyingSkillCard = flyingSkillCardObject.GetComponent<UIFlyingSkillCard>();
            flyingSkillCard.InitSkillCard(skillData, true);
            flyingSkillCard.PlayFlyingSkillCardAnimation(GetInventorySkillCardPosition(skillData.ID), slotSkillCard.transform.position,
                flyingSkillCardMoveAnimationDuration, flyingSkillCardScaleAnimationDuration);

            // The flying card destroys itself when it arrives, after the move duration.
            yield return new WaitForSeconds(flyingSkillCardMoveAnimationDuration);

            slotSkillCard.InitSkillCard(skillData, false);

            if (OnSkillCardFlyingAnimationFinished != null)
            {
                OnSkillCardFlyingAnimationFinished();
            }
        }

        /// <summary>
        /// Slots without a selected card get an empty ActiveSkillData.
        /// </summary>
        private void InitSelectedSkillCards(bool isInit)
        {
            List<ActiveSkillData> currentSelectedSkillCards = SkillCardController.Instance.GetCurrentSelectedSkillCards();
            for (int i = 0; i < selectedSkillCards.Length; i++)
            {
                selectedSkillCards[i].InitSkillCard(i < currentSelectedSkillCards.Count ? currentSelectedSkillCards[i] : new ActiveSkillData(), isInit);
            }
        }

        /// <summary>
        /// Where the owned card of the skill stands; the menu's own position when none is shown.
        /// </summary>
        private Vector3 GetInventorySkillCardPosition(int skillId)
        {
            if (inventoryContent != null)
            {
                foreach (UISkillCard skillCard in inventoryContent.GetComponentsInChildren<UISkillCard>())
                {
                    if (skillCard.GetCurrentActiveSkillId() == skillId)
                    {
                        return skillCard.transform.position;
                    }
                }
            }
            return transform.position;
        }
    }
}
