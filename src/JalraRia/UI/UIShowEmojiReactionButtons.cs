namespace JalraRia.UI {
public class UIShowEmojiReactionButtons : UnityEngine.MonoBehaviour { }
}
