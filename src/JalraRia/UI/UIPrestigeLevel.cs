using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    /// <summary>
    /// A player's badge: the prestige sprite, the frame of the player level within it and the
    /// level number, for the own player, another player (from the room's player properties or a
    /// league entry) or a bot; plus the level-up animation of the result screen.
    /// </summary>
    public class UIPrestigeLevel : MonoBehaviour
    {
        [SerializeField]
        private Image prestigeImage;

        [SerializeField]
        private Image levelFrameImage;

        [SerializeField]
        private Text levelText;

        /// <summary>
        /// Shown for another player with a Facebook avatar, hidden otherwise.
        /// </summary>
        [SerializeField]
        private GameObject otherPlayerAvatarObject;

        [SerializeField]
        private GameObject levelUpFx;

        private Sequence levelUpSequence;

        public void SetPrestigeLevel(int prestigeLevel, int playerLevel, bool isOwnPlayer)
        {
            if (SpritePool.Instance != null)
            {
                LevelSprite levelSprite = SpritePool.Instance.GetPrestigeLevelSprite(prestigeLevel, playerLevel);
                if (prestigeImage != null && levelSprite.PrestigeSprite != null)
                {
                    prestigeImage.sprite = levelSprite.PrestigeSprite;
                }
                if (levelFrameImage != null && levelSprite.LevelFrameSprite != null)
                {
                    levelFrameImage.sprite = levelSprite.LevelFrameSprite;
                }
            }

            if (levelText != null)
            {
                levelText.text = playerLevel.ToString();
            }

            if (isOwnPlayer)
            {
                SetOtherPlayerFacebookAvatar(string.Empty);
            }
        }

        /// <summary>
        /// An empty id or "-1" means no avatar.
        /// </summary>
        public void SetOtherPlayerFacebookAvatar(string facebookId)
        {
            if (otherPlayerAvatarObject != null)
            {
                otherPlayerAvatarObject.SetActive(!string.IsNullOrEmpty(facebookId) && facebookId != "-1");
            }
        }

        /// <summary>
        /// Reads level, prestige and avatar from the player's room properties; missing ones give
        /// level 1, prestige 1 and no avatar.
        /// </summary>
        public void InitEnemy(PhotonPlayer photonPlayer)
        {
            int level = 1;
            int prestige = 1;
            string avatar = string.Empty;
            if (photonPlayer != null)
            {
                ExitGames.Client.Photon.Hashtable properties = photonPlayer.CustomProperties;
                if (properties.ContainsKey("level") && properties["level"] is int)
                {
                    level = (int)properties["level"];
                }
                if (properties.ContainsKey("prestige") && properties["prestige"] is int)
                {
                    prestige = (int)properties["prestige"];
                }
                if (properties.ContainsKey("url"))
                {
                    avatar = properties["url"] as string;
                }
            }
            SetPrestigeLevel(prestige, level, false);
            SetOtherPlayerFacebookAvatar(avatar);
        }

        /// <summary>
        /// A bot has the own player's prestige and a level taken from its name, so the same bot
        /// always shows the same level.
        /// </summary>
        public void InitBot(string botName)
        {
            int maxLevel = (Balancing.Instance != null && Balancing.Instance.MaxPlayerLevel > 1) ? Balancing.Instance.MaxPlayerLevel - 1 : 30;
            int hash = 0;
            foreach (char c in botName ?? string.Empty)
            {
                hash = (hash * 31 + c) % 100003;
            }
            SetPrestigeLevel(Level.PrestigeLevel, 1 + hash % maxLevel, false);
        }

        /// <summary>
        /// Shows the new level with a punch of the badge and the level-up effect; ResetLevelUp ends
        /// it.
        /// </summary>
        public void StartLevelUp(int prestigeLevel, int playerLevel)
        {
            ResetLevelUp();
            SetPrestigeLevel(prestigeLevel, playerLevel, true);
            if (levelUpFx != null)
            {
                levelUpFx.SetActive(true);
            }
            levelUpSequence = DOTween.Sequence();
            levelUpSequence.Insert(0f, transform.DOScale(Vector3.one * 1.2f, 0.25f).SetEase(Ease.OutQuint));
            levelUpSequence.Insert(0.25f, transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.InOutQuint));
            levelUpSequence.Play();
        }

        public void ResetLevelUp()
        {
            if (levelUpSequence != null)
            {
                levelUpSequence.Kill(false);
                levelUpSequence = null;
            }
            transform.localScale = Vector3.one;
            if (levelUpFx != null)
            {
                levelUpFx.SetActive(false);
            }
        }
    }
}
