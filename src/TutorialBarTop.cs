/*
 * Drives a top bar shown during the tutorial. Its background, content panel, legions panel, ruby
 * and gold displays and close button are toggled by screen changes, tutorial dialog closes,
 * upgrade selection and upgrade start or finish. Enabling subscribes to those events and
 * immediately applies the main-screen rule; disabling unsubscribes and hides the background. The
 * close button hides itself and opens the main screen.
 */
using UnityEngine;
using UnityEngine.UI;
using JalraRia.UI;

public class TutorialBarTop : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private GameObject tutorialContent;
    [SerializeField] private GameObject tutorialLegions;
    [SerializeField] private GameObject currencyDisplayRubys;
    [SerializeField] private GameObject currencyDisplayGold;
    [SerializeField] private Text currencyGoldValueText;
    [SerializeField] private Text currencyRubyValueText;
    [SerializeField] private GameObject closeButton;

    public void ActionOnClose()
    {
        closeButton.SetActive(false);
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen, null, null, null);
    }

    private void OnEnable()
    {
        MainUIController.OnGameScreenChanged += OnGameScreenChanged;
        // Evaluates the background rule for MainScreen right away, so the background matches the
        // current tutorial step before any screen change event arrives.
        OnGameScreenChanged(GameScreen.MainScreen);
        closeButton.SetActive(false);
        FjordUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
		GuiForgeMenu.OnSelectUpgrade += OnSelectUpgrade;
		UpgradeController.OnUpgradeStarted += OnUpgradeStarted;
		UpgradeController.OnUpgradeFinished += OnUpgradeFinished;
    }

    private void OnDisable()
    {
        MainUIController.OnGameScreenChanged -= OnGameScreenChanged;
        background.enabled = false;
        FjordUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
        GuiForgeMenu.OnSelectUpgrade -= OnSelectUpgrade;
		UpgradeController.OnUpgradeStarted -= OnUpgradeStarted;
		UpgradeController.OnUpgradeFinished -= OnUpgradeFinished;
    }
		
	private void OnUpgradeFinished(int nationID, int upgradeID)
	{
		currencyDisplayRubys.SetActive(false);
		currencyDisplayGold.SetActive(false);
		tutorialContent.SetActive(false);
	}

	private void OnSelectUpgrade(Upgrade upgrade)
    {
        // Outside the tutorial a selection leaves the bar untouched. Inside it, the content panel
        // opens and the ruby display appears only for upgrades in the Open state, though the ruby
        // text refreshes either way.
        if (!TutorialController.Instance.IsInTutorial)
            return;

        tutorialContent.SetActive(true);

		if (upgrade.GetState () == UpgradeState.Open) 
		{
			currencyDisplayRubys.SetActive (true);
		}

		currencyRubyValueText.text = Player.Instance.Rubies.ToString();
    }

	private void OnUpgradeStarted(int nationID, int upgradeID)
	{
		currencyDisplayGold.SetActive (false);
	}

	private void OnGameScreenChanged(GameScreen gameScreen)
    {
        if (gameScreen == GameScreen.Forge)
        {
            background.enabled = false;
            return;
        }
        // The background shows on tutorial steps 1, 3 and 4 on any non-Forge screen, but on step 5
        // only in the Lobby; for example, step 5 on MainScreen hides it.
        if (TutorialController.Instance.CurrentTutorialStep == 1 ||
            TutorialController.Instance.CurrentTutorialStep == 3 ||
            TutorialController.Instance.CurrentTutorialStep == 4 ||
            (TutorialController.Instance.CurrentTutorialStep == 5 &&
             gameScreen == GameScreen.Lobby))
        {
            background.enabled = true;
        }
        else
        {
            background.enabled = false;
        }
    }

    private void OnTutorialDialogClosed(int dialogIndex)
    {
        // Every dialog close first hides all panels and currency displays; the cases below reopen
        // what each dialog needs, and unlisted indices leave everything hidden.
        tutorialContent.SetActive(false);
        tutorialLegions.SetActive(false);
        currencyDisplayGold.SetActive(false);
        currencyDisplayRubys.SetActive(false);
        switch (dialogIndex)
        {
            case 28:
            case 17:
                closeButton.SetActive(true);
                break;
            case 16:
                tutorialContent.SetActive(true);
                currencyDisplayGold.SetActive(false);
                currencyDisplayRubys.SetActive(true);
                currencyRubyValueText.text = Player.Instance.Rubies.ToString();
                break;
            case 30:
            case 161:
            case 162:
                background.enabled = false;
                break;
            case 31:
                tutorialContent.SetActive(true);
                tutorialLegions.SetActive(true);
                break;
            case 32:
                background.enabled = false;
                break;
        }
    }
}
