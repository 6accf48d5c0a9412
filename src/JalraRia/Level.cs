namespace JalraRia
{
    /// <summary>
    /// The player's level as the new screens read it: level, XP and progress are those of the
    /// player's current nation (which gains the XP of rewards), with their events passed on. The
    /// nation's level stops at its max level and never starts over, so the prestige level stays 1.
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

        // The nation's level-ups since its last progress event, which follows them.
        private static int levelUps;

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
            get { return 1; }
        }

        public static int GetRequiredXp()
        {
            return CurrentNation != null ? CurrentNation.GetRequiredXp() : 0;
        }

        public static float GetLevelProgress()
        {
            return CurrentNation != null ? CurrentNation.GetLevelProgress() : 0f;
        }

        private static void HandleOnNationLevelUp(int level)
        {
            levelUps++;
            if (OnLevelUp != null)
            {
                OnLevelUp(level);
            }
        }

        private static void HandleOnNationProgressChanged(float progress, bool levelUp)
        {
            int gained = levelUp ? levelUps : 0;
            levelUps = 0;
            if (OnProgressChanged != null)
            {
                OnProgressChanged(progress, gained);
            }
        }
    }
}
