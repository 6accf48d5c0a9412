/*
 * Displays the winner's name in the round-finished text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiRoundFinished : MonoBehaviour
{

	[SerializeField] private Text playerWhoWonText;

	public void Init(string winnerName)
	{
		playerWhoWonText.text = winnerName;
	}
}
