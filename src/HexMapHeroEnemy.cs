using System.Collections;
using Gamelogic.Grids2;
using UnityEngine;

/// <summary>
/// A hero figure standing on the world hex map: it shows the model of its hero and keeps the
/// field it stands on. HexMapHero is the own player's figure.
/// </summary>
public class HexMapHeroEnemy : MonoBehaviour
{
	/// <summary>
	/// One model per hero, in hero id order from 100.
	/// </summary>
	[SerializeField]
	protected GameObject[] heroModels;

	protected GridPoint2 currentHeroPoint;

	/// <summary>
	/// Where the figure stood before it jumped into battle; it is put back there when the map is
	/// shown again. Zero while it never left.
	/// </summary>
	protected Vector3 resetHeroPosition;

	protected IEnumerator MoveToHexTaskEnumerator;

	protected void OnEnable()
	{
		if (resetHeroPosition != Vector3.zero)
		{
			transform.position = resetHeroPosition;
			resetHeroPosition = Vector3.zero;
		}
		MoveToHexTaskEnumerator = null;
	}

	/// <summary>
	/// Shows the model of the hero; a null hero or one without a model hides them all.
	/// </summary>
	protected void InitHero(Hero hero)
	{
		int heroId = hero == null ? 0 : hero.Id;
		if (heroModels == null)
		{
			return;
		}
		for (int i = 0; i < heroModels.Length; i++)
		{
			if (heroModels[i] != null)
			{
				heroModels[i].SetActive(heroId - 100 == i);
			}
		}
	}
}
