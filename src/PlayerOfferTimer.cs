/*
 * Shows a countdown to the end of the soonest-ending active sale. On enable and on every
 * offer-state event, it asks the offer controller for that sale and stores its end time. It then
 * shows or hides the timer visuals. While active, Update recomputes the remaining time every frame
 * and writes the formatted result to both texts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerOfferTimer : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private Text textCountdownForground;
    [SerializeField]
    private Text textCountdownBackground;

    /// <summary>
    /// Taken from this object in Awake and toggled together with the countdown.
    /// </summary>
    private Image imageTimerBackground;

    private DateTime endTime;
    private TimeSpan timeLeft;
    private string countdown;
    private bool isActive;
    #endregion

    #region Unity Functions
    private void Awake()
    {
        imageTimerBackground = GetComponent<Image>();
    }

    void OnEnable()
    {
        PlayerOfferController.OnPlayerOfferStateChanged += HandleOnPlayerOfferStateChanged;
        // Called once right away, so the timer shows the correct state without waiting for the
        // next event.
        HandleOnPlayerOfferStateChanged();
    }

    void OnDisable()
    {
        PlayerOfferController.OnPlayerOfferStateChanged -= HandleOnPlayerOfferStateChanged;
    }

    private void HandleOnPlayerOfferStateChanged()
    {
        if(PlayerOfferController.Instance().IsAnySaleActive())
        {
            ActiveSale sale = PlayerOfferController.Instance().GetNextEndingSale();

            // Sales can be reported active while none is returned; in that case the timer is
            // hidden.
            if(sale == null) 
            {
                SetCountdownActiveState(false);
                return;
            }
            
            SetCountdownActiveState(true);
            endTime = sale.SaleEnd;
        }
        else
        {
            SetCountdownActiveState(false);
        }
    }

    void Update()
    {
        if (isActive == false)
        {
            return;
        }

        // Recomputing from the stored end time every frame makes a separate tick timer
        // unnecessary.
        timeLeft = endTime - TimeController.GetServerOrLocalUtcTime();

        countdown = Helpers.GetTimerFromTimeSpawn(timeLeft);

        if (textCountdownForground != null)
        {
            textCountdownForground.text = countdown;
        }
        if (textCountdownBackground != null)
        {
            textCountdownBackground.text = countdown;
        }

    }
    #endregion

    #region Private
    /// <summary>
    /// The foreground text is not hidden here. It just stops updating once isActive is false.
    /// </summary>
    private void SetCountdownActiveState(bool isOn) 
    {
        if(textCountdownBackground != null)
        {
            textCountdownBackground.gameObject.SetActive(isOn);
        }
        if(imageTimerBackground != null)
        {
            imageTimerBackground.enabled = isOn;
        }
        isActive = isOn;
    }
    #endregion
}
