namespace JalraRia.ActiveSkills {
public class ActiveSkill : UnityEngine.MonoBehaviour { }
}
