namespace JalraRia.ConquerObject {
public class MercenaryCamp : UnityEngine.MonoBehaviour { }
}
