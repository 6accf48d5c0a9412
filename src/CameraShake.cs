public class CameraShake : UnityEngine.MonoBehaviour { }
