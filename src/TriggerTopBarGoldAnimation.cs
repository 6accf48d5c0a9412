/*
 * Plays Animator triggers in response to Nation's gold events. StartGet fires when gold increases
 * while the object is active, and StartNotEnough fires when OnPlayerHasEnoughGold is raised.
 * Handlers are attached only while the component is enabled.
 */
using UnityEngine;

public class TriggerTopBarGoldAnimation : MonoBehaviour 
{
	private Animator currentAnimator;

	private void Awake()
	{
		currentAnimator = GetComponent<Animator>();
	}

	private void OnEnable()
	{
		Nation.OnPlayerGoldChanged += HandleOnPlayerGoldChanged;
		Nation.OnPlayerHasEnoughGold += HandleOnPlayerHasEnoughGold;
	}

	private void OnDisable()
	{
		Nation.OnPlayerGoldChanged -= HandleOnPlayerGoldChanged;
		Nation.OnPlayerHasEnoughGold -= HandleOnPlayerHasEnoughGold;
	}

	private void HandleOnPlayerHasEnoughGold()
	{
		if (currentAnimator != null)
		{
			currentAnimator.SetTrigger("StartNotEnough");
		}
	}

	private void HandleOnPlayerGoldChanged(int gold, bool increase)
	{
		if(currentAnimator != null && increase && gameObject.activeInHierarchy)
		{		
			currentAnimator.SetTrigger("StartGet");			
		}
	}
}
