using CodeStage.AntiCheat.ObscuredTypes;

namespace JalraRia
{
    /// <summary>
    /// The player's globes, kept in ObscuredPrefs under "Globes" (0 until some are given).
    /// </summary>
    public static class CurrencyGlobe
    {
        public delegate void OnPlayerGlobesChangedHandler(int globes, bool increase);

        /// <summary>
        /// The new balance, and whether it went up.
        /// </summary>
        public static event OnPlayerGlobesChangedHandler OnPlayerGlobesChanged;

        public static int Globes
        {
            get { return ObscuredPrefs.GetInt("Globes", 0); }
        }

        public static bool HasEnoughGlobes(int amount)
        {
            return Globes >= amount;
        }

        public static void AddGlobes(int amount)
        {
            int globes = Globes + amount;
            ObscuredPrefs.SetInt("Globes", globes);
            if (OnPlayerGlobesChanged != null)
            {
                OnPlayerGlobesChanged(globes, true);
            }
        }
    }
}
