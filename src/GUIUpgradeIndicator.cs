/*
 * Toggles two upgrade badges: one for an upgrade in progress and one for an available upgrade.
 * Each badge pairs an image with a DOTween visual manager that is enabled and disabled alongside
 * it.
 */
using UnityEngine;
using DG.Tweening;

public class GuiUpgradeIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject upgradeNewImage;

    [SerializeField]
    private DOTweenVisualManager doTweenVisualManagerNew;

    [SerializeField]
    private GameObject upgradeOngoingImage;

    [SerializeField]
    private DOTweenVisualManager doTweenVisualManagerUpgrade;

    #region UpgradeOngoing Indicator

    /// <summary>
    /// Showing the in-progress badge also hides the available badge; enabling the available badge
    /// does not hide the in-progress one.
    /// </summary>
    public void EnableOnUpgradeIndicator()
    {
        // Each reference is null-checked, so either badge may be left unassigned in the inspector.
        if (upgradeOngoingImage != null)
        {
            upgradeOngoingImage.SetActive(true);
        }

        if (doTweenVisualManagerUpgrade != null)
        {
            doTweenVisualManagerUpgrade.enabled = true;
        }

        DisableNewUpgradeInidcator();
    }

    public void DisableOnUpgradeIndicator()
    {
        if (upgradeOngoingImage != null)
        {
            upgradeOngoingImage.SetActive(false);
        }

        if (doTweenVisualManagerUpgrade != null)
        {
            doTweenVisualManagerUpgrade.enabled = false;
        }
    }

    #endregion

    #region UpgradeAvailable Indicator

    public void EnableNewUpgradeIndicator()
    {
        if (upgradeNewImage != null)
        {
            upgradeNewImage.SetActive(true);
        }

        if (doTweenVisualManagerNew != null)
        {
            doTweenVisualManagerNew.enabled = true;
        }
    }

    public void DisableNewUpgradeInidcator()
    {
        if (upgradeNewImage != null)
        {
            upgradeNewImage.SetActive(false);
        }

        if (doTweenVisualManagerNew != null)
        {
            doTweenVisualManagerNew.enabled = false;
        }
    }

    #endregion
}
