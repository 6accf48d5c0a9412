// Stand-in for the app store's billing service: there is no store here, so every purchase answers unpaid
// (cancelled by the store) and a restore finds no earlier purchases. Tests alone can make the next purchase
// paid, through TestNextPurchasePaid, and the next restore return products, through TestRestoredProductIds.
using System;
using System.Collections.Generic;

namespace Billing
{
    public enum PurchaseState
    {
        Purchased,
        Cancelled,
    }

    public class PurchaseResult
    {
        public PurchaseResult(string productId, PurchaseState state, DateTime purchaseTime)
        {
            ProductId = productId;
            State = state;
            PurchaseTime = purchaseTime;
        }

        public string ProductId { get; private set; }
        public PurchaseState State { get; private set; }
        public DateTime PurchaseTime { get; private set; }
        public bool IsPaid { get { return State == PurchaseState.Purchased; } }
    }

    public static class BillingService
    {
        // Test-only: the next Purchase is paid. Used up by that purchase.
        public static bool TestNextPurchasePaid;

        // Test-only: the product ids the next restore finds bought. Used up by that restore.
        public static List<string> TestRestoredProductIds;

        public static void Purchase(string productId, Action<PurchaseResult> callback)
        {
            PurchaseState state = TestNextPurchasePaid ? PurchaseState.Purchased : PurchaseState.Cancelled;
            TestNextPurchasePaid = false;
            if (callback != null)
                callback(new PurchaseResult(productId, state, DateTime.UtcNow));
        }

        // Answers the non-consumable products this account bought earlier.
        public static void RestorePurchases(Action<List<string>> callback)
        {
            List<string> restored = TestRestoredProductIds ?? new List<string>();
            TestRestoredProductIds = null;
            if (callback != null)
                callback(new List<string>(restored));
        }
    }
}
