public class BoidPool : UnityEngine.MonoBehaviour { }
