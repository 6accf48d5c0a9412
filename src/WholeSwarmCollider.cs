/*
 * Links a collider object to its SwarmController, tags it "Swarm" on enable, and reports whether
 * its Renderer is visible to any camera.
 */
using UnityEngine;

public class WholeSwarmCollider : MonoBehaviour
{
    public SwarmController CurrentSwarmController;

    private new Renderer renderer;

    public bool IsVisible()
    {
        return renderer.isVisible;
    }

    private void OnEnable()
    {
        tag = "Swarm";

        renderer = GetComponent<Renderer>();
    }
}
