namespace JalraRia {
public class Level : UnityEngine.MonoBehaviour { }
}
