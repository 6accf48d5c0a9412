namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// The hero's teleport as an active skill: the skill buttons follow its aim mode through
    /// these events.
    /// </summary>
    public class ActiveHeroSkillTeleport : ActiveSkill
    {
        #region Events
        public delegate void OnZoomOutCameraForTeleporterHandler(int zoomFactor);
        public delegate void OnZoomInCameraForTeleportHandler();

        /// <summary>
        /// Raised for the local player's army only: aim mode started.
        /// </summary>
        public static event OnZoomOutCameraForTeleporterHandler OnZoomOutCameraForTeleporter;

        /// <summary>
        /// Raised for the local player's army only: aim mode ended (aborted or teleported).
        /// </summary>
        public static event OnZoomInCameraForTeleportHandler OnZoomInCameraForTeleport;
        #endregion
    }
}
