/*
 * Flies a range-attack object from its position to a target over the given time, easing in and
 * out, then destroys it locally on arrival.
 */
using UnityEngine;

public class RangeAttack : MonoBehaviour
{
	public void InitRangeAttack(Vector3 target, float time)
	{
		base.transform.LookAt(target);
		Vector3[] path = new Vector3[2]
		{
			base.transform.position,
			target
		};
		iTween.MoveTo(base.gameObject, iTween.Hash("path", path, "easetype", iTween.EaseType.easeInOutSine, "time", time, "oncomplete", "DestroyAttack", "oncompletetarget", base.gameObject));
	}

	private void DestroyAttack()
	{
		Object.Destroy(base.gameObject);
	}
}
