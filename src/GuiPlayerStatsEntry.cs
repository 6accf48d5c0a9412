/*
 * One row of the stats table; the number uses German grouping, so 1234567 is shown as "1.234.567".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using I2.Loc;

public class GuiPlayerStatsEntry : MonoBehaviour
{

	[SerializeField]
	private Text title;

	[SerializeField]
	private Text value;

	public void Init(string text, uint number)
	{
		if (title != null)
		{
			title.text = text;
		}
		if (value != null)
		{
			value.text = number.ToString("#,0", CultureInfo.CreateSpecificCulture("de-DE"));
		}
	}
}
