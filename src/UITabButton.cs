/*
 * Animates a tab button between a narrow and a wide state when its Toggle changes, using DOTween
 * to resize it, fade its label and move its icon. Both sizes are computed once in Awake from the
 * parent container, and selecting a tab raises the static OnTabButtonClicked event. The Hero tab
 * also shows a lock sprite instead of its icon while hero logic is locked.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Toggle))]
public class UITabButton : MonoBehaviour
{
    public delegate void OnTabButtonClickedHandler();

    public static event OnTabButtonClickedHandler OnTabButtonClicked;

    [SerializeField]
    private Text text;

    [SerializeField]
    private RectTransform iconRectTransform;

    [SerializeField]
    private Sprite heroIconSprite;

    [SerializeField]
    private Sprite heroIconLockSprite;

    [SerializeField]
    private TabType tabType;

    private Vector2 selectedSize;
    private Vector2 unSelectedSize;
    private Toggle toggle;
    private RectTransform rectTransform;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(Select);

        rectTransform = GetComponent<RectTransform>();
        // Replaces the serialized text with the first Text found on this object or its children.
        text = GetComponentInChildren<Text>();

        var containerTf = gameObject.transform.parent.GetComponent<RectTransform>();
        var count = containerTf.childCount;
        var containerTfSize = new Vector2(containerTf.rect.width, containerTf.rect.height);
        // The width is the container width divided by child count plus one, rounded and clamped to
        // 50–240, and the selected tab is twice as wide. Example: 1000 wide with 4 tabs gives 200,
        // and 3 × 200 + 400 fills 1000.
        var elementWidth = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(containerTfSize.x/(count + 1))), 50, 240);

        unSelectedSize = new Vector2(elementWidth, containerTfSize.y);
        selectedSize = new Vector2(elementWidth*2, containerTfSize.y);
    }

    private void OnEnable()
    {
        if (tabType != TabType.Hero)
        {
            return;
        }

        // Checked on every enable, so the icon updates once hero logic unlocks.
        if (HeroSkillController.Instance.IsHeroLogicUnlocked())
        {
            iconRectTransform.GetComponent<Image>().sprite = heroIconSprite;
        }
        else
        {
            iconRectTransform.GetComponent<Image>().sprite = heroIconLockSprite;
        }
    }

    private void Select(bool select)
    {
        if (select)
        {
            // Selecting widens the tab over 0.25 s, fades the label in after a 0.1 s delay and
            // raises the icon to y = 20. Deselecting reverses all three.
            rectTransform.DOSizeDelta(selectedSize, 0.25f, false);
            text.DOFade(1.0f, 0.15f).SetDelay(0.1f);
            iconRectTransform.DOLocalMoveY(20f, 0.15f, false);
            if (OnTabButtonClicked != null)
            {
                OnTabButtonClicked.Invoke();
            }
        }
        else
        {
            rectTransform.DOSizeDelta(unSelectedSize, 0.25f, false);
            text.DOFade(0.0f, 0.15f).SetDelay(0.1f);
            iconRectTransform.DOLocalMoveY(0f, 0.15f, false);
        }
    }

    private enum TabType
    {
        SkillCard,
        Hero,
        Treasure,
        Potion
    }
}
