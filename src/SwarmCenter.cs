/*
 * Sizes a swarm's collider and effect objects from a radius and reports the new radius through a
 * static event keyed by the parent swarm's id; it also stores a group id and pins itself at a
 * fixed local offset when enabled.
 */
using UnityEngine;

public class SwarmCenter : MonoBehaviour
{
	/// <summary>
	/// Raised when a swarm's collider is resized, with the swarm's id and its new radius, so the
	/// attack colliders around the swarm follow its size.
	/// </summary>
	public delegate void OnUpdateSwarmColliderSizeHandler(int swarmId, float colliderSize);
	public static event OnUpdateSwarmColliderSizeHandler OnUpdateSwarmColliderSize;

	[SerializeField] GameObject colliderSize;
	[SerializeField] GameObject fxSize;
	[SerializeField] GameObject sphereCollider;

	int groupId;
	bool isPlayer;


	public void UpdateColliderSize (float radius)
	{		
		// The radius is floored at 0.1. The effect copies the full uniform scale, while the
		// collider keeps a height of 1, so radius 2 gives effect (2,2,2) and collider (2,1,2).
		colliderSize.transform.localScale = Vector3.one * Mathf.Max(0.1f, radius);
		fxSize.transform.localScale = colliderSize.transform.localScale;
		colliderSize.transform.localScale = new Vector3 (colliderSize.transform.localScale.x, 1.0f, colliderSize.transform.localScale.z);

		SwarmController swarmController = transform.parent != null ? transform.parent.GetComponent<SwarmController>() : null;
		if (OnUpdateSwarmColliderSize != null && swarmController != null)
		{
			// The event fires only when it has listeners and the parent has a SwarmController.
			OnUpdateSwarmColliderSize(swarmController.GetSwarmId(), colliderSize.transform.localScale.x);
		}
	}

	public int GetGroupID ()
	{
		return groupId;
	}

	public void SetGroupID (int id)
	{
		groupId = id;
	}

	public float GetSwarmRadius()
	{
		// Returns the x scale, which is the clamped radius set in UpdateColliderSize.
		return colliderSize.transform.localScale.x;
	}

    public bool IsPlayerSwarm()
    {
        return  transform.parent.GetComponent<SwarmController>().IsPlayerSwarm();
    }

    void OnEnable ()
	{
		transform.localPosition = new Vector3 (0f, 0f, 0.65f);
	}
}
