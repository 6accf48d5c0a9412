namespace JalraRia.ConquerObject {
public class RuneStone : UnityEngine.MonoBehaviour { }
}
