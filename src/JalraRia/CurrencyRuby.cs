namespace JalraRia
{
    /// <summary>
    /// The player's rubies as the new screens read them: the rubies the player holds (shared by
    /// all nations), with their change event passed on.
    /// </summary>
    public static class CurrencyRuby
    {
        public delegate void OnPlayerRubiesChangedHandler(int rubies, bool increase);

        /// <summary>
        /// The new balance, and whether it went up.
        /// </summary>
        public static event OnPlayerRubiesChangedHandler OnPlayerRubiesChanged;

        static CurrencyRuby()
        {
            Player.OnPlayerRubiesChanged += HandleOnPlayerRubiesChanged;
        }

        public static int Rubies
        {
            get { return Player.Instance != null ? (int)Player.Instance.Rubies : 0; }
        }

        public static bool HasEnoughRubies(int amount)
        {
            return Player.Instance != null && Player.Instance.HasEnoughRubies(amount);
        }

        /// <summary>
        /// Takes the rubies and logs the sink; callers check HasEnoughRubies first.
        /// </summary>
        public static void RemoveRubies(int amount, SinkType sinkType)
        {
            if (Player.Instance != null)
            {
                Player.Instance.RemoveRubies(amount, sinkType);
            }
        }

        private static void HandleOnPlayerRubiesChanged(int rubies, bool increase)
        {
            if (OnPlayerRubiesChanged != null)
            {
                OnPlayerRubiesChanged(rubies, increase);
            }
        }
    }
}
