namespace JalraRia
{
    /// <summary>
    /// The player's gold as the new screens read it: the gold of the player's current nation, with
    /// its change event passed on. Spending checks the balance first and logs the currency sink.
    /// </summary>
    public static class CurrencyGold
    {
        public delegate void OnPlayerGoldChangedHandler(int gold, bool increase);

        /// <summary>
        /// The new balance, and whether it went up.
        /// </summary>
        public static event OnPlayerGoldChangedHandler OnPlayerGoldChanged;

        static CurrencyGold()
        {
            global::Nation.OnPlayerGoldChanged += HandleOnNationGoldChanged;
        }

        private static global::Nation CurrentNation
        {
            get { return Player.Instance != null ? Player.Instance.CurrentNation : null; }
        }

        public static int Gold
        {
            get { return CurrentNation != null ? (int)CurrentNation.Gold : 0; }
        }

        public static bool HasEnoughGold(int amount)
        {
            return CurrentNation != null && CurrentNation.HasEnoughGold(amount);
        }

        /// <summary>
        /// Takes the gold only when the player has enough; returns whether it was taken.
        /// </summary>
        public static bool RemoveGold(int amount, SinkType sinkType)
        {
            if (amount < 0 || !HasEnoughGold(amount))
            {
                return false;
            }

            CurrentNation.RemoveGold(amount);
            if (AnalyticsController.Instance != null)
            {
                AnalyticsController.Instance.LogCurrencySink(RewardType.Gold, amount, sinkType);
            }
            return true;
        }

        private static void HandleOnNationGoldChanged(int gold, bool increase)
        {
            if (OnPlayerGoldChanged != null)
            {
                OnPlayerGoldChanged(gold, increase);
            }
        }
    }
}
