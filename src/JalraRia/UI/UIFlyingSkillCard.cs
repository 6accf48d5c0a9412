/*
 * Animates a skill card flying along a curved path from one world position to another while it
 * grows to 1.5 times its size and shrinks back, then destroys the card.
 * PlayFlyingSkillCardAnimation starts the move and scale tweens together. When the move tween
 * completes, its callback kills both tweens and destroys the game object, so each card lives for
 * exactly one flight.
 */
using UnityEngine;
using DG.Tweening;

namespace JalraRia.UI
{
    public class UIFlyingSkillCard : UISkillCard
    {
        Tweener flyingSkillCardMoveTweener;
        Tweener flyingSkillCardScaleTweener;

        float scaleDuration = 0.0f;

        public void PlayFlyingSkillCardAnimation(Vector3 startPosition, Vector3 endPosition, float flyingSkillCardMoveAnimationDuration, float flyingSkillCardScaleAnimationDuration)
        {
            transform.position = startPosition;
            transform.localScale = Vector3.one;
            // Zeroes the local z after the world position is applied, so the card starts flat in
            // its parent's plane.
            Vector3 currentLocalPosition = transform.localPosition;
            currentLocalPosition.z = 0.0f;
            transform.localPosition = currentLocalPosition;

            Vector3 flightDirection = (endPosition - startPosition).normalized;

            Vector3 midPoint = startPosition + flightDirection * (endPosition - startPosition).magnitude * 0.5f;
            // Rotating the flight direction 90 degrees about z gives a perpendicular offset of 15
            // units; flying along +x (1,0,0) gives (0,15,0), so the path bulges upward.
            Vector3 curveOffset = Quaternion.Euler(new Vector3(0, 0, 90)) * flightDirection * 15;
            Vector3 bumpPoint = midPoint + curveOffset;

            Vector3[] flyingPath = new Vector3[]
            {
                startPosition,
                bumpPoint,
                endPosition
            };

            scaleDuration = flyingSkillCardScaleAnimationDuration;

            flyingSkillCardMoveTweener = transform.DOPath(flyingPath, flyingSkillCardMoveAnimationDuration, PathType.CatmullRom, PathMode.Full3D, 10).OnComplete(OnFlyingSkillCardMoveTweenerComplete);
            // Runs for half the move duration and yoyos twice, so the card grows during the first
            // half of the flight and shrinks back during the second.
            flyingSkillCardScaleTweener = transform.DOScale(Vector3.one * 1.5f, flyingSkillCardMoveAnimationDuration / 2.0f).SetLoops(2, LoopType.Yoyo);
        }

        void OnFlyingSkillCardMoveTweenerComplete()
        {
            flyingSkillCardMoveTweener.Kill();
            flyingSkillCardScaleTweener.Kill();

            Destroy(gameObject);
        }
    }
}
