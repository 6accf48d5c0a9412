using CodeStage.AntiCheat.ObscuredTypes;

namespace JalraRia
{
    /// <summary>
    /// The player's level as the new screens read it: level, XP and progress are those of the
    /// player's current nation (which gains the XP of rewards), with their events passed on; the
    /// prestige level (from 1) is kept here, saved in ObscuredPrefs and read from the cloud save.
    /// </summary>
    public static class Level
    {
        public delegate void OnLevelUpHandler(int level);
        public delegate void OnProgressChangedHandler(float progress, int levelUps);

        public static event OnLevelUpHandler OnLevelUp;
        /// <summary>
        /// XP was gained: the progress to the next level (0..1) and how many levels were gained.
        /// </summary>
        public static event OnProgressChangedHandler OnProgressChanged;

        private static int prestigeLevel = -1;

        static Level()
        {
            global::Nation.OnNationLevelUp += HandleOnNationLevelUp;
            global::Nation.OnNationProgressChanged += HandleOnNationProgressChanged;
        }

        private static global::Nation CurrentNation
        {
            get { return Player.Instance != null ? Player.Instance.CurrentNation : null; }
        }

        public static int PlayerLevel
        {
            get { return CurrentNation != null ? (int)CurrentNation.Level : 1; }
        }

        public static int CurrentXp
        {
            get { return CurrentNation != null ? CurrentNation.GetCurrentXp() : 0; }
        }

        public static int PrestigeLevel
        {
            get
            {
                if (prestigeLevel < 1)
                {
                    prestigeLevel = ObscuredPrefs.GetInt("PrestigeLevel", 1);
                }
                return prestigeLevel;
            }
            private set
            {
                prestigeLevel = value < 1 ? 1 : value;
                ObscuredPrefs.SetInt("PrestigeLevel", prestigeLevel);
            }
        }

        public static int GetRequiredXp()
        {
            return CurrentNation != null ? CurrentNation.GetRequiredXp() : 0;
        }

        public static float GetLevelProgress()
        {
            return CurrentNation != null ? CurrentNation.GetLevelProgress() : 0f;
        }

        /// <summary>
        /// Takes the prestige level of a nation's cloud save, when it has one.
        /// </summary>
        public static void LoadFromCloud(JSONObject jsonNation)
        {
            if (jsonNation != null && jsonNation.HasField("PrestigeLevel"))
            {
                int prestige;
                jsonNation.GetField(out prestige, "PrestigeLevel", 1);
                PrestigeLevel = prestige;
            }
        }

        private static void HandleOnNationLevelUp(int level)
        {
            if (OnLevelUp != null)
            {
                OnLevelUp(level);
            }
        }

        private static void HandleOnNationProgressChanged(float progress, bool levelUp)
        {
            if (OnProgressChanged != null)
            {
                OnProgressChanged(progress, levelUp ? 1 : 0);
            }
        }
    }
}
