namespace JalraRia.LiveMission {
public class LiveMission : UnityEngine.MonoBehaviour { }
}
