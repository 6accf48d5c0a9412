public class BotData : UnityEngine.MonoBehaviour { }
