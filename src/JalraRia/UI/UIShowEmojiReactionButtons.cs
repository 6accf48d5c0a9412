using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// The row of emoji buttons a player can react with (on the killed-by screen). A pick is
    /// raised through OnEmojiSelected for the army to send; unless the row stays open it hides
    /// after one pick.
    /// </summary>
    public class UIShowEmojiReactionButtons : MonoBehaviour
    {
        public delegate void OnEmojiSelectedHandler(int emojiId);

        public static event OnEmojiSelectedHandler OnEmojiSelected;

        [SerializeField] private GameObject buttonsContainer;

        private bool stayOpen;

        /// <summary>
        /// Shows the buttons; stayOpen keeps them after a pick.
        /// </summary>
        public void Init(bool stayOpen)
        {
            this.stayOpen = stayOpen;
            if (buttonsContainer != null)
            {
                buttonsContainer.SetActive(true);
            }
        }

        /// <summary>
        /// Button action: react with the emoji.
        /// </summary>
        public void ActionSelectEmoji(int emojiId)
        {
            if (OnEmojiSelected != null)
            {
                OnEmojiSelected(emojiId);
            }

            if (!stayOpen && buttonsContainer != null)
            {
                buttonsContainer.SetActive(false);
            }
        }
    }
}
