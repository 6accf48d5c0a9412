/*
 * Lets swarms hide in a tree while the tree is on screen. A trigger sphere, enlarged by 4 in Awake
 * and enabled only while the sprite is visible, registers each entering WholeSwarm collider's
 * SwarmController under this tree's Id and unregisters it on exit. HideTree and ShowTree shake the
 * parent object and can tween the sprite's alpha. Leaving the screen unregisters every tracked
 * swarm.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class HideSwarmInTree : MonoBehaviour
{
    /// <summary>
    /// Shared counter that gives each instance its own Id in Awake.
    /// </summary>
    public static int IdCnt;

    [SerializeField]
    private SphereCollider sphereCollider;
    [SerializeField]
    private Rigidbody rigidbody;
    private int Id;
    private bool isVisible;
    private SpriteRenderer spriteRenderer;
    private Color tempColor;
    private Tweener tweener;
    private List<SwarmController> swarmControllers = new List<SwarmController>();

    private void OnEnable() {
        // Awake runs before OnEnable, so spriteRenderer is already found here.
        tempColor = spriteRenderer.color;
    }
    
    private void OnDisable() {
        if(tweener != null) tweener.Kill();
    }

    public void HideTree(bool fadeOutTree) {
        if(!isVisible) return;
        
        iTween.ShakeRotation(gameObject.transform.parent.gameObject, iTween.Hash("delay", 0.2f,"amount", new Vector3(0, 0, UnityEngine.Random.Range(0.5f, 2f)), "time", UnityEngine.Random.Range(0.5f, 1f)));
        // The tween runs from the current alpha to 0, and FadeInOutTree maps 0 to an alpha of 0.2,
        // so the tree stays faintly visible.
        if(fadeOutTree) tweener = DOTween.To(FadeInOutTree, spriteRenderer.color.a, 0f, .25f);
    }

    public void ShowTree(bool fadeOutTree) {
        // An offscreen tree skips the shake and snaps straight back to full alpha.
        if (!isVisible) {
            if (spriteRenderer != null) {
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
            }

            return;
        }

        iTween.ShakeRotation(gameObject.transform.parent.gameObject, iTween.Hash("delay", 0.2f,"amount", new Vector3(0, 0, UnityEngine.Random.Range(0.5f, 2f)), "time", UnityEngine.Random.Range(0.5f, 1f)));
        if(fadeOutTree) tweener = DOTween.To(FadeInOutTree, spriteRenderer.color.a, 1f, .25f);
    }

    private void FadeInOutTree(float alpha) {
        // Maps the tween value from 0..1 onto 0.2..1. For example, ShowTree starting at alpha 0.2
        // first yields Lerp(0.2, 1, 0.2) = 0.36.
        tempColor.a = Mathf.Lerp(0.2f, 1f, alpha);
        spriteRenderer.color = tempColor;
    }

    private void Awake() {
        Id = IdCnt++;
        rigidbody.detectCollisions = false;
        sphereCollider.enabled = false;
        // Triggering and collision stay off until OnBecameVisible turns them on.
        sphereCollider.radius = sphereCollider.radius + 4;
        spriteRenderer = gameObject.transform.parent.gameObject.GetComponentInChildren<SpriteRenderer>();
    }

    private void OnTriggerEnter(Collider collider) {
        if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm")) return;
        var swarmCollider = collider.gameObject.GetComponent<WholeSwarmCollider>();
        if(swarmCollider == null) return;
        swarmControllers.Add(swarmCollider.CurrentSwarmController);
        swarmCollider.CurrentSwarmController.AddHideInThisTree(Id, this);
    }

    private void OnTriggerExit(Collider collider) {
        if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm")) return;
        var swarmCollider = collider.gameObject.GetComponent<WholeSwarmCollider>();
        if(swarmCollider == null) return;
        swarmControllers.Remove(swarmCollider.CurrentSwarmController);
        swarmCollider.CurrentSwarmController.RemoveHideInThisTree(Id, this);
    }

    private void OnBecameVisible()
    {
        isVisible = true;
        sphereCollider.enabled = true;
        rigidbody.detectCollisions = true;
    }

    private void OnBecameInvisible()
    {
        isVisible = false;
        sphereCollider.enabled = false;
        rigidbody.detectCollisions = false;
        // The exit trigger does not fire once the collider is disabled, so each tracked swarm is
        // unregistered here directly.
        RemoveHideInThisTree();
    }

    private void RemoveHideInThisTree() {
        for (int i = 0; i < swarmControllers.Count; i++) {
            if(swarmControllers[i] != null)
                swarmControllers[i].RemoveHideInThisTree(Id, this);
        }
        swarmControllers.Clear();
    }
}
