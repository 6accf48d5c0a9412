/*
 * Drives a sword swing effect on the object's local Y axis, scaled by star level. Init shows the
 * sword objects and sets a resting yaw, PlayAnimation tweens a swing and a return, and Stop hides
 * them again. Star level 3 swings the widest and longest.
 */
using DG.Tweening;
using UnityEngine;

public class ActiveSkillSwordFx : MonoBehaviour
{
    [SerializeField] private SpriteRenderer swordTail45Sprite;
    [SerializeField] private SpriteRenderer swordTail90Sprite;
    [SerializeField] private SpriteRenderer swordTail180Sprite;

    [SerializeField] private GameObject swordTrailObject;
    [SerializeField] private GameObject swordSpriteObject;
    [SerializeField] private GameObject swordGhostFxObject;

    public void Init(int starLevel)
    {
        swordTrailObject.SetActive(true);
        swordSpriteObject.SetActive(true);
        swordGhostFxObject.SetActive(true);

        var angle = Vector3.zero;
        // Levels other than 1, 2 and 3 leave the yaw at 0.
        switch (starLevel)
        {
            case 1:
                angle.y = 110;
                break;
            case 2:
                angle.y = 140;
                break;
            case 3:
                angle.y = 180;
                break;
        }

        transform.localEulerAngles = angle;
    }

    public void Stop()
    {
        swordTrailObject.SetActive(false);
        swordSpriteObject.SetActive(false);
        swordGhostFxObject.SetActive(false);
    }

    public void PlayAnimation(int starLevel)
    {
        // These defaults also serve any level other than 2 or 3.
        int startAngle = 110;
        int endAngle = 70;
        float animationTime = 0.4f;
        if (starLevel == 2)
        {
            startAngle = 140;
            endAngle = 40;
            animationTime = 0.6f;
        }
        if (starLevel == 3)
        {
            startAngle = 180;
            endAngle = 0;
            animationTime = 0.75f;
        }

        // The swing takes half the animation time. For star 2 it goes from 140 to 40 degrees in
        // 0.3 seconds.
        transform.DOLocalRotate(new Vector3(0f, endAngle, 0f), animationTime/2)
            .SetEase(Ease.InOutQuint)
            .ChangeStartValue(new Vector3(0f, startAngle, 0f));
        // The return starts after twice the animation time and lasts three times as long. For star
        // 2 it waits 1.2 seconds, then turns back to 140 degrees over 1.8 seconds.
        transform.DOLocalRotate(new Vector3(0f, startAngle, 0f), animationTime*3).SetDelay(animationTime*2)
            .SetEase(Ease.InOutSine);
    } 

    private SpriteRenderer GetSwordTrailSpriteRenderer(int starLevel)
    {
        // Maps star 3 to the 180 trail, star 2 to the 90 trail, and every other level to the 45
        // trail.
        if (starLevel == 3)
        {
            return swordTail180Sprite.GetComponent<SpriteRenderer>();
        }
        if (starLevel == 2)
        {
            return swordTail90Sprite.GetComponent<SpriteRenderer>();
        }
        return swordTail45Sprite.GetComponent<SpriteRenderer>();
    }
}
