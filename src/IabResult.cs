/*
 * Builds the content record of an in-app purchase from a billing item. The product id is copied
 * and the category is looked up from it. The free-text description is parsed into amounts and id
 * lists by ExtractContentFromDescription, which calls ExtractItemInfoFromDescription once per
 * content kind. GetLocalizedContentList then turns the non-zero amounts, and the potion and hero
 * ids that resolve, into display strings grouped by kind. The parameterless constructor leaves
 * every amount at zero and every list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalraRia.Inapp_Billing;

[Serializable]
public class IabResult
{
    /// <summary>The product's identifier.</summary>
    public string ProductId;
    /// <summary>The category of the IAB content.</summary>
    public Enums.IABCategory IabCategory;
    /// <summary>How much gold this IAB contains.</summary>
    public int Gold;
    /// <summary>How much rubies this IAB contains.</summary>
    public int Rubies;
    /// <summary>How much legions this IAB contains.</summary>
    public int Legions;
    /// <summary>How much legionlimit this IAB contains.</summary>
    public int LegionLimit;
    /// <summary>How much XP this IAB contains.</summary>
    public int XP;
    /// <summary>The potions this IAB contains.</summary>
    public List<int> Potions = new List<int>();
    /// <summary>The hero ids this IAB contains.</summary>
    public List<int> HeroIds = new List<int>();
    /// <summary>The packs ids this IAB contains.</summary>
    public List<string> Packs = new List<string>();
    /// <summary>Whether this IAB contains removing ads.</summary>
    public bool AdFree;

    #region Constructors
    /// <summary>
    /// Creates an <see cref="IabResult"/> from an <see cref="IABItem"/>.
    /// </summary>
    /// <param name="iabItem">The fully initialized <see cref="IABItem"/>.</param>
    public IabResult(IABItem iabItem)
    {
        ProductId = iabItem.ProductID;
        // The category comes from the product id alone, not from the parsed description.
        IabCategory = IABController.GetProductIDCategory(iabItem.ProductID);
        // Fills Gold, Rubies, Legions, LegionLimit, XP, Potions, HeroIds and Packs; any kind the
        // description lacks keeps its default of zero or an empty list.
        ExtractContentFromDescription(iabItem.Description);
	    AdFree = iabItem.AdFree;
    }
    /// <summary>
    /// When serializing the IabResult, the constructor is needed.
    /// </summary>
    public IabResult()
    {
    }

    #endregion

    /// <summary>
    /// Returns a localized version of the content.
    /// </summary>
    /// <returns>The localized version as a list of strings.</returns>
    public Dictionary<string, List<string>> GetLocalizedContentList()
    {
        // Each kind gets a key only when it has content, so callers must check for a key before
        // reading it; Packs and AdFree never appear here.
        Dictionary<string, List<string>> lookup = new Dictionary<string, List<string>>();

        if (Rubies > 0)
        {
            lookup.Add("Rubies", new List<string>(){Rubies + " " + Helpers.GetLocalizedString("RewardType.Rubies")});
        }
        if (Gold > 0)
        {
            lookup.Add("Gold", new List<string>(){Gold + " " + Helpers.GetLocalizedString("RewardType.Gold")});
        }
        if (Legions > 0)
        {
            lookup.Add("Legions", new List<string>(){Legions + " " + Helpers.GetLocalizedString("Shop.Legion")});
        }
	    if (LegionLimit > 0)
	    {
		    // The limit is shown as a bonus with a leading plus, e.g. LegionLimit 5 gives "+5 "
		    // followed by the localized title.
		    lookup.Add("LegionLimit", new List<string>() { "+" + LegionLimit + " " + Helpers.GetLocalizedString("tinyarmy.legionlimit.5.Title") });
	    }
        if (XP > 0)
        {
            // XP is labelled with a fixed suffix rather than a localized string.
            lookup.Add("XP", new List<string>() { XP + " XP" });
        }
        if (Potions.Count > 0)
        {
            List<string> potionStrings = new List<string>();
            foreach (int potionID in Potions)
            {
                // Without a BuffController no potion can be resolved, yet the Buffs key is still
                // added below with an empty list.
                if (BuffController.Instance != null)
                {
                    Buff buff = BuffController.Instance.GetBuffByID(potionID);
                    // Ids that resolve to no buff are dropped silently, so the shown list can be
                    // shorter than Potions.
                    if (buff == null)
                        continue;

                    // e.g. a buff with Usages 3 is shown as "3x " plus its localized title.
                    potionStrings.Add(buff.Usages + "x " + Helpers.GetLocalizedString(buff.Title));
                }
            }
            lookup.Add("Buffs", potionStrings);
        }
        if (HeroIds.Count > 0)
        {
            List<string> heroStrings = new List<string>();
            foreach (int heroID in HeroIds)
            {
                if (Player.Instance != null)
                {
                    // Heroes are looked up among the player's nation heroes; unknown ids are
                    // skipped just like unknown potions.
                    Hero hero = Player.Instance.GetNationHeroByID(heroID);
                    if (hero == null)
                        continue;
                        
                    heroStrings.Add(Helpers.GetLocalizedString(hero.NameKey));
                }
            }
            lookup.Add("Heroes", heroStrings);
        }
        return lookup;
    }

    public override string ToString()
    {
        string finalOutput = string.Empty;
        finalOutput += "IabResult\n";
        finalOutput += " - ProductId: " + ProductId + "\n";
        finalOutput += " - IabCategory: " + IabCategory + "\n";
        finalOutput += " - Gold: " + Gold + "\n";
        finalOutput += " - Rubies: " + Rubies + "\n";
        finalOutput += " - Legions: " + Legions + "\n";
        finalOutput += " - LegionLimit: " + LegionLimit + "\n";
        finalOutput += " - XP: " + XP + "\n";
        finalOutput += " - Potions: " + Potions.ToArray() + "\n";
        finalOutput += " - HeroIds: " + HeroIds.ToArray() + "\n";
        finalOutput += " - Packs: " + Packs.ToArray() + "\n";
        return finalOutput;
    }

    /// <summary>
    /// Parses every content kind from the same description string, one full tokenizing pass per
    /// kind.
    /// </summary>
    private void ExtractContentFromDescription(string description)
    {
        // For single amounts only the first match counts, e.g. "10 Gold, 20 Gold" sets Gold to 10.
        List<string> goldContent = ExtractItemInfoFromDescription(description, "Gold");
        // A value that is not a whole number makes TryParse write zero into the field, e.g. "ten
        // Gold" gives Gold 0.
        if (goldContent.Count > 0)
            int.TryParse(goldContent[0], out Gold);

        List<string> rubiesContent = ExtractItemInfoFromDescription(description, "Rubies");
        if (rubiesContent.Count > 0)
            int.TryParse(rubiesContent[0], out Rubies);

        List<string> legionsContent = ExtractItemInfoFromDescription(description, "Legions");
        if (legionsContent.Count > 0)
            int.TryParse(legionsContent[0], out Legions);

	    // The key is matched case-sensitively, so the description must spell it "Legionlimit", not
	    // with the field's capitalisation.
	    List<string> legionsLimitContent = ExtractItemInfoFromDescription(description, "Legionlimit");
        if (legionsLimitContent.Count > 0)
            int.TryParse(legionsLimitContent[0], out LegionLimit);

        List<string> xpContent = ExtractItemInfoFromDescription(description, "XP");
        if (xpContent.Count > 0)
            int.TryParse(xpContent[0], out XP);

        // Repeated kinds collect every value, e.g. "2 Potion, 5 Potion" yields ids 2 and 5; values
        // that do not parse as integers are skipped.
        List<string> potionContent = ExtractItemInfoFromDescription(description, "Potion");
        if (potionContent.Count > 0)
        {
            foreach (string pString in potionContent)
            {
                int buffID;
                if (int.TryParse(pString, out buffID))
                    Potions.Add(buffID);
            }
        }

        List<string> heroContent = ExtractItemInfoFromDescription(description, "Hero");
        if (heroContent.Count > 0)
        {
            foreach (string hId in heroContent)
            {
                int buffID;
                if (int.TryParse(hId, out buffID))
                    HeroIds.Add(buffID);
            }
        }

        // Pack values are kept as raw strings without parsing, so whatever token precedes "Pack"
        // is added.
        List<string> packContent = ExtractItemInfoFromDescription(description, "Pack");
        if (packContent.Count > 0)
        {
            foreach (string packString in packContent)
            {
                Packs.Add(packString);
            }
        }
    }

    /// <summary>
    /// Extract the given item from a given description. Expecting the structure '1234 Rubies, 12 XP, 2 Potion'.
    /// </summary>
    /// <param name="description">Your whole description string.</param>
    /// <param name="type">The type of item we want to extract.</param>
    private static List<string> ExtractItemInfoFromDescription(string description, string type)
    {
        // Splitting on both separators leaves an empty token after each comma, e.g. "1234 Rubies,
        // 12 XP" becomes ["1234", "Rubies", "", "12", "XP"].
        string[] splittedString = description.Split(new [] { " ", "," }, StringSplitOptions.None);
        List<string> output = new List<string>();

        if (splittedString.Length < 1)
        {
            DebugController.LogWarning("Unable to extract '" + type + "' from description '" + description +
                "'! use ''<amout> <infoTyp>'' and separate with comma!");
            return output;
        }

        // Exits early when no token equals the type exactly; a type followed by other punctuation,
        // such as "XP.", is not found.
        if (!splittedString.Contains(type))
            return output;

        for (int i = 0; i < splittedString.Length; i++)
        {
            // Whole-token, case-sensitive match; the value is always the token directly before it.
            if (splittedString[i].Equals(type))
            {
                int iter = i - 1;
                // A type at the very start of the description has no token before it and yields
                // nothing.
                if (iter <= -1)
                    continue;

                string stringValue = splittedString[iter];

                // Values keep description order, so index 0 is the first occurrence that callers
                // read for single amounts.
                output.Add(stringValue);
            }
        }
        return output;
    }
}
