/*
 * Maps game keys to sprites and colours assigned in the Unity inspector: reward, skill and buff
 * types, star counts, hero ids, health percentages, prestige and player levels, and team names.
 * Awake stores the component in the static Instance, so callers can use it only after that object
 * has awoken, and a later Awake replaces the earlier reference. Most lookups scan a list front to
 * back and return the first entry whose key matches, or null when none does. The health bar
 * lookups and the prestige lookup instead pick the last entry whose threshold has been reached.
 */
using System.Collections.Generic;
using System.Linq;
using JalraRia.ActiveSkills;
using JalraRia.Hero;
using UnityEngine;

namespace JalraRia.UI
{
    public class SpritePool : MonoBehaviour
    {
        /// <summary>
        /// Null until Awake runs on a SpritePool in the scene.
        /// </summary>
        public static SpritePool Instance;

        [SerializeField] private List<CurrencySprite> CurrencySprites;
        [SerializeField] private List<ActiveSkillSprite> ActiveSkillSpritesSprites;
        [SerializeField] private List<PotionSprite> PotionSprites;
        [SerializeField] private List<SkillCardBackgroundSprite> skillCardBackgroundSprites;
        [SerializeField] private List<SkillCardAmountBackgroundSprite> skillCardAmountBackgroundSprites;
        [SerializeField] private List<SkillCardHeroSprite> skillCardHeroSprites;
        [SerializeField] private List<SkillCardSlotBackgroundSprite> skillCardSlotBackgroundSprites;
        /// <summary>
        /// This list and the five below it reuse the slot background entry type. Its star field is
        /// a star count for the background and frame lists, and a minimum health percent for the
        /// health bar lists read by the percentage lookups.
        /// </summary>
        [SerializeField] private List<SkillCardSlotBackgroundSprite> skillCardSlotInGameBackgroundSprites;
        [SerializeField] private List<SkillCardSlotBackgroundSprite> skillCardSlotInGameFrameSprites;
        [SerializeField] private List<SkillCardSlotBackgroundSprite> skillCardHealthbarBackgroundSprites;
        [SerializeField] private List<SkillCardSlotBackgroundSprite> skillCardHealthbarSprites;
        [SerializeField] private List<SkillCardSlotBackgroundSprite> skillCardHealthbarIngameBackgroundSprites;
        [SerializeField] private List<SkillCardSlotBackgroundSprite> skillCardHealthbarIngameSprites;
        [SerializeField] private List<PrestigeLevelSprite> prestigeLevelSprites;
        /// <summary>
        /// Starts empty, so with no inspector entries the team lookups fall through to null or
        /// white.
        /// </summary>
        [SerializeField] private List<SinglePlayerLeagueSprite> singlePlayerLeagueSprites = new List<SinglePlayerLeagueSprite>();

        /// <summary>
        /// First match wins, so a duplicate currency entry later in the list is never reached.
        /// </summary>
        public Sprite GetCurrencySprite(RewardType currencyType)
        {
            foreach (var currencySprite in CurrencySprites)
            {
                if(currencySprite.CurrencyType == currencyType) return currencySprite.Sprite;
            }
            return null;
        }

        public Sprite GetActiveSkillSprite(ActiveSkillType activeSkillType)
        {
            foreach (var activeskillSprite in ActiveSkillSpritesSprites)
            {
                if(activeskillSprite.SkillType == activeSkillType) return activeskillSprite.Sprite;
            }
            return null;
        }

        public Sprite GetPotionSprite(BuffEffect.BuffEffectType potionType)
        {
            foreach (var potionSprite in PotionSprites)
            {
                if(potionSprite.PotionType == potionType) return potionSprite.Sprite;
            }
            return null;
        }

        public Sprite GetSkillCardBackgroundSprite(int star)
        {
            foreach (var cardSprite in skillCardBackgroundSprites)
            {
                if (cardSprite.star == star) return cardSprite.Sprite;
            }
            return null;
        }
        
        public Sprite GetSkillCardSlotBackgroundSprite(int star)
        {
            foreach (var cardSprite in skillCardSlotBackgroundSprites)
            {
                if (cardSprite.star == star) return cardSprite.Sprite;
            }
            return null;
        }

        /// <summary>
        /// Always returns the first entry's sprite whatever the card, and an empty list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Sprite GetSkillCardAmountBackgroundSprite()
        {
            return skillCardAmountBackgroundSprites[0].Sprite;
        }

        public Sprite GetHeroSprite(global::Hero.HeroIds currentHero)
        {
            foreach (var cardSprite in skillCardHeroSprites)
            {
                if(cardSprite.heroId == currentHero) return cardSprite.Sprite;
            }
            return null;
        }

        public Sprite GetSkillCardSlotInGameBackgroundSprites(int star)
        {
            foreach (var cardSprite in skillCardSlotInGameBackgroundSprites)
            {
                if (cardSprite.star == star) return cardSprite.Sprite;
            }
            return null;
        }
        
        public Sprite GetSkillCardSlotInGameFrameSprites(int star)
        {
            foreach (var cardSprite in skillCardSlotInGameFrameSprites)
            {
                if (cardSprite.star == star) return cardSprite.Sprite;
            }
            return null;
        }

        public Sprite GetSkillCardHealthbarBackgroundSprite(int star)
        {
            foreach (var cardSprite in skillCardHealthbarBackgroundSprites)
            {
                if (cardSprite.star == star) return cardSprite.Sprite;
            }
            return null;
        }

        /// <summary>
        /// Overwrites the result with every entry whose threshold is at most healthPercent, so the
        /// result is the last qualifying entry in list order, not the highest threshold, and the
        /// list must be sorted ascending. With thresholds 0, 30 and 60, healthPercent 45 gives the
        /// 30 sprite; a value below every threshold gives null.
        /// </summary>
        public Sprite GetSkillCardHealthbarSprite(int healthPercent)
        {
            Sprite sprite = null;
            foreach (var cardSprite in skillCardHealthbarSprites)
            {
                if (cardSprite.star <= healthPercent) sprite = cardSprite.Sprite;
            }
            return sprite;
        }

        public Sprite GetSkillCardHealthbarIngameBackgroundSprite(int star)
        {
            foreach (var cardSprite in skillCardHealthbarIngameBackgroundSprites)
            {
                if (cardSprite.star == star) return cardSprite.Sprite;
            }
            return null;
        }

        /// <summary>
        /// Same threshold rule as GetSkillCardHealthbarSprite, applied to the in-game list.
        /// </summary>
        public Sprite GetSkillCardHealthbarIngameSprite(int healthPercent)
        {
            Sprite sprite = null;
            foreach (var cardSprite in skillCardHealthbarIngameSprites)
            {
                if (cardSprite.star <= healthPercent) sprite = cardSprite.Sprite;
            }
            return sprite;
        }

        /// <summary>
        /// Picks the prestige badge by prestige level and the frame by player level within that
        /// prestige entry.
        /// </summary>
        public LevelSprite GetPrestigeLevelSprite(int prestigeLevel, int playerLevel)
        {
            var levelSprite = new LevelSprite();
            // A prestige level at or past the list count uses the last entry and its last frame
            // and ignores playerLevel. With 5 entries, both 5 and 7 land here. An empty list makes
            // Last throw InvalidOperationException.
            if (prestigeLevel >= prestigeLevelSprites.Count)
            {
                var prestigeLevelSprite = prestigeLevelSprites.Last();
                levelSprite.PrestigeSprite = prestigeLevelSprite.Sprite;
                levelSprite.LevelFrameSprite = prestigeLevelSprite.FrameSprites.Last().FrameSprite;
                return levelSprite;
            }
            // Matches on each entry's Level field, not its index; if no entry matches, both
            // sprites in the result stay unassigned.
            foreach (var prestigeSprite in prestigeLevelSprites)
            {
                if (prestigeSprite.Level == prestigeLevel)
                {
                    levelSprite.PrestigeSprite = prestigeSprite.Sprite;
                    // Seeding with the first frame means a playerLevel below every frame's Level
                    // still gets the first frame.
                    var frameSprite = prestigeSprite.FrameSprites[0];
                    foreach (var playerLevelSprite in prestigeSprite.FrameSprites)
                    {
                        // Frames must be ascending by Level. The loop stops at the first frame
                        // above playerLevel and keeps the one before it: with levels 1, 10 and 20,
                        // playerLevel 15 picks 10.
                        if (playerLevel < playerLevelSprite.Level) break;
                        frameSprite = playerLevelSprite;
                    }
                    levelSprite.LevelFrameSprite = frameSprite.FrameSprite;
                    break;
                }
            }
            return levelSprite;
        }

        public Sprite GetSinglePlayerLeagueSprite(string teamName)
        {
            foreach (var leagueSprite in singlePlayerLeagueSprites)
            {
                // string.Equals is ordinal and case-sensitive, so the team name must match
                // exactly.
                if (leagueSprite.TeamName.Equals(teamName)) return leagueSprite.Sprite;
            }
            return null;
        }

        public Color32 GetSinglePlayerLeagueColor32(string teamName)
        {
            foreach (var leagueSprite in singlePlayerLeagueSprites)
            {
                if (leagueSprite.TeamName.Equals(teamName)) return leagueSprite.Color;
            }
            // White is returned when no team matches.
            return Color.white;
        }
        
        private void Awake()
        {
            Instance = this;
        }
    }
}
