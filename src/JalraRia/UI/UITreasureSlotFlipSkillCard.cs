using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// A card placed over a treasure slot that turns from its back to its front; when the turn is
    /// done the slot shows its opened card and this copy is removed.
    /// </summary>
    public class UITreasureSlotFlipSkillCard : MonoBehaviour
    {
        [SerializeField]
        private Transform cardTransform;

        [SerializeField]
        private GameObject backSideObject;

        [SerializeField]
        private GameObject frontSideObject;

        private UITreasureSlotSkillCard skillCardSlot;

        private SkillCardSlotData skillCardSlotData;

        public void InitFlippingSkillCardSlotAnimation(UITreasureSlotSkillCard treasureSlotSkillCard, SkillCardSlotData slotData, float duration)
        {
            skillCardSlot = treasureSlotSkillCard;
            skillCardSlotData = slotData;

            transform.position = skillCardSlot.transform.position;
            transform.localScale = Vector3.one;
            cardTransform.localEulerAngles = Vector3.zero;
            backSideObject.SetActive(true);
            frontSideObject.SetActive(false);

            StartCoroutine(PlayFlipAnimation(duration));
        }

        /// <summary>
        /// The first half turns the back away (0 to 90 degrees on y), the second turns the front in
        /// (-90 to 0).
        /// </summary>
        private IEnumerator PlayFlipAnimation(float duration)
        {
            float halfDuration = duration / 2f;

            cardTransform.DOLocalRotate(new Vector3(0f, 90f, 0f), halfDuration);
            yield return new WaitForSeconds(halfDuration);

            backSideObject.SetActive(false);
            frontSideObject.SetActive(true);
            cardTransform.localEulerAngles = new Vector3(0f, -90f, 0f);

            cardTransform.DOLocalRotate(Vector3.zero, halfDuration);
            yield return new WaitForSeconds(halfDuration);

            skillCardSlot.UpdateCard(skillCardSlotData, TreasureChestState.Opened);
            Destroy(gameObject);
        }
    }
}
