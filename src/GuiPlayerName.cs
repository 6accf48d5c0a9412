/*
 * Name-entry dialog that either registers a new player or renames an existing one, chosen by
 * isRegisterForm. Submitting with no network, or with the backend marked offline, stores the name
 * locally and closes at once. Otherwise the request goes to the server, and the dialog waits for
 * the result events it subscribes to in OnEnable. ableToCloseWindow becomes true only on
 * registration success or on a registration failure with the backend offline; until then
 * ActionClose resubmits the typed text instead of closing.
 */
using UnityEngine;
using UnityEngine.UI;
using JalraRia.UI;

public class GuiPlayerName : MonoBehaviour
{
	[SerializeField] private Text placeHolderText;
	[SerializeField] private Text nameText;
	[SerializeField] private Button okButton;
	[SerializeField] private bool isRegisterForm;

	/// <summary>
	/// Set only by the registration success and failure handlers; it decides whether ActionClose
	/// closes or resubmits.
	/// </summary>
	private bool ableToCloseWindow;

	public void ActionClose()
	{
		// While closing is not allowed, pressing close submits the current text like ending the
		// edit.
		if (!ableToCloseWindow)
		{
			if (nameText != null)
			{
				OnEndEdit(nameText.text);
			}
		}
		else
		{
			UIFeedbackController.Instance.CloseAllFeedbackScreens();
		}
	}

	public void OnValueChanged(string input)
	{
		// Only enables OK for non-empty input; clearing the field does not disable it here.
		if (!string.IsNullOrEmpty(input))
		{
			if (okButton != null)
			{
				okButton.interactable = true;
			}
		}
	}

	public void OnEndEdit(string input)
	{
		if (!string.IsNullOrEmpty(input))
		{
			// With no internet the name is kept locally and handled as a successful registration,
			// which closes the dialog without contacting the server.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Player.Instance.PlayerName = input;
				HandleOnPlayerRegistered(Player.Instance.PlayerName);
				return;
			}
			else if (Balancing.Instance.isBackendServerOnline)
			{
				if (isRegisterForm)
				{
					ServerCommunicationController.Instance.Register(input);
				}
				else
				{
					ServerCommunicationController.Instance.UpdateUser(input);
				}
			}
			else
			{
				Player.Instance.PlayerName = input;
				HandleOnPlayerRegistered(Player.Instance.PlayerName);
			}

			// OK is disabled while a request is pending; a registration failure re-enables it.
			if (okButton != null)
			{
				okButton.interactable = false;
			}
		}
	}

	private void OnEnable()
	{
		// InitScreen runs 0.1 s after enabling instead of inside OnEnable.
		Invoke("InitScreen", 0.1f);

		// These subscriptions are paired with the removals in OnDisable, so a hidden dialog does
		// not react to server results.
		ServerCommunicationController.OnPlayerRegistered += HandleOnPlayerRegistered;
		ServerCommunicationController.OnPlayerRegisteredFailed += HandleOnPlayerRegisteredFailed;
		ServerCommunicationController.OnPlayerUpdated += HandleOnPlayerUpdated;
		ServerCommunicationController.OnPlayerUpdateFailed += HandleOnPlayerUpdateFailed;
	}

	private void OnDisable()
	{
		ServerCommunicationController.OnPlayerRegistered -= HandleOnPlayerRegistered;
		ServerCommunicationController.OnPlayerRegisteredFailed -= HandleOnPlayerRegisteredFailed;
		ServerCommunicationController.OnPlayerUpdated -= HandleOnPlayerUpdated;
		ServerCommunicationController.OnPlayerUpdateFailed -= HandleOnPlayerUpdateFailed;
	}

	private void HandleOnPlayerUpdateFailed()
	{
		// After a failed rename the placeholder shows the stored name again and the typed text is
		// cleared.
		placeHolderText.text = Player.Instance.PlayerName;
		if (nameText != null)
		{
			nameText.text = string.Empty;
		}

		FjordUIDialog.Instance.ShowFjordDialog(1, Enums.FjordDialogTrigger.NameChange, Enums.FjordDialogCharacter.SoldierWorried, Enums.FjordDialogLayout.TapContinue);
	}

	private void HandleOnPlayerUpdated()
	{

	}

	private void InitScreen()
	{
		// The prompt text is shown when the name still equals the localized default name or the
		// player is not registered on the server; otherwise the current name is the placeholder.
		if (Player.Instance.PlayerName == I2.Loc.ScriptLocalization.Get("Player.Name") || !ServerCommunicationController.Instance.IsRegisteredOnServer)
		{
			placeHolderText.text = I2.Loc.ScriptLocalization.Get("Feedback.EnterName");
		}
		else
		{
			placeHolderText.text = Player.Instance.PlayerName;
		}

		if (okButton != null)
		{
			okButton.interactable = false;
		}
	}

	private void HandleOnPlayerRegisteredFailed(bool isBackendServerOnline)
	{
		// A failure caused by the backend being offline ends the dialog like a success.
		if (!isBackendServerOnline)
		{
			ableToCloseWindow = true;
			UIFeedbackController.Instance.CloseAllFeedbackScreens();
			return;
		}

		if (okButton != null)
		{
			okButton.interactable = true;
		}

		FjordUIDialog.Instance.ShowFjordDialog(1, Enums.FjordDialogTrigger.NameChange, Enums.FjordDialogCharacter.SoldierWorried, Enums.FjordDialogLayout.TapContinue);
	}

	/// <summary>
	/// The player id argument is not read; local paths call this directly with the player name.
	/// </summary>
	private void HandleOnPlayerRegistered(string playerId)
	{
		ableToCloseWindow = true;
		UIFeedbackController.Instance.CloseAllFeedbackScreens();
	}
}
