/*
 * Slides a dialog panel in and out and scales its buttons, optionally together with a sub-panel
 * and its own buttons, using iTween and timed Invoke calls. Awake records the spawn positions and
 * scales. ShowDialogWindow moves the panel to y 0; when that slide completes, the buttons scale up
 * and buy-button pulses start, and the sub-panel follows one tween duration later.
 * HideDialogWindow moves the panel away, hides the buttons and sub-panel after one duration, and
 * after two durations resets the buy buttons and deactivates the object. The object is also
 * destroyed later if removal was requested. Showing cancels any pending hide steps, so a quick
 * reopen is not undone.
 */
using UnityEngine;
using System.Collections;


public class TweenDialogWindow : MonoBehaviour
{
    /// <summary>
    /// Captured from the placement in Awake. Hiding returns the panel here, and showing uses the
    /// same x and z with y set to 0.
    /// </summary>
    Vector3 panelSpawnPosition;
    Vector3 panelTargetPosition;

    public Transform[] Buttons;
    Vector3[] buttonSpawnPositions;
    /// <summary>
    /// ShowDialogWindowButtons scales each button back to these values. Hiding shrinks the buttons
    /// to buttonInvisibleScale.
    /// </summary>
    Vector3[] buttonSpawnScales;

    public bool SubPanelIsAdded = false;
    public Transform SubPanel;
    public float SubPanelOffset = 0f;

    Vector3 subPanelSpawnPosition;
    Vector3 subPanelTargetPosition;

    public Transform[] SubButtons;
    Vector3[] subButtonSpawnPositions;
    Vector3[] subButtonSpawnScales;

    /// <summary>
    /// Set in Awake to 0.0005 on every axis. It hides buttons between one show and the next.
    /// </summary>
    Vector3 buttonInvisibleScale;

    float timeForTweening = 0.35f;

    public bool showFrog = false;

    GameObject levelUpEffect;
    /// <summary>
    /// Set by HideAndRemoveDialogWindow and read after deactivation to schedule destruction.
    /// Nothing in this class sets it back to false.
    /// </summary>
    bool removeActive = false;

    void Awake()
    {
        panelSpawnPosition = transform.localPosition;
        panelTargetPosition = new Vector3(panelSpawnPosition.x, 0f, panelSpawnPosition.z);

        // These arrays are sized before the SubPanelIsAdded check. As a result, SubButtons must be
        // non-null even on dialogs without a sub-panel.
        buttonSpawnPositions = new Vector3[Buttons.Length];
        buttonSpawnScales = new Vector3[Buttons.Length];
        subButtonSpawnPositions = new Vector3[SubButtons.Length];
        subButtonSpawnScales = new Vector3[SubButtons.Length];
        for (int i = 0; i < Buttons.Length; i++)
        {
            buttonSpawnPositions[i] = Buttons[i].localPosition;
            buttonSpawnScales[i] = Buttons[i].localScale;
        }

        if (SubPanelIsAdded)
        {
            subPanelSpawnPosition = SubPanel.localPosition;
            // Example: with the panel target at y 0 and SubPanelOffset set to 300, the sub-panel
            // target lands at y -300.
            subPanelTargetPosition = panelTargetPosition - new Vector3(0f, SubPanelOffset, 0f);
            // The target z depends on the object name: 2 for names containing "Minigame", -1 for
            // names containing "Rubies", and 0 otherwise. "Minigame" is checked first.
            if (gameObject.name.Contains("Minigame"))
            {
                subPanelTargetPosition = new Vector3(subPanelTargetPosition.x, subPanelTargetPosition.y, 2f);
            }
            else if (gameObject.name.Contains("Rubies"))
            {
                subPanelTargetPosition = new Vector3(subPanelTargetPosition.x, subPanelTargetPosition.y, -1f);
            }
            else
            {
                subPanelTargetPosition = new Vector3(subPanelTargetPosition.x, subPanelTargetPosition.y, 0f);
            }
            subButtonSpawnPositions = new Vector3[SubButtons.Length];
            subButtonSpawnScales = new Vector3[SubButtons.Length];
            for (int i = 0; i < SubButtons.Length; i++)
            {
                subButtonSpawnPositions[i] = SubButtons[i].localPosition;
                subButtonSpawnScales[i] = SubButtons[i].localScale;
            }
        }

        buttonInvisibleScale = Vector3.one * 0.0005f;
    }

    void OnEnable()
    {

    }

    void OnDisable()
    {

    }

    public void ShowDialogWindow()
    {
        // Stopping tweens, pending hide invokes and coroutines prevents a hide that is still
        // running from shrinking buttons or deactivating the panel after this show begins.
        iTween.Stop(this.gameObject);
        CancelInvoke("HideSubDialogWindow");
        CancelInvoke("HideDialogWindowButtons");
        CancelInvoke("DeactivatePanelAndResetGuiWithoutAnimation");
        CancelInvoke("DeactivatePanelAndResetGUI");
        CancelInvoke("DeactivatePanel");
        StopAllCoroutines();
        // The onComplete callback chains to ShowDialogWindowButtons on this object once the 0.35 s
        // slide ends.
        iTween.MoveTo(this.gameObject, iTween.Hash(
            "position", panelTargetPosition,
            "isLocal", true,
            "easetype", iTween.EaseType.easeOutBack,
            "looptype", iTween.LoopType.none,
            "time", timeForTweening,
            "onComplete", "ShowDialogWindowButtons",
            "onCompleteTarget", this.gameObject));

        if (SubPanelIsAdded)
        {
            // The delay matches the panel slide, so the sub-panel starts moving when the main
            // panel arrives.
            Invoke("ShowSubDialogWindow", timeForTweening);
        }
    }

    void ShowDialogWindowButtons()
    {
        for (int i = 0; i < Buttons.Length; i++)
        {
            // Only button 0's tween carries the completion callback, so buy-button pulses start
            // once. All tweens share one duration, so the other buttons finish at the same moment.
            // With no buttons, no pulse starts.
            if (i == 0)
            {
                iTween.ScaleTo(Buttons[i].gameObject, iTween.Hash(
                    "scale", buttonSpawnScales[i],
                    "easetype", iTween.EaseType.easeOutBack,
                    "looptype", iTween.LoopType.none,
                    "time", timeForTweening,
                    "onComplete", "ActivateButtonAnimation",
                    "onCompleteTarget", this.gameObject));
            }
            else
            {
                iTween.ScaleTo(Buttons[i].gameObject, iTween.Hash(
                    "scale", buttonSpawnScales[i],
                    "easetype", iTween.EaseType.easeOutBack,
                    "looptype", iTween.LoopType.none,
                    "time", timeForTweening));
            }
        }
    }

    void ActivateButtonAnimation()
    {
        for (int i = 0; i < Buttons.Length; i++)
        {
            // Only buttons that carry a TweenBuyButton start pulsing. Other buttons stay still.
            if (Buttons[i].GetComponent<TweenBuyButton>())
            {
                Buttons[i].GetComponent<TweenBuyButton>().StartBuyButtonTween();
            }
        }
    }

    void ShowSubDialogWindow()
    {
        // Halts any earlier movement of the sub-panel, so two MoveTo tweens do not compete.
        iTween.Stop(SubPanel.gameObject);
        iTween.MoveTo(SubPanel.gameObject, iTween.Hash(
            "position", subPanelTargetPosition,
            "isLocal", true,
            "easetype", iTween.EaseType.easeOutBack,
            "looptype", iTween.LoopType.none,
            "time", timeForTweening,
            "onComplete", "ShowSubDialogWindowButtons",
            "onCompleteTarget", this.gameObject));
    }

    void ShowSubDialogWindowButtons()
    {
        for (int i = 0; i < SubButtons.Length; i++)
        {
            if (i == 0)
            {
                // Same pattern as the main buttons: sub-button 0's completion starts the pulses on
                // all sub-buttons.
                iTween.ScaleTo(SubButtons[i].gameObject, iTween.Hash(
                    "scale", subButtonSpawnScales[i],
                    "easetype", iTween.EaseType.easeOutBack,
                    "looptype", iTween.LoopType.none,
                    "time", timeForTweening,
                    "onComplete", "ActivateSubButtonAnimation",
                    "onCompleteTarget", this.gameObject));

            }
            else
            {
                iTween.ScaleTo(SubButtons[i].gameObject, iTween.Hash(
                    "scale", subButtonSpawnScales[i],
                    "easetype", iTween.EaseType.easeOutBack,
                    "looptype", iTween.LoopType.none,
                    "time", timeForTweening));
            }
        }
    }

    void ActivateSubButtonAnimation()
    {
        for (int i = 0; i < SubButtons.Length; i++)
        {
            if (SubButtons[i].GetComponent<TweenBuyButton>())
            {
                SubButtons[i].GetComponent<TweenBuyButton>().StartBuyButtonTween();
            }
        }
    }

    public void HideAndRemoveDialogWindow(bool showGUI = true, bool moveToBottom = false, bool fromTaskToGoButton = false, bool isAnimated = true)
    {
        // The flag is set before hiding so that DeactivateDialogWindow schedules DestroyPanel.
        removeActive = true;
        HideDialogWindow(showGUI, moveToBottom, fromTaskToGoButton, isAnimated);
    }

    public void HideDialogWindow(bool showGUI = true, bool moveToBottom = false, bool fromTaskToGoButton = false, bool isAnimated = true)
    {
        if (isAnimated)
        {
            // When moveToBottom is true, the panel goes 2000 units below its spawn position
            // instead of back to it.
            if (!moveToBottom)
            {
                iTween.MoveTo(this.gameObject, iTween.Hash(
                    "position", panelSpawnPosition,
                    "isLocal", true,
                    "easetype", iTween.EaseType.easeInBack,
                    "looptype", iTween.LoopType.none,
                    "time", timeForTweening));
            }
            else
            {
                iTween.MoveTo(this.gameObject, iTween.Hash(
                    "position", panelSpawnPosition - new Vector3(0f, 2000f, 0f),
                    "isLocal", true,
                    "easetype", iTween.EaseType.easeInBack,
                    "looptype", iTween.LoopType.none,
                    "time", timeForTweening));
            }
        }
        else
        {
            // Without animation the position jumps immediately. Button hiding and deactivation
            // still wait for the same timed delays.
            if (!moveToBottom)
            {
                this.gameObject.transform.localPosition = panelSpawnPosition;
            }
            else
            {
                this.gameObject.transform.localPosition = panelSpawnPosition - new Vector3(0f, 2000f, 0f);
            }

        }

        if (SubPanelIsAdded)
        {
            Invoke("HideSubDialogWindow", timeForTweening);
        }

        // These run 0.35 s after the hide starts, when the panel slide has finished.
        Invoke("HideDialogWindowButtons", timeForTweening);

        // If fromTaskToGoButton is true, it takes precedence over showGUI. Deactivation fires at
        // 0.7 s. Only the DeactivatePanel path, where showGUI is false, also repositions some
        // panels and clears showFrog.
        if (fromTaskToGoButton)
        {
            Invoke("DeactivatePanelAndResetGuiWithoutAnimation", timeForTweening * 2f);
        }
        else if (showGUI)
        {
            Invoke("DeactivatePanelAndResetGUI", timeForTweening * 2f);
        }
        else
        {
            Invoke("DeactivatePanel", timeForTweening * 2f);
        }
    }

    void HideSubDialogWindow()
    {
        SubPanel.transform.localPosition = subPanelSpawnPosition;
        if (SubButtons.Length > 0)
        {
            for (int i = 0; i < SubButtons.Length; i++)
            {
                // Sub-buttons are shrunk so the next show can grow them back from near-zero.
                SubButtons[i].transform.localScale = buttonInvisibleScale;
            }
        }
    }

    void HideDialogWindowButtons()
    {
        // Main buttons are shrunk only when both arrays are non-empty. A dialog without
        // sub-buttons therefore keeps its main buttons at full scale after hiding.
        if (Buttons.Length > 0 && SubButtons.Length > 0)
        {
            for (int i = 0; i < Buttons.Length; i++)
            {
                Buttons[i].transform.localScale = buttonInvisibleScale;
            }
        }
    }

    void DeactivatePanelAndResetGuiWithoutAnimation()
    {
        if (SubPanelIsAdded)
        {
            ResetBuyButtons(SubButtons);
        }
        ResetBuyButtons(Buttons);
        StartCoroutine(DeactivateDialogWindow());
    }

    void DeactivatePanelAndResetGUI()
    {
        if (SubPanelIsAdded)
        {
            ResetBuyButtons(SubButtons);
        }
        ResetBuyButtons(Buttons);
        StartCoroutine(DeactivateDialogWindow());
    }

    void DeactivatePanel()
    {
        if (SubPanelIsAdded)
        {
            ResetBuyButtons(SubButtons);
        }
        ResetBuyButtons(Buttons);
        // Names containing "QuestStart" are parked at y 800 and names containing "FreeCredits" at
        // y 1000. This replaces the y position the hide tween left them at.
        if (gameObject.name.Contains("QuestStart"))
        {
            transform.localPosition = new Vector3(transform.localPosition.x, 800f, transform.localPosition.z);
        }
        else if (gameObject.name.Contains("FreeCredits"))
        {
            transform.localPosition = new Vector3(transform.localPosition.x, 1000f, transform.localPosition.z);
        }
        // showFrog is cleared for every dialog except those whose name contains "QuestEnd" or
        // "Minigame".
        if (!gameObject.name.Contains("QuestEnd") && !gameObject.name.Contains("Minigame"))
        {
            showFrog = false;
        }
        StartCoroutine(DeactivateDialogWindow());
    }

    IEnumerator DeactivateDialogWindow()
    {
        // The object stays active for a further 0.15 s after the reset before it is deactivated.
        yield return new WaitForSeconds(0.15f);
        if (removeActive)
        {
            // Destruction is scheduled 1.5 s ahead, before the object is deactivated.
            Invoke("DestroyPanel", 1.5f);
        }
        gameObject.SetActive(false);
    }

    void DestroyPanel()
    {
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// For each element that has a TweenBuyButton, stops its pulse and restores its unit scale.
    /// Elements without one are skipped.
    /// </summary>
    void ResetBuyButtons(Transform[] transforms)
    {
        for (int i = 0; i < transforms.Length; i++)
        {
            TweenBuyButton currentBuyButtonScript = transforms[i].GetComponent<TweenBuyButton>();
            if (currentBuyButtonScript)
            {
                currentBuyButtonScript.StopBuyButtonTween();
                currentBuyButtonScript.ResetBuyButtonScale();
            }
        }
    }

    void ResetTransforms()
    {
        transform.localPosition = panelSpawnPosition;
        for (int i = 0; i < Buttons.Length; i++)
        {
            Buttons[i].localPosition = buttonSpawnPositions[i];
            Buttons[i].localScale = buttonInvisibleScale;
        }

        if (SubPanelIsAdded)
        {
            SubPanel.localPosition = subPanelSpawnPosition;
            for (int i = 0; i < SubButtons.Length; i++)
            {
                SubButtons[i].localPosition = subButtonSpawnPositions[i];
                SubButtons[i].localScale = buttonInvisibleScale;
            }
        }
    }
}
