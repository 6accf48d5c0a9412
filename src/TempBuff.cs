public class TempBuff : UnityEngine.MonoBehaviour { }
