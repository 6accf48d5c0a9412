/*
 * Offers three paid options to keep a battle going after defeat. Each option sets a price and
 * currency, writes them onto the continue button and highlights its own button. The first option,
 * 200 gold, is chosen again every time the panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiGameDefeatedPanel : MonoBehaviour
{
	[SerializeField]
	private Sprite IconRuby;

	[SerializeField]
	private Sprite IconGold;

	[SerializeField]
	private Sprite IconButtonNormal;

	[SerializeField]
	private Sprite IconButtonSelected;

	[SerializeField]
	private GameObject[] LegionButtons;

	[SerializeField]
	private Text payGoldAmountLegionOneText;

	[SerializeField]
	private Text payRubbyAmountLegionTwoText;

	[SerializeField]
	private Text payRubbyAmountLegionThreeText;

	[SerializeField]
	private Text payAmountContinueButtonText;

	[SerializeField]
	private Image payCurrencyContinueButtonImage;

	/// <summary>
	/// Amount and currency of the current choice, for example 4 and "Ruby" after option two.
	/// </summary>
	private int currencyAmountToContinue;

	private string currencyType;

	private void OnEnable()
	{
		ActionLegionOneSelected();
	}

	public void ActionLegionOneSelected()
	{
		currencyAmountToContinue = 200;
		currencyType = "Gold";
		payAmountContinueButtonText.text = currencyAmountToContinue.ToString();
		payCurrencyContinueButtonImage.sprite = IconGold;
		SetButtonHighlighted(0);
	}

	public void ActionLegionTwoSelected()
	{
		currencyAmountToContinue = 4;
		currencyType = "Ruby";
		payAmountContinueButtonText.text = currencyAmountToContinue.ToString();
		payCurrencyContinueButtonImage.sprite = IconRuby;
		SetButtonHighlighted(1);
	}

	public void ActionLegionThreeSelected()
	{
		currencyAmountToContinue = 12;
		currencyType = "Ruby";
		payAmountContinueButtonText.text = currencyAmountToContinue.ToString();
		payCurrencyContinueButtonImage.sprite = IconRuby;
		SetButtonHighlighted(2);
	}

	/// <summary>
	/// The index follows the order of LegionButtons, and each entry needs an Image component. For
	/// index 1, element 1 gets the selected sprite and the others the normal one; an index outside
	/// the array leaves all of them normal.
	/// </summary>
	private void SetButtonHighlighted(int buttonIndex)
	{
		for (int i = 0; i < LegionButtons.Length; i++)
		{
			if (i == buttonIndex)
			{
				LegionButtons[i].GetComponent<Image>().sprite = IconButtonSelected;
			}
			else
			{
				LegionButtons[i].GetComponent<Image>().sprite = IconButtonNormal;
			}
		}
	}

	public void ActionLeaveBattle()
	{
	}

	public void ActionContinueBattle()
	{
	}
}
