namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// The hero's lightning strike as an active skill: the skill buttons follow its aim mode
    /// through these events.
    /// </summary>
    public class ActiveHeroSkillLightningStrike : ActiveSkill
    {
        #region Events
        public delegate void OnZoomInCameraForRangeAttackHandler();
        public delegate void OnZoomOutCameraForRangeAttackHandler(bool isHeroRangeAttack, int zoomFactor);

        /// <summary>
        /// Raised for the local player's army only: aim mode ended (aborted or struck).
        /// </summary>
        public static event OnZoomInCameraForRangeAttackHandler OnZoomInCameraForRangeAttack;

        /// <summary>
        /// Raised for the local player's army only: aim mode started.
        /// </summary>
        public static event OnZoomOutCameraForRangeAttackHandler OnZoomOutCameraForRangeAttack;
        #endregion
    }
}
