/*
 * Category filter button in the in-app shop. All enabled buttons listen to one static event; a
 * click tells the shop the category, raises the event so every button repaints as selected or
 * unselected, and logs an analytics event. Setup assigns the category and sets the localized
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiShopCategoryFilterButton : MonoBehaviour
{
	[SerializeField] private Text TextButtonName;
	[SerializeField] private Image ImageButton;
	[SerializeField] private Outline textOutline;
	[SerializeField] private Sprite spriteUnselected;
	[SerializeField] private Sprite spriteSelected;

	private Enums.IabShopType filterCategory;
	private Button me;

	public delegate void FilterButtonSelectedHandler(Enums.IabShopType filterCategory);
	public static event FilterButtonSelectedHandler OnFilterButtonSelected;

	private void Awake()
	{
		// Requires a Button on the same object; OnEnable uses it directly.
		me = GetComponent<Button>();
	}

	public void OnEnable()
	{
		// Event and click listeners are added here and removed in OnDisable, so disabled buttons
		// neither repaint nor double-register.
		OnFilterButtonSelected += HandleOnFilterButtonSelected;
		me.onClick.AddListener(OnClick);
	}

	public void OnDisable()
	{
		OnFilterButtonSelected -= HandleOnFilterButtonSelected;
		me.onClick.RemoveListener(OnClick);
	}

	public void Setup(Enums.IabShopType filter, bool selected)
	{
		filterCategory = filter;
		if (selected)
		{
			// Setup paints only this button as selected and does not raise the event, so other
			// buttons keep their current look.
			HandleOnFilterButtonSelected(filter);
		}

		TextButtonName.text = I2.Loc.ScriptLocalization.Get("InappShopFilter." + filter.ToString());
	}

	private void HandleOnFilterButtonSelected(Enums.IabShopType filter)
	{
		if (filter == filterCategory)
		{
			ImageButton.sprite = spriteSelected;
			TextButtonName.color = Color.white;
			textOutline.enabled = true;
		}
		else
		{
			ImageButton.sprite = spriteUnselected;
			// Unselected buttons use a fixed dark brown text with no outline.
			TextButtonName.color = new Color32(64, 44, 26, 255);
			textOutline.enabled = false;
		}
	}

	private void OnClick()
	{
		GuiIabShop.Instance.ActionCategoryFilterButtonClicked(filterCategory);
		if (OnFilterButtonSelected != null)
		{
			// The clicked button also receives this event and paints itself as selected.
			OnFilterButtonSelected.Invoke(filterCategory);
		}
		AnalyticsController.Instance.LogEvent("ShopAction", "Action", "Filter_" + filterCategory, true);
	}
}
