using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    /// <summary>
    /// A bubble with a player's emoji reaction: the emoji, the player's name and prestige frame,
    /// placed on the screen canvas; Hide fades it out.
    /// </summary>
    public class EmojiReactionSwarmIndicator : MonoBehaviour
    {
        [SerializeField] private Image emojiImage;
        [SerializeField] private Sprite[] emojiSprites;
        [SerializeField] private Text playerNameText;
        [SerializeField] private UIPrestigeLevel prestigeLevel;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float fadeDuration = 0.5f;

        /// <summary>
        /// Places the bubble; local places it within its parent, else in world space.
        /// </summary>
        public void SetScreenPosition(Vector3 position, bool local)
        {
            if (local)
            {
                transform.localPosition = position;
            }
            else
            {
                transform.position = position;
            }
        }

        public void SetPlayerName(string playerName)
        {
            if (playerNameText != null)
            {
                playerNameText.text = playerName;
            }
        }

        public void SetPrestigeLevel(PhotonPlayer player)
        {
            if (prestigeLevel != null)
            {
                prestigeLevel.InitEnemy(player);
            }
        }

        /// <summary>
        /// Shows emoji emojiId (an index into the emoji sprites); show makes the bubble visible.
        /// </summary>
        public void SetEmoji(int emojiId, bool show)
        {
            if (emojiImage != null && emojiSprites != null && emojiId >= 0 && emojiId < emojiSprites.Length)
            {
                emojiImage.sprite = emojiSprites[emojiId];
            }

            if (show)
            {
                gameObject.SetActive(true);
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                }
            }
        }

        public void Hide()
        {
            if (canvasGroup != null)
            {
                canvasGroup.DOFade(0f, fadeDuration);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
