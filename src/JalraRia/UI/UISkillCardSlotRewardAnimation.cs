using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    /// <summary>
    /// The icon of a won reward flying from its card to the counter or tab of its kind, shrinking
    /// on the way; it removes itself on arrival. The second card of a double card follows a little
    /// later from beside the first, and lands within the same duration.
    /// </summary>
    public class UISkillCardSlotRewardAnimation : MonoBehaviour
    {
        [SerializeField]
        private Image rewardImage;

        [SerializeField]
        private Sprite skillCardSprite;

        [SerializeField]
        private Sprite potionSprite;

        [SerializeField]
        private float doubledCardDelay = 0.15f;

        [SerializeField]
        private Vector3 doubledCardOffset = new Vector3(15f, -15f, 0f);

        public void InitAnimation(RewardType rewardType, Vector3 startPosition, Vector3 endPosition, bool isDoubledCard, float duration)
        {
            rewardImage.sprite = GetRewardSprite(rewardType);

            float delay = isDoubledCard ? Mathf.Min(doubledCardDelay, duration / 2f) : 0f;
            transform.position = isDoubledCard ? startPosition + doubledCardOffset : startPosition;
            transform.localScale = Vector3.one;

            transform.DOMove(endPosition, duration - delay).SetDelay(delay).OnComplete(HandleOnAnimationFinished);
            transform.DOScale(Vector3.one * 0.5f, duration - delay).SetDelay(delay);
        }

        private Sprite GetRewardSprite(RewardType rewardType)
        {
            switch (rewardType)
            {
                case RewardType.Skill:
                    return skillCardSprite;
                case RewardType.Potion:
                    return potionSprite;
                default:
                    return SpritePool.Instance.GetCurrencySprite(rewardType);
            }
        }

        private void HandleOnAnimationFinished()
        {
            Destroy(gameObject);
        }
    }
}
