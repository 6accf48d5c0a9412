/*
 * Exposes a public method that makes the linked SwarmStrength apply its pending target sprite.
 */
using UnityEngine;

public class SwarmLevelAnimator : MonoBehaviour {

    [SerializeField]
    private SwarmStrength swarmStrength;

    public void SetTargetSprite()
    {
        swarmStrength.SetSwarmStrengthSprite();
    }
}
