public class Buff : UnityEngine.MonoBehaviour { }
