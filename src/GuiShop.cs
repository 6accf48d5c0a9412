using UnityEngine;

/// <summary>
/// The shop screen: one scrolling list with a section for each in-app category. Opening the shop
/// for a category scrolls that category's section to the top.
/// </summary>
public class GuiShop : MonoBehaviour
{
    [System.Serializable]
    public class CategorySection
    {
        public Enums.IABCategory Category;
        public RectTransform Section;
    }

    [SerializeField]
    private RectTransform content;

    [SerializeField]
    private CategorySection[] categorySections = new CategorySection[0];

    /// <summary>
    /// Moves the list up by the section's offset from its top, so the section starts at the top
    /// of the view; a category without a section leaves the list where it is.
    /// </summary>
    public void ScrollTo(Enums.IABCategory category)
    {
        if (content == null)
        {
            return;
        }

        foreach (CategorySection categorySection in categorySections)
        {
            if (categorySection != null && categorySection.Category == category && categorySection.Section != null)
            {
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, -categorySection.Section.anchoredPosition.y);
                return;
            }
        }
    }
}
