public class BuffEffect : UnityEngine.MonoBehaviour { }
