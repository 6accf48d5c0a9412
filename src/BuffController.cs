public class BuffController : UnityEngine.MonoBehaviour { }
