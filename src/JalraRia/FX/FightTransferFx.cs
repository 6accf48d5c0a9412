namespace JalraRia.FX {
public class FightTransferFx : UnityEngine.MonoBehaviour { }
}
