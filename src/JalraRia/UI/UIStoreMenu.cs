/*
 * Builds the store list once, in Awake. For each configured category, in list order, it fetches
 * that category's products from IABController and instantiates one entry prefab per product under
 * the grid. Hero products are reordered so unowned packs come first and owned ones last, each
 * group keeping its original order. An entry is built from the active special offer when one is
 * active and its product ID matches, and from the plain product otherwise.
 */
using System.Collections.Generic;
using JalraRia.Inapp_Billing;
using UnityEngine;

namespace JalraRia.UI
{
    public class UIStoreMenu : MonoBehaviour
    {
        [SerializeField] private GameObject goStoreEntryPref;

        [SerializeField] private GameObject goGrid;

        /// <summary>
        /// The order of this list sets the order of the category sections in the grid.
        /// </summary>
        [SerializeField] private List<Enums.IABCategory> displayIabCategories;

        private void Awake()
        {
            InitStore();
        }

        private void InitStore()
        {
            foreach (var iabCategory in displayIabCategories)
            {
                var inAppProductListOfIabCategory = IABController.Instance.GetInAppProductListOfIabCategory(iabCategory);

                // Show owned available heroes at the end of the store list.
                if (iabCategory == Enums.IABCategory.Heroes)
                {
                    // Ownership is read once per item, so both passes agree. Example: [A owned, B,
                    // C owned] becomes [B, A, C].
                    var ownedIABs = new bool[inAppProductListOfIabCategory.Count];
                    for (var n = 0; n < inAppProductListOfIabCategory.Count; n++)
                    {
                        ownedIABs[n] = inAppProductListOfIabCategory[n].IsOwningContent();
                    }

                    var newOrder = new List<IABItem>(inAppProductListOfIabCategory.Count);

                    for (var pass = 0; pass < 2; pass++)
                    {
                        for (var i = 0; i < inAppProductListOfIabCategory.Count; i++)
                        {
                            if (pass == 0)
                            {
                                if (!ownedIABs[i])
                                {
                                    newOrder.Add(inAppProductListOfIabCategory[i]);
                                }
                            }
                            else
                            {
                                if (ownedIABs[i])
                                {
                                    newOrder.Add(inAppProductListOfIabCategory[i]);
                                }
                            }
                        }
                    }

                    inAppProductListOfIabCategory = newOrder;
                }

                foreach (var iabItem in inAppProductListOfIabCategory)
                {
                    CreateStoreEntry(iabItem);
                }
            }
        }

        private void CreateStoreEntry(IABItem iabItem)
        {
            // Created at the origin with the menu's rotation, then reparented, with local position
            // and scale reset so the grid decides its placement.
            var storeEntryObject = Instantiate(goStoreEntryPref, Vector3.zero, gameObject.transform.rotation);
            if (storeEntryObject == null)
            {
                Debug.LogError("Instantiate Product failed!");
                return;
            }

            // The prefab must carry a UIStoreEntry, since the result is used without a null check.
            var uiStoreEntry = storeEntryObject.GetComponent<UIStoreEntry>();

            // Initialize store entry with special offer parameter.
            if (SpecialOfferController.IsSpecialOfferActive)
            {
                // A matching entry goes through the SpecialOffer overload, which may apply a
                // currency override and make the card a promo.
                if (SpecialOfferController.ActiveSpecialOffer.GetProductId().Equals(iabItem.ProductID))
                {
                    uiStoreEntry.InitProduct(SpecialOfferController.ActiveSpecialOffer);
                }
                else
                {
                    uiStoreEntry.InitProduct(iabItem);
                }
            }
            else
            {
                uiStoreEntry.InitProduct(iabItem);
            }

            storeEntryObject.transform.SetParent(goGrid.transform);
            storeEntryObject.transform.localPosition = Vector3.zero;
            storeEntryObject.transform.localScale = Vector3.one;
        }
    }
}
