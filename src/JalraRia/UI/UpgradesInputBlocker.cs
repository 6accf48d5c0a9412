using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// An overlay on the upgrades screens that takes all taps while a reward animation runs, so
    /// the player can't start another slot action in between.
    /// </summary>
    public class UpgradesInputBlocker : MonoBehaviour
    {
        public static UpgradesInputBlocker Instance;

        /// <summary>
        /// The overlay object; it is a child, so this component stays reachable while it is hidden.
        /// </summary>
        [SerializeField]
        private GameObject blockerObject;

        private void Awake()
        {
            Instance = this;
            SetActive(false);
        }

        public void SetActive(bool isBlocking)
        {
            if (blockerObject != null)
            {
                blockerObject.SetActive(isBlocking);
            }
        }
    }
}
