using UnityEngine;

/// <summary>
/// The battle camera: keeps its offset to the centre of the army group it follows, moving there
/// smoothly or at once. The tutorial can override the followed group for a while; when the
/// player's last swarm falls it closes in on that spot until the army respawns.
/// </summary>
public class CameraController : MonoBehaviour
{
    public static CameraController Instance;

    [SerializeField]
    private Vector3 offset = new Vector3(0f, 60f, -40f);

    /// <summary>
    /// Share of the offset kept when zoomed to the last swarm.
    /// </summary>
    [SerializeField]
    private float deathZoomFactor = 0.5f;

    /// <summary>
    /// How fast the camera closes the gap to its target (per second, 0..1 per frame at 60 fps).
    /// </summary>
    [SerializeField]
    private float followSpeed = 5f;

    private SwarmGroupController followSwarmTarget;
    private SwarmGroupController overrideTarget;
    private Vector3 focusPoint;
    private float zoom = 1f;

    /// <summary>
    /// The group the camera follows, the tutorial's override first.
    /// </summary>
    public SwarmGroupController FollowSwarmTarget
    {
        get { return overrideTarget != null ? overrideTarget : followSwarmTarget; }
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The player's group appeared at startPosition: the camera is put there and follows it.
    /// </summary>
    public void InitFollowSwarm(SwarmGroupController swarmGroup, Vector3 startPosition)
    {
        followSwarmTarget = swarmGroup;
        zoom = 1f;
        focusPoint = startPosition;
        transform.position = focusPoint + offset;
    }

    /// <summary>
    /// Follows the group from now on; jumpToTarget moves the camera there at once.
    /// </summary>
    public void FollowSwarm(SwarmGroupController swarmGroup, bool jumpToTarget)
    {
        followSwarmTarget = swarmGroup;
        zoom = 1f;
        if (jumpToTarget && swarmGroup != null)
        {
            focusPoint = swarmGroup.GetGroupCenter();
            transform.position = focusPoint + offset;
        }
    }

    /// <summary>
    /// Follows this group instead of the normal one until called with null.
    /// </summary>
    public void OverrideFollowSwarm(SwarmGroupController swarmGroup)
    {
        overrideTarget = swarmGroup;
    }

    /// <summary>
    /// Closes in on where the last swarm fell, until the followed group is alive again (respawned).
    /// </summary>
    public void ZoomToLastSwarm(Vector3 lastSwarmPosition)
    {
        focusPoint = lastSwarmPosition;
        zoom = deathZoomFactor;
    }

    /// <summary>
    /// A group without swarms (beaten, not yet respawned) is not followed: the camera stays.
    /// </summary>
    void LateUpdate()
    {
        SwarmGroupController target = FollowSwarmTarget;
        if (target != null && target.IsAlive())
        {
            focusPoint = target.GetGroupCenter();
            zoom = 1f;
        }

        Vector3 wanted = focusPoint + offset * zoom;
        transform.position = Vector3.Lerp(transform.position, wanted, Mathf.Clamp01(followSpeed * Time.deltaTime));
    }
}
