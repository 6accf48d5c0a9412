using System;
using UnityEngine;

namespace JalraRia.Inapp_Billing
{
    /// <summary>
    /// One product of the in-app catalogue. Currency says how it is paid: "Rubies"/"Ruby", "Gold"
    /// (in-game currencies, Price is the amount), "Video" (a rewarded video), "Offerwall", or any
    /// other name for real money through the store (LocalizedPriceString is then the shown price).
    /// Description lists the content as IabResult reads it, e.g. "480 Rubies, 2 XP".
    /// </summary>
    [Serializable]
    public class IABItem
    {
        public string ProductID = string.Empty;
        public Enums.IABCategory IabCategory;
        public string Title = string.Empty;
        public string Description = string.Empty;
        public string Currency = string.Empty;
        public int Price;
        public string LocalizedPriceString = string.Empty;
        /// <summary>
        /// The kind of product: "consumable" or "non-consumable" (a store product), "Exchange"
        /// (bought with the game's currency), "Video", "AppOfTheDay".
        /// </summary>
        public string Type = string.Empty;
        public Enums.IabItemTag Tag;
        /// <summary>
        /// The amount the tag badge names, e.g. 20 for "+20% more".
        /// </summary>
        public int Bonus;
        public bool AdFree;
        public Sprite ShopIcon;

        /// <summary>
        /// Whether the player already owns what this item sells for good: the heroes of a hero pack,
        /// or a package. Consumable content (currencies, potions) is never owned.
        /// </summary>
        public bool IsOwningContent()
        {
            return IABController.Instance != null && IABController.Instance.IsOwningContent(this);
        }

        /// <summary>
        /// An item of the catalogue file; the icon is loaded from Resources by the "ShopIcon" path.
        /// </summary>
        public static IABItem Parse(JSONObject json)
        {
            IABItem item = new IABItem();
            json.GetField(out item.ProductID, "ProductID", string.Empty);
            json.GetField(out item.Title, "Title", string.Empty);
            json.GetField(out item.Description, "Description", string.Empty);
            json.GetField(out item.Currency, "Currency", string.Empty);
            json.GetField(out item.Price, "Price", 0);
            json.GetField(out item.LocalizedPriceString, "LocalizedPriceString", string.Empty);
            json.GetField(out item.Type, "Type", string.Empty);
            json.GetField(out item.Bonus, "Bonus", 0);
            json.GetField(out item.AdFree, "AdFree", false);

            string category;
            json.GetField(out category, "IabCategory", string.Empty);
            Enum.TryParse(category, out item.IabCategory);

            string tag;
            json.GetField(out tag, "Tag", string.Empty);
            Enum.TryParse(tag, out item.Tag);

            string icon;
            if (json.GetField(out icon, "ShopIcon") && !string.IsNullOrEmpty(icon))
            {
                item.ShopIcon = Resources.Load<Sprite>(icon);
            }
            return item;
        }

        public override string ToString()
        {
            return "IABItem " + ProductID + " (" + IabCategory + ", " + Price + " " + Currency + ")";
        }
    }
}
