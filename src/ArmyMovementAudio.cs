/*
 * Plays the looping running sound and the move-order responses for the swarm group on the same
 * GameObject. Start gets the shared audio system, adds a local AudioSource and finds the
 * SwarmGroupController. The handlers added in OnEnable ignore any event whose id differs from that
 * controller's group id. Output volume is a tweened base volume multiplied by a distance factor,
 * and pitch is blended when a split starts and ends. OnDisable removes the same handlers from the
 * static events, so a disabled object receives none.
 */
using JalraRia.ConquerObject;
using DG.Tweening;
using UnityEngine;

public class ArmyMovementAudio : MonoBehaviour
{
	private Audio audioSystem;
	private AudioSource audioSource;

	private SwarmGroupController mySwarmGroupController;
	/// <summary>
	/// Ranges from 0 to 1 and starts at 1, so volume is unscaled until a distance has been
	/// measured.
	/// </summary>
	private float volumeDistanceScale = 1f;
	private float volume = 1f;

	private float armyDistance;

	private SoundId[] armyTapSounds = new SoundId[] {
		SoundId.VikingTap01,
		SoundId.VikingTap02,
		SoundId.VikingTap03,
		SoundId.VikingTap04
	};

	/// <summary>
	/// Starts at 0, so the first response can play once Time.time reaches the minimum gap.
	/// </summary>
	private float lastArmyMovementResponseTime;

	private void Start()
	{
		audioSystem = AudioLocator.GetAudio();
		CreateLocalAudioSource();
		mySwarmGroupController = GetComponent<SwarmGroupController>();
	}

	private void OnEnable()
	{
		SwarmGroupController.OnNewSwarmGroupMoveOrder += OnSwarmGroupMoveOrder;
		SwarmGroupController.OnSwarmCenterUpdated += OnSwarmCenterUpdated;

		SwarmGroupController.OnGroupSplitStarted += OnGroupSplitStarted;
		SwarmGroupController.OnGroupSplitEnded += OnGroupSplitEnded;

		SwarmController.OnWholeSwarmGroupStopped += OnWholeSwarmGroupStopped;

		PowerUp.OnPowerUpCollected += OnPowerUpConsumed;
	}

	private void OnDisable()
	{
		SwarmGroupController.OnNewSwarmGroupMoveOrder -= OnSwarmGroupMoveOrder;
		SwarmGroupController.OnSwarmCenterUpdated -= OnSwarmCenterUpdated;

		SwarmGroupController.OnGroupSplitStarted -= OnGroupSplitStarted;
		SwarmGroupController.OnGroupSplitEnded -= OnGroupSplitEnded;

		SwarmController.OnWholeSwarmGroupStopped -= OnWholeSwarmGroupStopped;

		PowerUp.OnPowerUpCollected -= OnPowerUpConsumed;
	}

	private void CreateLocalAudioSource()
	{
		// Adding the source at runtime gives each instance its own; setting the clip and loop does
		// not start playback.
		audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.outputAudioMixerGroup = audioSystem.GetEffectAudioGroup();
		audioSource.clip = audioSystem.GetAudioClip(SoundId.Running);
		audioSource.loop = true;
		audioSource.volume = 1f;
	}

	private bool EventOnScreen(Vector3 origin)
	{
		if (SwarmIndicatorController.Instance != null)
		{
			if (SwarmIndicatorController.Instance.IsWithingCameraBounds(origin))
			{
				return true;
			}
		}

		return false;
	}

	private void OnPowerUpConsumed(int consumerId, PowerUp.PowerUpType powerUpType, Vector3 origin, bool randomize)
	{
		// OnEnable subscribes before Start assigns the controller, so handlers can run while it is
		// still null; this check covers that gap.
		if (mySwarmGroupController == null)
		{
			return;
		}

		if (consumerId != mySwarmGroupController.GetGroupId())
		{
			return;
		}
	}


	private void PlayLocalArmyMovementResponseSound()
	{
		// Rate limit: with a gap of 1.5 s and a last sound at t=10, orders before t=11.5 play
		// nothing.
		if (Time.time >= lastArmyMovementResponseTime + Balancing.Instance.MinTimeBetweenArmyResponseSounds)
		{
			lastArmyMovementResponseTime = Time.time;
			// 50/50 trs hero attack sound or normal dostane rozkaz sound 
			if (Random.value > 0.5f)
			{
				// With no current hero the order stays silent, although the timer was already
				// updated.
				Hero hero = Player.Instance.CurrentNation.GetCurrentHero();
				if (hero != null)
				{
					hero.PlayHeroMoveOrderSound();
				}
			}
			else
			{
				// Random.Range with ints excludes the upper bound, so the index is 0 to 3.
				audioSystem.PlaySound(armyTapSounds[Random.Range(0, armyTapSounds.Length)]);
			}
		}
	}

	private void PlayRandomHeroResponseSound(SoundId[] tapSounds)
	{
		int rand = UnityEngine.Random.Range(0, tapSounds.Length);
		audioSystem.PlaySound(tapSounds[rand]);
	}

	private void OnSwarmCenterUpdated(int ownerId, Vector3 enemySwarmCenterPosition)
	{
		if (mySwarmGroupController == null)
		{
			return;
		}

		if (ownerId != mySwarmGroupController.GetGroupId())
		{
			return;
		}

		// Distance is measured only for groups other than SwarmGroupController.Instance, so that
		// group keeps a distance factor of 1.
		if (SwarmGroupController.Instance != null)
		{
			// calculate volume
			if (ownerId != SwarmGroupController.Instance.GetGroupId())
			{
				CalculateVolumeDistanceScale(SwarmGroupController.Instance.GetGroupCenter(), enemySwarmCenterPosition);
			}
		}
	}

	/// <summary>
	/// Past ArmySoundCutoffDistance the factor is set to 0 directly. Inside it, Helpers.FXLinear
	/// maps the range 0 to cutoff onto outputs 1 to 0. UpdateVolume then applies the result
	/// immediately.
	/// </summary>
	private void CalculateVolumeDistanceScale(Vector3 playerPosition, Vector3 enemyPosition)
	{
		armyDistance = Vector3.Distance(playerPosition, enemyPosition);

		if (armyDistance > Balancing.Instance.ArmySoundCutoffDistance)
		{
			volumeDistanceScale = 0f;
		}
		else
		{
			volumeDistanceScale =
				Helpers.FXLinear(
					armyDistance,
					0f,
					Balancing.Instance.ArmySoundCutoffDistance,
					1f,
					0f,
					true
				);
		}

		UpdateVolume();
	}

	private void OnSwarmGroupMoveOrder(int ownerId, Vector3 targetPoint)
	{
		if (mySwarmGroupController == null)
		{
			return;
		}

		if (ownerId != mySwarmGroupController.GetGroupId())
		{
			return;
		}

		// Only the group whose id equals the local Photon player's ID plays response sounds.
		if (ownerId == PhotonNetwork.player.ID)
		{
			PlayLocalArmyMovementResponseSound();
		}
	}

	private void PlaySpeedUpMovementAudioSequence()
	{
		if (!audioSource.isPlaying)
		{
			audioSource.Play();
		}

		DOTween.Kill("VolumeChange");
		DOTween.To(SetVolume, 0.5f, 1.0f, 2f).OnComplete(VolumeRiseTweenDone).SetId("VolumeChange");
	}

	private void VolumeRiseTweenDone()
	{
		DOTween.Kill("VolumeChange");
		DOTween.To(SetVolume, 1.0f, 0.5f, 2f).SetId("VolumeChange");
	}

	/// <summary>
	/// Tweens the base volume from the source's current volume down to 0.5 over 0.5 s, then stops
	/// the source in VolumeArmyStopDone.
	/// </summary>
	private void OnWholeSwarmGroupStopped(int ownerId)
	{
		if (mySwarmGroupController == null)
		{
			return;
		}

		if (ownerId != mySwarmGroupController.GetGroupId())
		{
			return;
		}

		// celá armáda zastavila, zeslabit a pak vypnout
		DOTween.To(SetVolume, audioSource.volume, 0.5f, 0.5f).OnComplete(VolumeArmyStopDone).SetId("VolumeChange");
	}

	private void VolumeArmyStopDone()
	{
		// Kills any tween still tagged VolumeChange so it cannot keep setting volume after the
		// source stops.
		DOTween.Kill("VolumeChange");
		audioSource.Stop();
	}

	private void SetVolume(float newVolume)
	{
		volume = newVolume;
		UpdateVolume();
	}

	private void UpdateVolume()
	{
		// Example: a base volume of 0.5 and a factor of 0.4 give 0.2. It runs whenever either part
		// changes.
		audioSource.volume = volume * volumeDistanceScale;
	}

	private void OnGroupSplitStarted(int groupId)
	{
		if (mySwarmGroupController == null)
		{
			return;
		}

		if (groupId != mySwarmGroupController.GetGroupId())
		{
			return;
		}

		// Blends over 0.5 s to the balancing pitch during a split; OnGroupSplitEnded returns it to
		// 1.
		BlendPitchTo(Balancing.Instance.SplitWalkSoundPitch, 0.5f);
	}

	private void OnGroupSplitEnded(int groupId)
	{
		if (mySwarmGroupController == null)
		{
			return;
		}

		if (groupId != mySwarmGroupController.GetGroupId())
		{
			return;
		}

		BlendPitchTo(1f, 0.5f);
	}

	private void BlendPitchTo(float newPitch, float time)
	{
		// Killing the running pitch tween first means a split that ends mid-blend starts from the
		// current pitch without two tweens competing.
		DOTween.Kill("BlendPitch");
		DOTween.To(SetPitch, audioSource.pitch, newPitch, time).SetId("BlendPitch");
	}

	private void SetPitch(float pitch)
	{
		audioSource.pitch = pitch;
	}
}
