/*
 * Shows a swarm's energy as a number and four fill bars: normal, old (trailing), critical and
 * no-energy. SetEnergyText picks the active bars by comparing energy with two Balancing
 * thresholds. It then tweens the number from the cached value to the new one and lets the old bar
 * slide to the new fill after a short delay. isStillSetEnergyState makes the first call after
 * enabling, or OnEnable if no call came yet, reset the bars to the normal layout; OnDisable clears
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SwarmEnergyText : MonoBehaviour
{
    [SerializeField]
    SwarmController parentSwarm = null;

    [SerializeField]
    Text swarmEnergyText = null;

    [SerializeField]
    Image swarmEnergyFillbar = null;

    [SerializeField]
    Image swarmEnergyFillbarOld = null;

    [SerializeField]
    Image swarmEnergyCriticalFillbar = null;

    [SerializeField]
    Image swarmNoEnergyFillbar = null;

    // Cached value
    int swarmEnergy;
    /// <summary>
    /// Set by SetIsNoEnergyState, but SetEnergyText overwrites it from the parent group's energy
    /// whenever a group exists.
    /// </summary>
    bool isInNoEnergyState;

    bool isStillSetEnergyState;

    public void SetEnergy(int energy)
    {
        // The text counts from the previous cached value to the new one over one energy restore
        // interval.
        DOTween.To(SetEnergyText, swarmEnergy, energy, Balancing.Instance.EnergyRestoreIntervall);
        swarmEnergy = energy;
    }
    
    public void SetIsNoEnergyState(bool setIsInNoEnergyState)
    {
        isInNoEnergyState = setIsInNoEnergyState;
        swarmNoEnergyFillbar.gameObject.SetActive(isInNoEnergyState);
        swarmNoEnergyFillbar.fillAmount = 0;
    }

    public void SetEnergyText(int energy, int energyMax)
    {
        // Any negative energy hides the number, empties both main bars and resets the cache to 0.
        if (energy <= -1)
        {
            swarmEnergyText.text = string.Empty;
            swarmEnergyFillbar.fillAmount = 0;
            swarmEnergyFillbarOld.fillAmount = 0;

            swarmEnergy = 0;
            return;
        }

        if (isStillSetEnergyState == false)
        {
            Reset();
        }

        isStillSetEnergyState = true;

        if (parentSwarm.ParentGroup != null)
        {
            isInNoEnergyState = parentSwarm.ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState;
        }

        // Below the threshold for leaving the no-energy state, only the no-energy or the critical
        // bar shows. Below the low threshold, the critical bar shows with the old bar behind it.
        if (energy < Balancing.Instance.EnergyNeededToLeaveNoEnergyState)
        {
            // Show critical state
            if (isInNoEnergyState == true)
            {
                swarmNoEnergyFillbar.gameObject.SetActive(true);
                swarmEnergyCriticalFillbar.gameObject.SetActive(false);
            }
            else
            {
                swarmNoEnergyFillbar.gameObject.SetActive(false);
                swarmEnergyCriticalFillbar.gameObject.SetActive(true);
            }

            swarmEnergyFillbar.gameObject.SetActive(false);
            swarmEnergyFillbarOld.gameObject.SetActive(false);
        }
        else if (energy < Balancing.Instance.EnergyLowState)
        {
            swarmNoEnergyFillbar.gameObject.SetActive(false);
            swarmEnergyFillbarOld.gameObject.SetActive(true);
            swarmEnergyCriticalFillbar.gameObject.SetActive(true);
            swarmEnergyFillbar.gameObject.SetActive(false);
        }
        else
        {
            swarmNoEnergyFillbar.gameObject.SetActive(false);
            swarmEnergyCriticalFillbar.gameObject.SetActive(false);
            swarmEnergyFillbar.gameObject.SetActive(true);
            swarmEnergyFillbarOld.gameObject.SetActive(true);
        }

        if (isInNoEnergyState == true)
        {
            // The no-energy bar fills as progress toward leaving that state; for example 3 of the
            // 6 needed gives 0.5.
            DOTween.To(SetNoEnergyFillbar, swarmNoEnergyFillbar.fillAmount, (float)energy / Balancing.Instance.EnergyNeededToLeaveNoEnergyState, Balancing.Instance.EnergyRestoreIntervall);
        }

        DOTween.To(SetEnergyText, swarmEnergy, energy, Balancing.Instance.EnergyRestoreIntervall);
        // The old bar takes the previous value before the cache is updated, then tweens to the new
        // fill after 0.2 s; for example 50 to 40 of 100 moves it from 0.5 to 0.4.
        swarmEnergyFillbarOld.fillAmount = (float)swarmEnergy / energyMax;

        swarmEnergy = energy;
        swarmEnergyFillbar.fillAmount = (float)energy / energyMax;
        swarmEnergyCriticalFillbar.fillAmount = (float)energy / energyMax;

        DOTween.To(SetOldEnergy, swarmEnergyFillbarOld.fillAmount, swarmEnergyFillbar.fillAmount, 0.5f).SetDelay(0.2f);
    }

    public int GetEnergyText()
    {
        return swarmEnergy;
    }
    
    void OnEnable()
    {
        if (isStillSetEnergyState == true)
        {
            return;
        }

        Reset();
    }

    void OnDisable()
    {
        isStillSetEnergyState = false;
    }

    void SetNoEnergyFillbar(float fillAmount)
    {
        swarmNoEnergyFillbar.fillAmount = fillAmount;
    }

    void SetEnergyText(float energy)
    {
        swarmEnergyText.text = ((int)energy).ToString();
    }

    void SetOldEnergy(float fillamount)
    {
        swarmEnergyFillbarOld.fillAmount = fillamount;
    }

    /// <summary>
    /// Resets the states
    /// </summary>
    void Reset()
    {
        swarmNoEnergyFillbar.gameObject.SetActive(false);
        swarmEnergyCriticalFillbar.gameObject.SetActive(false);
        swarmEnergyFillbar.gameObject.SetActive(true);
        swarmEnergyFillbarOld.gameObject.SetActive(true);
    }
}
