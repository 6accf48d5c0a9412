/*
 * Marks a page's state by enabling exactly one of two images: the open image when isOpen is true,
 * the closed image otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI {
	public class UIPageIndicator : MonoBehaviour {
        [SerializeField]
        private Image ImageOpen;
        [SerializeField]
        private Image ImageClosed;

        public void SetOpenState(bool isOpen) {
            ImageOpen.enabled = isOpen;
            ImageClosed.enabled = !isOpen;
        }
    }
}
