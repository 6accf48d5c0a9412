namespace JalraRia.LiveMission {
public class LiveMissionData : UnityEngine.MonoBehaviour { }
}
