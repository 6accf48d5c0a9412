using UnityEngine;

//Class marks a spawn point. Its renderer is hidden when it is enabled.
public class SwarmSpawnPoint : MonoBehaviour
{

    [SerializeField]
    private ControlType currentControlType;

    [SerializeField]
    private int boidCount;

    void OnEnable()
    {
        // The marker is only for placement and is not drawn in play.
        GetComponent<Renderer>().enabled = false;
    }

    void HandleOnRestart()
    {
        
    }

    void Init()
    {
       

    }

    private void InitSwarm()
    {
        
    }

    /// <summary>
    /// TerrorGoat has the same value as Player, so the two compare equal.
    /// </summary>
    public enum ControlType
    { 
        None = 0,
        Player = 1,
        AI = 2,
        TerrorGoat = 1
    }
}
