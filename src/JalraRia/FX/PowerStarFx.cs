namespace JalraRia.FX {
public class PowerStarFx : UnityEngine.MonoBehaviour { }
}
