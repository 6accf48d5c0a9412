/*
 * Maps a boid count to a strength level and shows the matching sprite on a UI Image. A level
 * change either swaps the sprite at once or fires an Animator trigger. In the animated case, the
 * new sprite waits in targetSprite until SetSwarmStrengthSprite applies it and clears the pending
 * flag. While a change is pending, calls with no change type are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

//Class controls the sprite which displays the swarm's strength.
public class SwarmStrength : MonoBehaviour
{
    [SerializeField]
    private Sprite[] swarmStrengthSprites;

    [SerializeField]
    private Image swarmStrengthImage;

    /// <summary>
    /// Shows the previous level's sprite while the level-down animation plays.
    /// </summary>
    [SerializeField]
    private Image oldSwarmStrengthImage;

    [SerializeField]
    private Animator swarmStrengthAnimator;

    private Sprite targetSprite;

    /// <summary>
    /// True from a SetSwarmStrength call until the target sprite is applied; reset in OnEnable.
    /// </summary>
    private bool isChangeSprite;

    public enum SwarmStrengthChangeType
    {
        LevelUp = 0,
        LevelDown = 1,
        None = 2
    }

    public void SetSwarmStrength(int boidCount, int oldBoidCount, SwarmStrengthChangeType swarmStrengthChangeType = SwarmStrengthChangeType.None)
    {
        // A plain update arriving mid-animation would overwrite targetSprite, so it is dropped.
        if (swarmStrengthChangeType == SwarmStrengthChangeType.None && isChangeSprite)
        {
            return;
        }

        isChangeSprite = true;
        targetSprite = GetSwarmStrengthSprite(boidCount);

        switch (swarmStrengthChangeType)
        {
            case SwarmStrengthChangeType.LevelUp:
                // Without an initialized Animator, the trigger cannot play, so the sprite is
                // applied directly.
                if (swarmStrengthAnimator.isInitialized)
                {
                    swarmStrengthAnimator.SetTrigger("StartLevelUp");
                }
                else
                {
                    SetSwarmStrengthSprite();
                }
                break;

            case SwarmStrengthChangeType.LevelDown:
                if (swarmStrengthAnimator.isInitialized)
                {
                    oldSwarmStrengthImage.sprite = GetSwarmStrengthSprite(oldBoidCount);
                    swarmStrengthAnimator.SetTrigger("StartLevelDown");
                }
                else
                {
                    SetSwarmStrengthSprite();
                }
                break;

            case SwarmStrengthChangeType.None:
                SetSwarmStrengthSprite();
                break;
            default:
                break;
        }
    }

    public void SetSwarmStrengthSprite()
    {
        if (swarmStrengthImage != null)
        {
            swarmStrengthImage.sprite = targetSprite;
        }

        isChangeSprite = false;
    }

    public int GetSwarmStrength(int boidCount)
    {
        int maxSwarmCount = Balancing.Instance.MaxCollectableBoids.Count;

        // Scans the thresholds from the top; level i means the count exceeds threshold i-1.
        // Example: with thresholds {5, 10, 20}, a count of 12 gives 2, and a count of 5 gives 0.
        for (int i = maxSwarmCount - 1; i > 0; --i)
        {
            if (boidCount > Balancing.Instance.MaxCollectableBoids[i - 1])
            {
                return i;
            }
        }

        return 0;
    }

    void OnEnable()
    {
        isChangeSprite = false;
        if (transform.parent != null)
        {
            Canvas canvas = transform.parent.GetComponent<Canvas>();
            if (canvas)
            {
                // Points the parent Canvas at the main camera.
                canvas.worldCamera = Camera.main;
            }
        }
    }

    private Sprite GetSwarmStrengthSprite(int boidCount)
    {
        int swarmStrength = GetSwarmStrength(boidCount);
        // Levels beyond the sprite array fall back to the first sprite.
        if (swarmStrength < swarmStrengthSprites.Length)
        {
            return swarmStrengthSprites[swarmStrength];
        }
        return swarmStrengthSprites[0];
    }
}
