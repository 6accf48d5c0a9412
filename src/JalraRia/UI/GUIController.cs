namespace JalraRia.UI
{
    /// <summary>
    /// The in-battle UI switchboard as the JalraRia.UI code names it: the one global GUIController
    /// (Instance, OnGamePanelOpenClose), with OnShowInGameUI in the form this code listens to, which
    /// tells whether the game UI comes back after a respawn.
    /// </summary>
    public static class GUIController
    {
        public delegate void OnShowInGameUIHandler(bool afterRespawn);

        public static event OnShowInGameUIHandler OnShowInGameUI;

        public static event global::GUIController.OnGamePanelOpenCloseHandler OnGamePanelOpenClose
        {
            add { global::GUIController.OnGamePanelOpenClose += value; }
            remove { global::GUIController.OnGamePanelOpenClose -= value; }
        }

        public static global::GUIController Instance
        {
            get { return global::GUIController.Instance; }
        }

        /// <summary>
        /// Called by the global GUIController each time it shows the game UI.
        /// </summary>
        internal static void RaiseShowInGameUI(bool afterRespawn)
        {
            if (OnShowInGameUI != null)
            {
                OnShowInGameUI(afterRespawn);
            }
        }
    }
}
