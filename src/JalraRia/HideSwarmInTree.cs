/*
 * Lets swarms hide in a tree. The trigger collider is only active while the tree is on screen. A
 * swarm entering it registers this tree's Id with its SwarmController, and leaving it unregisters.
 * HideTree and ShowTree shake the parent object and can also tween the sprite alpha through
 * FadeInOutTree. The controllers seen in the trigger are kept in swarmControllers, so going off
 * screen can unregister the tree from all of them at once.
 */
using System.Collections.Generic;
using DG.Tweening;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia
{
	public class HideSwarmInTree : MonoBehaviour
	{
		/// <summary>
		/// Counter shared by all instances; each Awake takes the current value as its Id and then
		/// increments it, so Ids follow creation order.
		/// </summary>
		public static int IdCnt=0;

		[SerializeField] private SphereCollider sphereCollider = null;

		[SerializeField] private Rigidbody rigidbody = null;

		private List<SwarmController> swarmControllers = new List<SwarmController>();

		private int Id;

		private bool isVisible = false;

		private SpriteRenderer spriteRenderer;
		private Color tempColor;

		private Tweener tweener;

		/// <summary>
		/// Unity runs Awake before OnEnable, so spriteRenderer is already assigned here; tempColor
		/// keeps the sprite's RGB for FadeInOutTree, which changes only alpha.
		/// </summary>
		private void OnEnable()
		{
			tempColor = spriteRenderer.color;
		}

		private void OnDisable()
		{
			if (tweener != null)
				tweener.Kill();
		}

		public void HideTree(bool fadeOutTree)
		{
			if (isVisible == false)
				return;

			iTween.ShakeRotation(gameObject.transform.parent.gameObject, iTween.Hash("delay", 0.2f, "amount", new Vector3(0, 0, Random.Range(0.5f, 2f)), "time", Random.Range(0.5f, 1f)));

			if (fadeOutTree == true)
			{
				tweener = DOTween.To(FadeInOutTree, spriteRenderer.color.a, 0, 0.25f);
			}
		}

		public void ShowTree(bool fadeOutTree)
		{
			// Off screen the tree skips the shake and the tween and is made fully opaque at once.
			if (isVisible == false)
			{
				if (spriteRenderer != null )
					spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
				return;
			}
			
			iTween.ShakeRotation(gameObject.transform.parent.gameObject, iTween.Hash("delay", 0.2f, "amount", new Vector3(0, 0, Random.Range(0.5f, 2f)), "time", Random.Range(0.5f, 1f)));

			if (fadeOutTree == true)
			{
				tweener = DOTween.To(FadeInOutTree, spriteRenderer.color.a, 1, 0.25f);
			}
		}

		void FadeInOutTree(float alpha)
		{
			// Maps the tweened value onto alpha 0.2 to 1, so the tree never fades fully out: 0
			// gives 0.2, 0.5 gives 0.6 and 1 gives 1.
			tempColor.a = Mathf.Lerp(0.2f, 1f, alpha);
			spriteRenderer.color = tempColor;
		}

		private void Awake( )
		{
			Id = IdCnt;
			IdCnt++;
			
			// Collisions stay off until OnBecameVisible, and the trigger radius is widened by 4
			// units over its serialized value.
			this.rigidbody.detectCollisions = false;
			this.sphereCollider.enabled = false;
			this.sphereCollider.radius += 4f;

			spriteRenderer = gameObject.transform.parent.gameObject.GetComponentInChildren<SpriteRenderer>( );

		}

		private void OnTriggerEnter( Collider collider )
		{
			// Ignore all layers other than "WholeSwarm".
			if ( collider.gameObject.layer != LayerMask.NameToLayer( "WholeSwarm" ) )
			{
				return;
			}

			WholeSwarmCollider wholeSwarmCollider = collider.gameObject.GetComponent<WholeSwarmCollider>( );
			if(wholeSwarmCollider == null)
				return;

			
			swarmControllers.Add( wholeSwarmCollider.CurrentSwarmController );

			wholeSwarmCollider.CurrentSwarmController.AddHideInThisTree(Id, this);
		}

		private void OnTriggerExit( Collider collider )
		{
			// Ignore all layers other than "WholeSwarm".
			if ( collider.gameObject.layer != LayerMask.NameToLayer( "WholeSwarm" ) )
			{
				return;
			}

			WholeSwarmCollider wholeSwarmCollider = collider.gameObject.GetComponent<WholeSwarmCollider>( );
			if (wholeSwarmCollider == null)
				return;
			
			swarmControllers.Remove( wholeSwarmCollider.CurrentSwarmController );

			wholeSwarmCollider.CurrentSwarmController.RemoveHideInThisTree(Id, this);
		}

		private void OnBecameVisible()
		{
			this.isVisible = true;
			this.sphereCollider.enabled = true;
			rigidbody.detectCollisions = true;
		}

		private void OnBecameInvisible()
		{
			this.isVisible = false;
			this.sphereCollider.enabled = false;
			rigidbody.detectCollisions = false;

			RemoveHideInThisTree();
		}

		/// <summary>
		/// Unregisters the tree from each recorded controller, skipping null entries, then empties
		/// the list.
		/// </summary>
		private void RemoveHideInThisTree()
		{
			for (int i = 0; i < swarmControllers.Count; i++)
			{
				if (swarmControllers[i] != null)
					swarmControllers[i].RemoveHideInThisTree(Id, this);
			}

			swarmControllers.Clear();
		}
	}
}
