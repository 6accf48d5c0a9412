/*
 * Holds the editable data for a daily offer: its price and currency, the reward type and amount it
 * grants, and product and display fields.
 */
using DG.Tweening;
using JalraRia.ActiveSkills;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.Inapp_Billing
{
	public class DailyOffer : ScriptableObject
	{
		public string ProductName;
		public DailyOfferType OfferType;
		public string ProductID;
		public Enums.IabItemTag BadgeTag;
		public string Url;

		public RewardType CurrencyType = RewardType.Rubies;
		public int Price = 25;
		public RewardType RewardType = RewardType.Gold;
		public int RewardValue = 25;
	}
}
