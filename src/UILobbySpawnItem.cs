/*
 * Sets up one lobby button for a legion size and keeps a single selection highlighted across all
 * instances through a static event. InitSpawnItem stores the size and asks LegionController
 * whether to show the item as locked by nation level, unavailable, or available with its price
 * ribbon. A click raises OnLegionSelected with the size, and every enabled item, including this
 * one, updates its background and icon tint. Clicks log an analytics event unless they happen
 * during preselection.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UILobbySpawnItem : MonoBehaviour {

    public delegate void LegionSelectedHandler(int legionsize);
    public static event LegionSelectedHandler OnLegionSelected;

    [SerializeField]
    private Image imageBg;

    [SerializeField]
    private Image imageLegionIcon;

    [SerializeField]
    private GameObject goLock;

    [SerializeField]
    private Text textTitle;

    [SerializeField]
    private Text textRibbon;

    [SerializeField]
    private GameObject goLockRibbon;

    [SerializeField]
    private GameObject goPriceRibbon;

    [SerializeField]
    private Button buttonLegion;

    [SerializeField]
    private Image[] imagesToColor;

    private int legions;
    private bool isPreSelected;

    /// <summary>
    /// An editor context-menu action that fills imagesToColor with every Image on this object and
    /// its active children.
    /// </summary>
    [ContextMenu("Load all Images")]
    void GetImages()
    {
        imagesToColor = gameObject.GetComponentsInChildren<Image>();
    }

    void OnEnable()
    {
        // The event is static, so only items that are currently enabled respond to selections.
        OnLegionSelected += HandleOnLegionSelected;
        buttonLegion.onClick.AddListener(OnLegionButtonClicked);
    }

    void OnDisable()
    {
        OnLegionSelected -= HandleOnLegionSelected;
        buttonLegion.onClick.RemoveListener(OnLegionButtonClicked);
    }

    public void ActionSelectedItem()
    {
        OnLegionButtonClicked();
    }

    public void InitSpawnItem(int legion, bool preSelected)
    {
        legions = legion;
        isPreSelected = preSelected;

        // The level check comes first. If the nation level is too low, the lock ribbon shows
        // regardless of whether the size would otherwise fit.
        if (!LegionController.Instance.HasRequiredNationLevelForLegions(legions))
        {
            SetLegionButtonUnavailableCauseLevel(LegionController.Instance.GetRequiredLevelForLegions(legions),
                goLockRibbon, goPriceRibbon, textRibbon, buttonLegion);
        }
        else
        {
            SetLegionButtonAvailable(legions,
                goLockRibbon, goPriceRibbon, textRibbon, buttonLegion);
        }

        imageBg.gameObject.SetActive(preSelected);
        // Preselection simulates a click so that other items clear their highlight. isPreSelected
        // is still true during that click, which suppresses analytics. It is then set to false so
        // that real clicks are logged.
        if (preSelected)
        {
            imageLegionIcon.color = new Color32(255, 255, 255, 255);

            OnLegionButtonClicked();
        }
        else
        {
            imageLegionIcon.color = new Color32(144, 144, 144, 255);
        }
        isPreSelected = false;
    }

    private void SetLegionButtonUnavailableCauseLevel(
        int minLevel,
        GameObject lockRibbon, GameObject priceRibbon, Text ribbonText, Button button)
    {
        button.interactable = false;

        goLock.SetActive(true);
        lockRibbon.SetActive(true);
        priceRibbon.SetActive(false);

        foreach (Image img in imagesToColor)
            img.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);

        // The "[lv]" placeholder in the localized text is replaced by minLevel in decimal form;
        // for example, 5 becomes "5".
        ribbonText.text = ScriptLocalization.Get("Legion.UnlockLevel").Replace("[lv]", minLevel.ToString("D"));
        ribbonText.color = Color.white;
    }

    private void SetLegionButtonAvailable(
        int legion,
        GameObject lockRibbon, GameObject priceRibbon, Text ribbonText, Button button)
    {
        goLock.SetActive(false);

        foreach (Image img in imagesToColor)
            img.color = new Color(1f, 1f, 1f, 1.0f);

        // Sizes up to LegionController.Instance.Legions get an enabled button with the price
        // ribbon. For example, with Legions at 3, sizes 1 to 3 are enabled and size 4 shows the
        // red "Legion.Unavailable" text.
        if (legion <= (int)LegionController.Instance.Legions)
        {
            lockRibbon.SetActive(false);
            priceRibbon.SetActive(true);
            button.interactable = true;
        }
        else
        {
            button.interactable = false;
            ribbonText.text = ScriptLocalization.Get("Legion.Unavailable");
            ribbonText.color = Color.red;
            lockRibbon.SetActive(true);
            priceRibbon.SetActive(false);
        }
    }

    private void HandleOnLegionSelected(int legionSize)
    {
        // An item is highlighted only when its stored size equals the selected size. All other
        // items are dimmed to grey 144.
        bool selected = (legions == legionSize);
        imageBg.gameObject.SetActive(selected);
        if (selected)
        {
            imageLegionIcon.color = new Color32(255, 255, 255, 255);
        }
        else
        {
            imageLegionIcon.color = new Color32(144, 144, 144, 255);
        }
    }

    private void OnLegionButtonClicked()
    {
        // The null check covers the case where no item is subscribed. The direct call that follows
        // updates this item even when it is not subscribed, for example while disabled. When the
        // item is enabled, the same update simply runs twice.
        if (OnLegionSelected != null)
            OnLegionSelected(legions);
        HandleOnLegionSelected(legions);

        if (!isPreSelected)
            AnalyticsController.Instance.LogEvent("LobbyAction",
                "Action", "LegionButton_" + legions, true);
    }
}
