namespace JalraRia.UI {
public class EmojiReactionSwarmIndicator : UnityEngine.MonoBehaviour { }
}
