public class GameController : UnityEngine.MonoBehaviour { }
