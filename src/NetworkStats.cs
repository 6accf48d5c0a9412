/*
 * Once per second, reads the Photon peer's traffic statistics and fills UI texts with message
 * counts, packet counts, cumulative kilobytes, the byte growth since the previous refresh, host or
 * client status, the room's player count and the time spent in the room. OnEnable switches traffic
 * statistics on and sets the baseline time for the one-second gate. While the client is outside a
 * room the start time is reset on every frame, so the elapsed time counts from joining.
 * SwitchToHost asks for the local player to become master client and then raises OnSwitchToHost.
 */
using JalraRia.SwarmLogic;
using System;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;
using Object = System.Object;

using Debug = UnityEngine.Debug;

public class NetworkStats : MonoBehaviour
{
    public static NetworkStats Instance;
	public Text Total;
	public Text Time;
	public Text Messages;
	public Text Incoming;
	public Text Outcoming;
	public Text MasterClientText;
	public Text ClientAmountText;
	public Text TimeText;

	public delegate void OnSwitchToHostHandler();

	/// <summary>
	/// Raised only from SwitchToHost, and only when the local player was not already master client.
	/// </summary>
	public static event OnSwitchToHostHandler OnSwitchToHost;

	/// <summary>
	/// Time of the last full refresh; Update does nothing until one second has passed since it.
	/// </summary>
	private float lastTime = 0;
	/// <summary>
	/// Byte totals from the previous refresh, used for the per-refresh delta; both start at 0, so
	/// the first delta equals the whole total so far.
	/// </summary>
	private int lastBytesIn = 0, lastBytesOut = 0;

    private bool isConnected = false;

	private DateTime startTime;

	private void OnEnable()
	{
        Instance = this;
		PhotonNetwork.networkingPeer.TrafficStatsEnabled = true;
		lastTime = UnityEngine.Time.time;
	}

	public void Update()
	{

		// Resetting on every frame outside a room makes the displayed span start at the moment of
		// joining.
		if (!PhotonNetwork.inRoom)
		{
			startTime = DateTime.Now;
		}

		// Throttle: with lastTime at 10.0, the next refresh happens on the first frame where the
		// time is at least 11.0.
		if (UnityEngine.Time.time < lastTime + 1) 
			return;	

		var tgs = PhotonNetwork.networkingPeer.TrafficStatsGameLevel;
		// Returning here leaves lastTime unchanged, so the refresh is retried on the following
		// frame.
		if (tgs == null) 
			return;

		var timeToSend = PhotonNetwork.networkingPeer.TrafficStatsElapsedMs;
		// Integer division into whole seconds, with 0 raised to 1: 2500 ms gives 2 and 400 ms
		// gives 1.
		timeToSend /= 1000; if (timeToSend == 0) timeToSend = 1;

        Total.text = "Out " + tgs.TotalOutgoingMessageCount + " In: " + tgs.TotalIncomingMessageCount + " Sum:" + tgs.TotalMessageCount;

		// These are packet counts, not byte counts, and they are shown as the package numbers.
		var bytesIn = PhotonNetwork.networkingPeer.TrafficStatsIncoming.TotalPacketCount;
		var bytesOut = PhotonNetwork.networkingPeer.TrafficStatsOutgoing.TotalPacketCount;

		// Growth since the last refresh; because refreshes are about one second apart it is
		// displayed as bytes per second, e.g. totals of 50000 then 52048 give 2048.
		float diffIn = PhotonNetwork.networkingPeer.TrafficStatsIncoming.TotalPacketBytes - lastBytesIn;
		lastBytesIn = PhotonNetwork.networkingPeer.TrafficStatsIncoming.TotalPacketBytes;

		float diffOut = PhotonNetwork.networkingPeer.TrafficStatsOutgoing.TotalPacketBytes - lastBytesOut;
		lastBytesOut = PhotonNetwork.networkingPeer.TrafficStatsOutgoing.TotalPacketBytes;

		this.Messages.text = "Packages Out:" + bytesOut + " In :" + bytesIn;
		// Integer division by 1024, so 52048 bytes show as 50 kB.
		this.Incoming.text = "Bytes In: " + (lastBytesIn / 1024) + "kB ->  " + (diffIn).ToString("F1") + "Bytes/s";
        this.Outcoming.text = "Bytes Out: " + (lastBytesOut / 1024) + "kB -> " + (diffOut).ToString("F1") + "Bytes/s";


		// Overall connection status:
		MasterClientText.text = PhotonNetwork.isMasterClient ? "Status: Host" : "Status: Client"; 

		// In-Room Client/PhotonPlayer amount:
		ClientAmountText.text = "Clients: " + PhotonNetwork.playerList.Length;
		// Measured from startTime, which was last reset on the final frame before the room was
		// joined.
		TimeSpan span = DateTime.Now.Subtract(startTime);
		TimeText.text = "Time: " + span.Hours + "h : " + span.Minutes + "m : " + span.Seconds + "s"; 

		// Only advanced after a complete refresh, which sets the start of the next one-second
		// window.
		lastTime = UnityEngine.Time.time;
        if (SwarmsController.Instance)
        {
            Time.text = " Collisions: ";
        }
	}

    public void SwitchToHost()
    {
        // Already master: nothing is requested and the event is not raised.
        if (PhotonNetwork.isMasterClient)
        {
            return;
        }
        // The event fires right after this call returns, without waiting for the master change to
        // be confirmed.
        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        if (OnSwitchToHost != null)
        {
            OnSwitchToHost();
        }
    }
}
