/*
 * Tints a tombstone sprite and triggers its appear animation through Init, using a distinct lose
 * animation and a camera shake when ownStone is set. The sound methods each play one fixed clip at
 * full volume.
 */
using UnityEngine;

public class Tombstone : MonoBehaviour {

    [SerializeField] private SpriteRenderer spriteRenderer;
    
    private Animator tombStoneAnimator;
    private bool isOwnStone;
    
    public void StartImpact()
    {
        // False until Init runs, so earlier impacts skip the shake.
        if (isOwnStone) {
            CameraShake.Instance.ImpactShake();
        }
    }

    public void SoliderHitsGlassSound() {
        AudioLocator.GetAudio().PlaySound(SoundId.SoldierGlassCrack, 1f);
    }

    public void SoldierSqueakSound() {
        AudioLocator.GetAudio().PlaySound(SoundId.SoldierSqueak, 1f);
    }

    public void TombstoneImpactSound() {
        AudioLocator.GetAudio().PlaySound(SoundId.Drums, 1f);
    }

    public void Init(Color targetSpriteColor, bool ownStone) {
        isOwnStone = ownStone;
        spriteRenderer.color = targetSpriteColor;
        
        tombStoneAnimator = this.GetComponent<Animator>();

        // Without an Animator the color still applies but no animation starts.
        if (tombStoneAnimator != null)
        {
            if (ownStone) {
                tombStoneAnimator.SetTrigger("StartLoseAppear");
            }
            else {
                tombStoneAnimator.SetTrigger("StartAppear");
            }
        }

    }

}
