public class ActiveBuff : UnityEngine.MonoBehaviour { }
