/*
 * Describes a purchasable chest as a list of weighted possible rewards and applies the one that is
 * picked. A content is chosen either at random by Probability weight in GetRandomChestContent or
 * by ProductID with a given amount in GetChestContent. Both store the index in ChosenContentIndex
 * for GetChosenChestContent. Before listing or rolling, CheckAndReplacePermaItem turns contents
 * tied to an owned permanent pack into a gold roll. ChestContent.GiveContentToPlayer then hands
 * the reward to the controller that matches its type.
 */
using System.Collections.Generic;

using JalraRia.ActiveSkills;

using UnityEngine;

namespace JalraRia.Inapp_Billing
{
	public class ChestOffer : ScriptableObject
	{
		public string ProductID = string.Empty;
		public ChestType ChestType = ChestType.SkillCard;
		public List<ChestContent> ChestContents = new List<ChestContent>();
		public RewardType CurrencyType = RewardType.Rubies;
		public int Price = 25;
		public Color ChestColor;
		public int ChosenContentIndex;


		/// <summary>
		/// Builds a separate ScriptableObject with cloned contents, so edits to the copy leave this
		/// asset unchanged; ChosenContentIndex is not copied and starts at 0.
		/// </summary>
		public ChestOffer Clone()
		{
			ChestOffer newChestOffer = CreateInstance<ChestOffer>();
			newChestOffer.ProductID = ProductID;
			newChestOffer.ChestType = ChestType;
			newChestOffer.ChestContents = new List<ChestContent>();
			foreach (ChestContent content in ChestContents)
			{
				newChestOffer.ChestContents.Add(content.Clone());
			}

			newChestOffer.CurrencyType = CurrencyType;
			newChestOffer.Price = Price;
			newChestOffer.ChestColor = ChestColor;
			return newChestOffer;
		}

		public List<ChestContent> GetPossibleChestContents()
		{
			CheckAndReplacePermaItem();
			return ChestContents;
		}

		public ChestContent GetChosenChestContent()
		{
			// Both -1 and an index past the end of the list mean no choice, and both give null.
			if (ChosenContentIndex == -1)
				return null;

			if (ChosenContentIndex < ChestContents.Count)
				return ChestContents[ChosenContentIndex];

			return null;
		}

		public ChestContent GetRandomChestContent()
		{
			CheckAndReplacePermaItem();

			// Each content's index is paired with its Probability as the weight, so the picked
			// item is an index into ChestContents.
			WeightedRandomItem<int>[] tempArray = new WeightedRandomItem<int>[ChestContents.Count];
			for (int i = 0; i < ChestContents.Count; i++)
			{
				tempArray[i] = new WeightedRandomItem<int>(i, ChestContents[i].Probability);
			}

			WeightedRandom<int> random = new WeightedRandom<int>(tempArray);
			ChosenContentIndex = random.Next();

			ChestContent chestContent = ChestContents[ChosenContentIndex];
			// The amount is rolled on the shared content object, so the returned instance carries
			// this roll in RndValue.
			chestContent.SetRandomValue();

			return chestContent;
		}

		public ChestContent GetChestContent(string productId, int randomValue)
		{
			// Replays a known result: the content is found by ProductID, and its amount is set to
			// randomValue instead of being rolled.
			ChosenContentIndex = GetChestContextIndexOfGivenProductId(productId);
			ChestContent content = ChestContents[ChosenContentIndex];
			content.SetRandomValue(randomValue);
			return content;
		}

		private int GetChestContextIndexOfGivenProductId(string productId)
		{
			for (int i = 0; i < ChestContents.Count; i++)
			{
				if (ChestContents[i].ProductID == productId)
				{
					return i;
				}
			}
			// If no ProductID matches, it falls back to the first content.
			return 0;
		}

		private void CheckAndReplacePermaItem()
		{
			if (IABController.Instance == null)
				return;

			switch (ChestType)
			{
				case ChestType.ChestGold:
					{
						// When this pack is owned, its entry is rewritten in place into a gold
						// reward with MinValue 200 and MaxValue 400, and the change stays on this
						// object for later calls.
						bool isOwnedGoldEnhance = IABController.Instance.IsOwningPackage("tinyarmy.pack.constant25gold");

						if (isOwnedGoldEnhance == true)
						{
							foreach (ChestContent chestContent in ChestContents)
							{
								if (chestContent.ProductID == "tinyarmy.pack.constant25gold")
								{
									chestContent.ProductID = "RandomGold";
									chestContent.Type = RewardType.Gold;
									chestContent.MinValue = 200;
									chestContent.MaxValue = 400;
								}
							}
						}
						break;
					}
				case ChestType.ChestXp:
					{
						// Same rewrite for the XP pack, which also becomes the RandomGold gold
						// entry.
						bool isOwnedXpEnhance = IABController.Instance.IsOwningPackage("tinyarmy.pack.constant25xp");

						if (isOwnedXpEnhance == true)
						{
							foreach (ChestContent chestContent in ChestContents)
							{
								if (chestContent.ProductID == "tinyarmy.pack.constant25xp")
								{
									chestContent.ProductID = "RandomGold";
									chestContent.Type = RewardType.Gold;
									chestContent.MinValue = 200;
									chestContent.MaxValue = 400;
								}
							}
						}
						break;
					}
				case ChestType.ChestPowerUp:
				case ChestType.ChestAd:
					break;
				default:
					DebugController.Log(ChestType + " not integrated!");
					break;
			}
		}
	}

	[System.Serializable]
	public class ChestContent
	{
		public RewardType Type;
		public string Name = string.Empty;
		public string ProductID = string.Empty;
		public int Probability;
		public int MinValue;
		public int MaxValue;
		public int RndValue;

		public bool IsCurrency()
		{
			return Type == RewardType.Globes || Type == RewardType.Gold || Type == RewardType.Rubies;
		}

		/// <summary>
		/// Name and RndValue keep their defaults, so a cloned currency content has RndValue 0 and
		/// GiveContentToPlayer rolls its amount on first use.
		/// </summary>
		public ChestContent Clone()
		{
			ChestContent contentData = new ChestContent
			{
				ProductID = ProductID,
				Type = Type,
				Probability = Probability,
				MinValue = MinValue,
				MaxValue = MaxValue,
			};
			return contentData;
		}

		public void SetRandomValue()
		{
			// Unity's integer Range excludes the maximum: MinValue 200 and MaxValue 400 give 200
			// to 399, and equal bounds give that value.
			RndValue = UnityEngine.Random.Range(MinValue, MaxValue);
		}

		public void SetRandomValue(int randomValue)
		{
			RndValue = randomValue;
		}



		public void GiveContentToPlayer()
		{
			switch (Type)
			{
				case RewardType.Gold:
				case RewardType.Rubies:
				case RewardType.Globes:
					// Zero means no amount has been rolled yet, so one is rolled before the reward
					// is paid.
					if (RndValue == 0)
						SetRandomValue();

					Player.Instance.AddReward(new Reward(Type, RndValue, string.Empty));
					break;
				case RewardType.Potion:
				{
					int potionId = -1;
					// If ProductID is not a number, TryParse sets potionId to 0, not -1.
					int.TryParse(ProductID, out potionId);
					BuffController.Instance.AddPotionToInventory(potionId, 1);
					break;
				}
				case RewardType.IabItem:
					IABController.Instance.AddGift(ProductID, true);
					break;
				case RewardType.Skill:
				{
					int skillId;
					int.TryParse(ProductID, out skillId);
					SkillCardController.Instance.AddSkillCardToInventory(skillId, 1, false);
					break;
				}
				default:
					Debug.Log(Type + " not integrated!");
					break;
			}
		}

		public static ChestContent ParseJson(JSONObject jsonData)
		{
			ChestContent content = new ChestContent();
			jsonData.GetField(out content.Name, "name", string.Empty);
			jsonData.GetField(out content.ProductID, "ProductID", string.Empty);
			int rewardType = -1;
			// A missing RewardType gives -1, which is cast directly to RewardType; the other
			// missing numbers default to 1.
			jsonData.GetField(out rewardType, "RewardType", -1);
			content.Type = (RewardType)rewardType;
			jsonData.GetField(out content.Probability, "Probability", 1);
			jsonData.GetField(out content.MinValue, "MinValue", 1);
			jsonData.GetField(out content.MaxValue, "MaxValue", 1);
			jsonData.GetField(out content.RndValue, "RndValue", 1);
			return content;
		}
	}
}
