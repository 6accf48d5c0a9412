public class EnvironmentController : UnityEngine.MonoBehaviour { }
