/*
 * Turns the tilt-shift image effect on only when the current quality is not High. The setting is
 * applied on enable and again after each save game loads.
 */
using JalraRia;
using UnityEngine;

public class HexMapCameraBlurQuality : MonoBehaviour
{
	[SerializeField] UnityStandardAssets.ImageEffects.PostEffectsBase tilftShift;

	

	void OnEnable()
	{
		HandleOnSaveGameLoaded();

		SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
	}

	void OnDisable()
	{
		SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
	}

	void HandleOnSaveGameLoaded()
	{
		if (OptionController.Instance == null)
			return;

		tilftShift.enabled = OptionController.Instance.CurrentQuality != Enums.Quality.High;
	}
}
