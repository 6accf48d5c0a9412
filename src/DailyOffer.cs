/*
 * Holds the data for one daily shop offer as an asset: what is sold, its badge and link, what it
 * costs, and what it rewards.
 */
using UnityEngine;
using ArabicSupport;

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
