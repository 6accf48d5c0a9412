namespace JalraRia.ConquerObject {
public class PowerUp : UnityEngine.MonoBehaviour { }
}
