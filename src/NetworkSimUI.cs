/*
 * Mirrors the Photon peer's round-trip time into UI text every frame and, while network simulation
 * is on, copies the lag, jitter and loss sliders into the peer's simulation settings, using each
 * value for both the incoming and the outgoing direction. Awake publishes the static instance and
 * OnEnable binds Peer to PhotonNetwork.networkingPeer, which Update then reads. The swarm package
 * slider is read every frame even when simulation is off, and its count is exposed through
 * GetDummyPackageCount.
 */
using System;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Object = System.Object;

using Debug = UnityEngine.Debug;

public class NetworkSimUI : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened component wins.
	/// </summary>
	public static NetworkSimUI Instance;
	public Text TextRtt;
	public Text TextLag;
	public Slider SliderLag;
	public Text TextJit;
	public Slider SliderJit;
	public Text TextLoss;
	public Slider SliderLoss;
    public Text DummyPackageCountText;
    public Slider DummyPackageCountSlider;
    /// <summary>
    /// Refreshed from the slider on every Update; it stays 0 until the first Update has run.
    /// </summary>
    private int dummyPackageCount = 0;

	public PhotonPeer Peer { get; set; }

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		// Update dereferences Peer on every frame, so the peer must be bound here before the first
		// Update.
		this.Peer = PhotonNetwork.networkingPeer;
	}

	private void Update()
	{
		this.TextRtt.text = string.Format("Rtt:{0,4} +/-{1,3}", this.Peer.RoundTripTime, this.Peer.RoundTripTimeVariance);
        // The cast truncates the slider value, so 3.7 becomes 3.
        dummyPackageCount = (int)DummyPackageCountSlider.value;
        DummyPackageCountText.text = "Swarm Packages (a 27 Byte): " + dummyPackageCount;
		// While simulation is off the sliders still update nothing on the peer, and the settings
		// applied earlier stay as they were.
		if (!this.Peer.IsSimulationEnabled)
		{
			return;
		}

		float value = this.SliderLag.value;
		this.TextLag.text = "Lag : " + value;
		// Truncated and applied symmetrically: a slider at 120.6 sets both incoming and outgoing
		// lag to 120.
		this.Peer.NetworkSimulationSettings.IncomingLag = (int)value;
		this.Peer.NetworkSimulationSettings.OutgoingLag = (int)value;

		float value2 = this.SliderJit.value;
		this.TextJit.text = "Jit : " + value2;
		this.Peer.NetworkSimulationSettings.IncomingJitter = (int)value2;
		this.Peer.NetworkSimulationSettings.OutgoingJitter = (int)value2;

		float value3 = this.SliderLoss.value;
		this.TextLoss.text = "Loss : " + value3;
		this.Peer.NetworkSimulationSettings.IncomingLossPercentage = (int)value3;
		this.Peer.NetworkSimulationSettings.OutgoingLossPercentage = (int)value3;
	}

	/// <summary>
	/// Only toggles the peer flag; slider values are pushed by Update from the next frame on once
	/// this is true.
	/// </summary>
	public void ActionSimulateToggle(bool toogle)
	{
		this.Peer.IsSimulationEnabled = toogle;
	}

    public int GetDummyPackageCount()
    {
        return dummyPackageCount;
    }
}
