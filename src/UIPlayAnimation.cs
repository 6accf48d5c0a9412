/*
 * Plays the named Animation clip whenever the object is enabled and stops it when disabled, if an
 * Animation component exists.
 */
using UnityEngine;

public class UIPlayAnimation : MonoBehaviour
{
	[SerializeField] private string animationName = "EmptySkillCard_Anim";
	
	private Animation animation;
	
	void Awake()
	{
		animation = GetComponent<Animation>();
	}
	
	private void OnEnable()
	{
		if(animation == null)
			return;
		
		animation.Play(animationName);
	}
	
	private void OnDisable()
	{
		if(animation == null)
			return;
		
		animation.Stop();
	}
}
