using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// The welcome panel a league screen shows once per season phase: closing it marks the phase's
    /// welcome as seen, so the screen doesn't show it again.
    /// </summary>
    public class UIWelcomeModule : MonoBehaviour
    {
        [SerializeField]
        private Phase phase;

        public void ActionClose()
        {
            LeagueController.SetWelcomeModulSeenState(phase, true);
            gameObject.SetActive(false);
        }
    }
}
