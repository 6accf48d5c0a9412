/*
 * Flip-book animation of a sprite renderer driven by a coroutine. The base idle frames loop, and
 * at the end of each base loop there is a one-in-four chance to play one randomly chosen special
 * sequence once before the base loop resumes. StartAnimate restarts the coroutine, while
 * StopAnimate and OnDisable halt it. The frame counters are fields, so they carry over between
 * restarts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SingleBoidIdleAnimation : MonoBehaviour {
    public SpriteRenderer BoidSpriteRenderer;
    [SerializeField]
    private Sprite[] idleSprites;
    [SerializeField]
    private Sprite[] idleTappingSprites;
    [SerializeField]
    private Sprite[] idlePunchSprites;
    [SerializeField]
    private Sprite[] idleMuscleSprites;
    [SerializeField]
    private Sprite[] idleGorillaSprites;
    [SerializeField]
    private Sprite[] idleHuHaaSprites;
    private int currentFrame;
    private int prevFrame;
    private Sprite[] frames;
    /// <summary>
    /// Held so StopAnimate can stop exactly this coroutine instance.
    /// </summary>
    private IEnumerator animateTask;
    /// <summary>
    /// True while a special sequence plays; its completed pass switches back to the base frames.
    /// </summary>
    private bool isPlayingIdleAnimation;
    private bool isAnimationCircleFinished;

    /// <summary>
    /// resets to the defaultsprite
    /// </summary>
    public void StartAnimate()
    {
        // Stopping first keeps two coroutines from advancing the same frame counter.
        StopAnimate();
        isAnimationCircleFinished = false;
        frames = idleSprites;

        animateTask = Animate();
        StartCoroutine(animateTask);
    }

    public void StopAnimate()
    {
        if (animateTask != null) {
            StopCoroutine(animateTask);
        }
    }

    private void OnDisable()
    {
        StopAnimate();
    }

    //play animations
    private IEnumerator Animate()
    {
        while (true) {
            // Roughly 13 frames per second (1 / 0.0762 ≈ 13.1).
            yield return new WaitForSeconds(0.0762f);

            // Wrapping past the last index marks one full pass. Example: with 8 frames, index 8
            // wraps to 0.
            if (currentFrame > frames.Length - 1) {
                currentFrame = 0;
                //circle was completed
                isAnimationCircleFinished = true;
            }

            // The sprite is assigned only when the index differs from the last one drawn.
            if (currentFrame != prevFrame) {
                BoidSpriteRenderer.sprite = frames[currentFrame];
                prevFrame = currentFrame;
            }

            currentFrame++;

            //if we finished a full animation circle...
            if (isAnimationCircleFinished) {
                isAnimationCircleFinished = false;
                if (isPlayingIdleAnimation) {
                    isPlayingIdleAnimation = false;
                    frames = idleSprites;
                }
                else {
                    // Integer Random.Range excludes the maximum, giving 0 to 3, and only 0 starts
                    // a special sequence, a 1 in 4 chance.
                    int isPlayIdleAnimation = Random.Range(0, 4);

                    if (isPlayIdleAnimation == 0) {
                        //..select a new random idle animation
                        isPlayingIdleAnimation = true;
                        // Picks 0 to 4, and cases 2 and 4 both choose the muscle frames, giving
                        // them 2 in 5 odds and the other sequences 1 in 5 each.
                        int idleAnimation = Random.Range(0, 5);
                        switch (idleAnimation) {
                            case 0:
                                //tapping
                                frames = idleTappingSprites;
                                break;

                            case 1:
                                //punching
                                frames = idlePunchSprites;
                                break;

                            case 2:
                                //muscle
                                frames = idleMuscleSprites;
                                break;

                            case 3:
                                //gorilla
                                frames = idleGorillaSprites;
                                break;

                            case 4:
                                //muscle
                                frames = idleMuscleSprites;
                                break;
                        }
                    }
                }
            }
        }
    }
}
