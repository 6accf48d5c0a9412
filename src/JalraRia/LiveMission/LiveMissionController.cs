namespace JalraRia.LiveMission {
public class LiveMissionController : UnityEngine.MonoBehaviour { }
}
