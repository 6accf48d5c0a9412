/*
 * Defines a chest offer asset and the weighted rewards it can contain. Before the contents are
 * listed or drawn, CheckAndReplacePermaItem rewrites, in place, any entry for a permanent package
 * the player already owns into a plain gold reward. A drawn ChestContent then gets its amount from
 * SetRandomValue, or from RndValue in JSON, and GiveContentToPlayer pays it out to the player,
 * legion, buff or purchase controller according to its reward type.
 */
using UnityEngine;
using System.Collections.Generic;
using ArabicSupport;
using JalraRia;

public class ChestOffer : ScriptableObject
{
    public ChestType ChestType;
    public Color ChestColor;

    public string ProductID = string.Empty;
    public List<ChestContent> ChestContents = new List<ChestContent>();
    public RewardType CurrencyType = RewardType.Rubies;
    public int Price = 25;

    /// <summary>
    /// Each content is cloned into the new list, so in-place rewrites by CheckAndReplacePermaItem
    /// on the copy leave this asset's entries untouched.
    /// </summary>
    public ChestOffer Clone(){
        var newOffer = ScriptableObject.CreateInstance<ChestOffer>();
        newOffer.ProductID = ProductID;
        newOffer.ChestType = ChestType;
        newOffer.ChestContents = new List<ChestContent>();

        foreach (var item in ChestContents){
            newOffer.ChestContents.Add(item.Clone());
        }

        newOffer.CurrencyType = CurrencyType;
        newOffer.Price = Price;
        newOffer.ChestColor = ChestColor;

        return newOffer;
    }

    public List<ChestContent> GetPossibleChestContents() {
        CheckAndReplacePermaItem();
        return ChestContents;
    }

    /// <summary>
    /// Each entry's list index is the item and its Probability is the weight. The returned object
    /// is the live list entry, not a copy.
    /// </summary>
    public ChestContent GetRandomChestContent() {
        CheckAndReplacePermaItem();
        var weightItems = new WeightedRandom.WeightedRandomItem<int>[ChestContents.Count];

        for (int i = 0; i < ChestContents.Count; i++) {
            weightItems[i] = new WeightedRandom.WeightedRandomItem<int>(i, ChestContents[i].Probability);
        }

        var random = new WeightedRandom.WeightedRandom<int>(weightItems);
        var index = random.Next();
        return ChestContents[index];
    }


    /// <summary>
    /// Nothing changes when there is no IABController instance. Matching entries get a new
    /// ProductID, so a later call no longer matches them and each entry is rewritten at most once.
    /// </summary>
    private void CheckAndReplacePermaItem() {
        if(IABController.Instance == null) return;

        switch (ChestType) {
            // If the player owns the permanent gold package, its chest entry becomes a gold reward
            // with range 200 to 400. The XP case below does the same for the XP package, also
            // turning it into gold.
            case ChestType.ChestGold:
                bool gold200 = IABController.Instance.IsOwningPackage("tinyarmy.pack.constant25gold");
                if (gold200) {
                    foreach (var content in ChestContents) {
                        if (content.ProductID == "tinyarmy.pack.constant25gold") {
                            content.ProductID = "RandomGold";
                            content.Type = RewardType.Gold;
                            content.MinValue = 200;
                            content.MaxValue = 400;
                        }
                    }
                }

                break;
            case ChestType.ChestXp:
                bool xp200 = IABController.Instance.IsOwningPackage("tinyarmy.pack.constant25xp");
                if (xp200) {
                    foreach (var content in ChestContents) {
                        if (content.ProductID == "tinyarmy.pack.constant25xp") {
                            content.ProductID = "RandomGold";
                            content.Type = RewardType.Gold;
                            content.MinValue = 200;
                            content.MaxValue = 400;
                        }
                    }
                }

                break;
            case ChestType.ChestPowerUp:
                break;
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

    /// <summary>
    /// Copies the type, product ID, probability and value range. RndValue is left for
    /// SetRandomValue to fill.
    /// </summary>
    public ChestContent Clone(){
        var newCont = new ChestContent();
        newCont.ProductID = ProductID;
        newCont.Type = Type;
        newCont.Probability = Probability;
        newCont.MinValue = MinValue;
        newCont.MaxValue = MaxValue;
        return newCont;
    }

    public void SetRandomValue() {
        // Unity's integer Random.Range excludes the maximum, so MinValue 200 and MaxValue 400 give
        // 200 to 399. Equal bounds return MinValue.
        RndValue = Random.Range(MinValue, MaxValue);
    }

    /// <summary>
    /// Gold, rubies and legion pay out RndValue, so it must be set first through SetRandomValue or
    /// ParseJson. Potions and purchase items are identified by ProductID.
    /// </summary>
    public void GiveContentToPlayer() {
        switch (Type) {
            case RewardType.Gold:
                Player.Instance.AddReward(new Reward(Type, RndValue));
                break;
            case RewardType.Rubies:
                Player.Instance.AddReward(new Reward(Type, RndValue));
                break;
            case RewardType.Legion:
                LegionController.Instance.AddLegion(RndValue);
				break;
			case RewardType.Potion:
				int id = -1; 
				// ProductID must hold the potion's numeric id. TryParse sets id to 0 when the text
				// does not parse.
				int.TryParse(ProductID, out id); 
				BuffController.Instance.AddPotionToInventory(id, 1);
                break;
            case RewardType.IabItem:
                IABController.Instance.AddGift(ProductID);
                break;
            default:
                Debug.Log(Type + " not integrated!");
                break;
        }
    }

    #region JSON

    /// <summary>
    /// Missing fields fall back to empty strings, to 1 for the numeric fields and to -1 for
    /// RewardType, which is cast straight to the enum without a range check.
    /// </summary>
    public static ChestContent ParseJson(JSONObject jsonData) {
        var content = new ChestContent();
        jsonData.GetField(out content.Name, "name", string.Empty);
        jsonData.GetField(out content.ProductID, "ProductID", string.Empty);

        int type = -1;
        jsonData.GetField(out type, "RewardType", -1);
        content.Type = (RewardType)type;

        jsonData.GetField(out content.Probability, "Probability", 1);
        jsonData.GetField(out content.MinValue, "MinValue", 1);
        jsonData.GetField(out content.MaxValue, "MaxValue", 1);
        jsonData.GetField(out content.RndValue, "RndValue", 1);

        return content;
    }

    #endregion
}
