public class FXPool : UnityEngine.MonoBehaviour { }
