/*
 * Holds the SwarmController that this collider object belongs to.
 */
using UnityEngine;

public class CollectSwarmCollider : MonoBehaviour
{
	public SwarmController CurrentSwarmController;
}
