/*
 * Sizes, rotates and tints a UI Image that marks the ground under a swarm target; Awake caches the
 * RectTransform and Image that the public setters then change.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwarmBottomTarget : MonoBehaviour
{
    [SerializeField]
    Sprite bottomCircleSprite = null;

    RectTransform rectTransform;
    Image bottomImage;
    float newDimension;

    Vector3 newRotation;

    public void SetSwarmBottomSprite(float circleLength)
    {
        bottomImage.sprite = bottomCircleSprite;
        // The side length is circleLength × (14 − √(circleLength / 2)); for example circleLength 8
        // gives 8 × (14 − 2) = 96.
        SetSwarmBottomDimension(circleLength * (14 - Mathf.Sqrt(circleLength / 2)));
    }

    public void SetSwarmBottomRotation(Vector3 targetRotation)
    {
        newRotation.x = 90;
        newRotation.y = 0;
        newRotation.z = 360 - (targetRotation.y + 180);
        transform.localEulerAngles = newRotation;
    }

    public void SetSwarmBottomColor(Color color)
    {
        bottomImage.color = color;
    }

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        bottomImage = GetComponent<Image>();
    }

    void SetSwarmBottomDimension(float newDimension)
    {
        // Both axes get the same size, so the circle stays square.
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newDimension);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newDimension);
    }
}
