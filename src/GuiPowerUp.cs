/*
 * Shows up to two power-up buttons for the local player's swarm group. OnEnable hides both by
 * passing None, subscribes to power-up and terror goat events, then shows any power-ups the group
 * already holds. A button is visible only when its type is not None and the swarm is not in the
 * TerrorGoat state, and its icon is loaded from Resources under "PowerUp/" plus the enum name.
 */
using JalraRia.SwarmLogic;
using JalraRia.ConquerObject;
using UnityEngine;
using UnityEngine.UI;

public class GuiPowerUp : MonoBehaviour
{
	[SerializeField] private Button button;
	[SerializeField] private Button button2;
	[SerializeField] private GameObject startFx;
	[SerializeField] private GameObject startFx2;

	private void OnEnable()
	{
		// Passing None for both types hides both buttons before the current state is applied.
		HandleOnPowerUpAvailable(PowerUp.PowerUpType.None, PowerUp.PowerUpType.None, -1);

		PowerUpManager.OnPowerUpAvailable += HandleOnPowerUpAvailable;
		TerrorGoat.OnTerrorGoatStateChanged += HandleOnTerrorGoatStateChanged;

		SwarmGroupController myGroup = SwarmsController.Instance.GetSwarmGroupByID(PhotonNetwork.player.ID);
		if (myGroup != null && myGroup.CurrentPowerUpManager.HasPowerUp())
		{
			HandleOnPowerUpAvailable(myGroup.CurrentPowerUpManager.PowerUpType1, myGroup.CurrentPowerUpManager.PowerUpType2, -1);
		}
	}

	private void OnDisable()
	{
		PowerUpManager.OnPowerUpAvailable -= HandleOnPowerUpAvailable;
		TerrorGoat.OnTerrorGoatStateChanged -= HandleOnTerrorGoatStateChanged;
	}

	private void HandleOnPowerUpAvailable(PowerUp.PowerUpType powerUp, PowerUp.PowerUpType powerUp2, int groupId)
	{
		SwarmGroupController myGroup = SwarmsController.Instance.GetSwarmGroupByID(PhotonNetwork.player.ID);
		
		// -1 means the caller is local; events for other players' groups are ignored.
		if (groupId == -1 || PhotonNetwork.player.ID == groupId)
		{
			if (button != null)
			{
				// While the swarm is a terror goat, the button stays hidden even if a power-up is
				// available.
				bool activate = powerUp != PowerUp.PowerUpType.None && myGroup.GetCurrentSwarmState() != SwarmController.SwarmState.TerrorGoat;
				button.gameObject.SetActive(activate);
				if (powerUp != PowerUp.PowerUpType.None)
				{
					// The start effect is switched on each time a power-up is set; it is never
					// switched off here.
					if (startFx != null)
					{
						startFx.SetActive(true);
					}
					
					// change powerup icon:
					Sprite powerUpSprite = Resources.Load<Sprite>("PowerUp/" + powerUp.ToString());
					button.GetComponentInChildren<Image>().sprite = powerUpSprite;
				}
			}

			if (button2 != null)
			{
				bool activate = powerUp2 != PowerUp.PowerUpType.None && myGroup.GetCurrentSwarmState() != SwarmController.SwarmState.TerrorGoat;
				button2.gameObject.SetActive(activate);
				if (powerUp2 != PowerUp.PowerUpType.None)
				{
					if (startFx2 != null)
					{
						startFx2.SetActive(true);
					}
					
					// change powerup icon:
					Sprite powerUpSprite = Resources.Load<Sprite>("PowerUp/" + powerUp2.ToString());
					button2.GetComponentInChildren<Image>().sprite = powerUpSprite;
				}
			}
		}
	}

	private void HandleOnTerrorGoatStateChanged(TerrorGoat terrorGoat, bool isActive)
	{
		SwarmGroupController group = SwarmsController.Instance.GetSwarmGroupByID(terrorGoat.GroupId);
		// Terror goat changes on other players' groups are ignored.
		if (!group.IsMine())
		{
			return;
		}

		if (isActive)
		{
			button.gameObject.SetActive(false);
		}
		else
		{
			// When the goat ends, only the first button is restored, and only if the
			// PowerUpManager instance holds a power-up.
			button.gameObject.SetActive(PowerUpManager.Instance != null && PowerUpManager.Instance.HasPowerUp());
		}
	}
}
