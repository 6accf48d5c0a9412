/*
 * Styles one shop filter tab and broadcasts its clicks. Every enabled button listens to the shared
 * static OnFilterButtonSelected event, so a click notifies GuiIabShop and then each button
 * restyles itself as selected or unselected by comparing the broadcast filter with its own.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class GuiShopFilterButton : MonoBehaviour
{

    [SerializeField] private Text TextButtonName;
    [SerializeField] private Image ImageButton;
    [SerializeField] private Outline textOutline;

    [SerializeField] private Sprite spriteUnselected;
    [SerializeField] private Sprite spriteSelected;

    private Enums.InappShopFilter filterCategory;
    private Button me;

    public delegate void FilterButtonSelectedHandler(Enums.InappShopFilter filterCategory);
    public static event FilterButtonSelectedHandler OnFilterButtonSelected;

    void Awake()
    {
        me = GetComponent<Button>();
    }

    public void OnEnable()
    {
        // Subscribing here means disabled buttons ignore selections. The cached Button is already
        // set, because Awake runs before OnEnable.
        GuiShopFilterButton.OnFilterButtonSelected += HandleOnFilterButtonSelected;
        me.onClick.AddListener(OnClick);
    }

    public void OnDisable()
    {
        GuiShopFilterButton.OnFilterButtonSelected -= HandleOnFilterButtonSelected;
        me.onClick.RemoveListener(OnClick);
    }

    public void Setup(Enums.InappShopFilter filter, string buttonName)
    {
        this.filterCategory = filter;

        // Only the All button styles itself during setup, and only itself; the other buttons keep
        // their current look until a click is broadcast.
        if (filter == Enums.InappShopFilter.All)
        {
            HandleOnFilterButtonSelected(Enums.InappShopFilter.All);
        }

        // The localization key is built from the enum name; for example, Offers gives
        // "InappShopFilter.Offers".
        TextButtonName.text = I2.Loc.ScriptLocalization.Get("InappShopFilter." + filter);
    }

    void HandleOnFilterButtonSelected(Enums.InappShopFilter filter)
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
            TextButtonName.color = new Color32(64, 44, 26, 255);
            textOutline.enabled = false;
        }
    }

    private void OnClick()
    {
        GuiIabShop.Instance.ActionFilterButtonClicked(filterCategory);

        if (OnFilterButtonSelected != null)
            OnFilterButtonSelected(filterCategory);
    }
}
