public class PowerUpManager : UnityEngine.MonoBehaviour { }
