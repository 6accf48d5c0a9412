/*
 * Network bridge for the SwarmGroupController on the same GameObject: each Send method turns a
 * local command into a Photon RPC on this object's PhotonView, and each PunRPC method receives it
 * and forwards it to the controller, turning Vector2 values back into Vector3 and bytes back into
 * enums. Most commands target All, so the sender runs the handler as well; group state snapshots
 * go to Others, and an init request goes to the MasterClient, whose controller answers through
 * SendInitGroupUpdate with the requester's id. Outgoing snapshots identical to the previous one
 * are dropped, and incoming snapshots are accepted only with a newer timestamp. Each RPC name
 * string must match a handler method name below, or the call finds no receiver. Optional logging
 * writes one text file per view, with ">>>" for outgoing and "<<<" for incoming traffic.
 */
using JalraRia.ConquerObject;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Awake relies on this attribute, because GetComponent must find the controller that every handler
/// forwards to.
/// </summary>
[RequireComponent(typeof(SwarmGroupController))]
public class NetworkSwarmGroup : Photon.MonoBehaviour
{
    /// <summary>
    /// Forced off in Awake outside the editor; it can also be switched on later through the context
    /// menu.
    /// </summary>
    public bool LoggingEnabled = false;

    /// <summary>
    /// Within this class the value passed to SendGroupUpdate only appears in the log line and is
    /// not transmitted.
    /// </summary>
    public enum RequestType
    {
        MoveToPoint,
        StoppMovement,
        Split,
        Merge,
        Formation,
        Update,
        RangeAttack,
        Fight,
        Teleport,
    }

    private SwarmGroupController swarmGroupController;
    /// <summary>
    /// The last snapshot actually sent; it starts empty, so an empty first snapshot is blocked
    /// while any non-empty one goes through.
    /// </summary>
    private byte[] lastSendGroupUpdate = new byte[0];
    /// <summary>
    /// Timestamp of the newest accepted snapshot; starting at 0 lets any first snapshot with a
    /// positive timestamp through.
    /// </summary>
    private double lastReceivePackage = 0;
    /// <summary>
    /// Opened only when logging is enabled, and every write is guarded by LoggingEnabled.
    /// </summary>
    private StreamWriter trafficWriter;

    private void Awake()
    {
        this.swarmGroupController = GetComponent<SwarmGroupController>();

        if (!Application.isEditor)
        {
            // Logging is editor-only, whatever value was serialized on the component.
            LoggingEnabled = false;
        }

        if (LoggingEnabled)
        {
            EnableLogging();
        }
    }

    [ContextMenu("Enable Logging")]
    private void EnableLogging()
    {
        LoggingEnabled = true;
        // One file per view in the working directory, e.g. view 1001 writes "SwarmGroup_1001.txt";
        // an existing file of that name is overwritten.
        trafficWriter = new StreamWriter("SwarmGroup_" + photonView.viewID + ".txt");
    }


    private void OnApplicationQuit()
    {
        if (LoggingEnabled)
            trafficWriter.Close();
    }

    private void OnDestroy()
    {
        // Only the owner's destroy closes the writer here; OnApplicationQuit closes it regardless
        // of ownership.
        if (!photonView.isMine) return;
        if (LoggingEnabled) trafficWriter.Close();
    }


    // General
    public void SendOnSwarmMove(Vector3 tapPosition)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendOnSwarmMove: " + tapPosition + " " + this.name);
        // Sent to All, so the local group moves through the same RequestOnMoveToPoint path as
        // remote copies; the position goes in two-component form and is restored by
        // Vector2ToVector3.
        PhotonNetwork.RPC(photonView, "RequestOnMoveToPoint", PhotonTargets.All, false, Helpers.Vector3ToVector2(tapPosition));
    }

    public void SendOnSwarmStop(Vector3 tapPosition)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendOnSwarmStop: " + this.name);
        // The stop position travels with the command so every client halts at the same point.
        PhotonNetwork.RPC(photonView, "RequestOnStoppGroupMovement", PhotonTargets.All, false, Helpers.Vector3ToVector2(tapPosition));
    }

    public void SendSplit()
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendSplit: " + this.name);
        // No payload; each receiver performs the split itself.
        PhotonNetwork.RPC(photonView, "RequestOnSplit", PhotonTargets.All, false);
    }

    public void SendPrepareRangeAttack()
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendPrepareRangeAttack: " + this.name);
        // Prepare and fire are two separate RPCs; this one only starts the preparation on every
        // client.
        PhotonNetwork.RPC(photonView, "RequestOnRangeAttack", PhotonTargets.All, false);
    }

    public void SendFireRangeAttack(Vector3 targetPos)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendFireRangeAttack: " + this.name + " " + targetPos);
        // The second half of the range attack, carrying the target in two-component form.
        PhotonNetwork.RPC(photonView, "RequestOnFiredRangeAttack", PhotonTargets.All, false, Helpers.Vector3ToVector2(targetPos));
    }

    public void SendPrepareHeroRangeAttack(int skillID)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendPrepareHeroRangeAttack: " + this.name + ", " + skillID);
        PhotonNetwork.RPC(photonView, "RequestOnHeroRangeAttack", PhotonTargets.All, false, skillID);
    }

    public void SendFireHeroRangeAttack(byte skillEffectType, bool isFullUpgrade)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendFireRangeAttack: " + this.name + ", " + skillEffectType);
        // Both arguments travel as they are; the handler passes the byte to the controller without
        // casting it.
        PhotonNetwork.RPC(photonView, "RequestOnFiredHeroRangeAttack", PhotonTargets.All, false, skillEffectType, isFullUpgrade);
    }

    public void SendPrepareTeleport(int skillID)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendPrepareTeleport: " + this.name + ", " + skillID);
        PhotonNetwork.RPC(photonView, "RequestOnPrepareTeleport", PhotonTargets.All, false, skillID);
    }

    public void SendStartActivateTerrorGoat(Vector2 startPosition, Vector2 startDirection)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendStartActivateTerrorGoat: " + this.name + ", " + startPosition + ","+ startDirection);
        // Both vectors are sent as Vector2 unchanged and converted to Vector3 only on arrival.
        PhotonNetwork.RPC(photonView, "RequestOnSendStartActivateTerrorGoat", PhotonTargets.All, false, startPosition, startDirection);
    }

    public void SendOnTerrorGoatMove(Vector3 direction)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendOnTerrorGoatMove: " + direction + ", " + this.name);
        PhotonNetwork.RPC(photonView, "RequestSendOnTerrorGoatMove", PhotonTargets.All, false, Helpers.Vector3ToVector2(direction));
    }

    public void SendOnTerrorGoatExplode(Vector3 position)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendOnTerrorGoatExplode: " + position + ", " + this.name);
        PhotonNetwork.RPC(photonView, "RequestSendOnTerrorGoatExplode", PhotonTargets.All, false, Helpers.Vector3ToVector2(position));
    }

    public void SendTerrorGoatDeactivate()
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendTerrorGoatDeactivate: " + this.name);
        PhotonNetwork.RPC(photonView, "RequestOnTerrorGoatDeactivate", PhotonTargets.All, false);
    }

    public void SendTeleport(Vector3 targetPos)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendTeleport: " + this.name + " " + targetPos);
        PhotonNetwork.RPC(photonView, "RequestOnTeleport", PhotonTargets.All, false, Helpers.Vector3ToVector2(targetPos));
    }

    public void SendDropPoisonCloud(Vector3 targetPos)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendDropPoisonCloud: " + this.name + ", " + targetPos);
        // Unlike the other positions, this one is sent as a full Vector3, and its handler takes a
        // Vector3 too.
        PhotonNetwork.RPC(photonView, "RequestOnDropPoisonCloud", PhotonTargets.All, false, targetPos);
    }

    public void SendUseHeroSkill(int heroSkillID)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendUseHeroSkill: " + this.name + " " + heroSkillID);
        PhotonNetwork.RPC(photonView, "RequestUseHeroSkill", PhotonTargets.All, false, heroSkillID);
    }

    public void SendDestroyOnMerge(int winnerID, Vector3 lastSwarmPosition, SwarmController.HitByType hitByType = SwarmController.HitByType.None)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendDestroyOnMerge: " + this.name);
        // The enum is sent as a byte and cast back to HitByType in RequestDestroyOnMerge.
        PhotonNetwork.RPC(photonView, "RequestDestroyOnMerge", PhotonTargets.All, false, winnerID, Helpers.Vector3ToVector2(lastSwarmPosition), (byte)hitByType);
    }

    public void SendDeactivateSwarm(int swarmID, bool isSwarmMerge)
    {
        // Only the master client may deactivate swarms; on any other client the call returns
        // silently.
        if (!PhotonNetwork.isMasterClient) return;

        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendDestroySwarm: " + this.name + " " + swarmID);
        // The bool goes out as byte 1 or 0 and is decoded with "== 1" in RequestDeactivateSwarm.
        PhotonNetwork.RPC(photonView, "RequestDeactivateSwarm", PhotonTargets.All, false, swarmID, isSwarmMerge ? (byte)1 : (byte)0);
    }

	// Updates
	public void SendInitGroupUpdate(byte[] bytes, int targetId)
	{
		if (LoggingEnabled)
		{
            string logString = string.Empty;
			// Decimal byte values are joined with no separator, so {1, 23} and {12, 3} both log as
			// "123".
			for (int i = 0; i < bytes.Length; i++)
			{
			    logString += bytes[i];
			}

			trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendInitGroupUpdate: " + logString);
		}

        // Sent to Others with the requester's id attached; every receiver hands both to the
        // controller.
        PhotonNetwork.RPC(photonView, "OnInitGroupUpdate", PhotonTargets.Others, false, bytes, targetId);
    }

    public void SendRequestOnGroupInit(int targetId)
    {
        if (LoggingEnabled) trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendRequestOnGroupInit: " + this.name);

	    // Only the master client receives this; its controller then builds the state for the
	    // player with targetId.
	    PhotonNetwork.RPC(photonView, "OnRequestInitGroupUpdate", PhotonTargets.MasterClient, false, targetId);
    }

	public void SendGroupUpdate(byte[] bytes, RequestType requestType)
    {

        // A snapshot byte-for-byte equal to the last one sent is not resent; the comparison runs
        // before logging, so blocked sends are logged too.
        if (lastSendGroupUpdate.SequenceEqual(bytes))
        {
            if (LoggingEnabled) trafficWriter.WriteLine("Blocked SendGroupUpdate");
            return;
        }

        if (LoggingEnabled)
        {
            string logString = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            { 
                logString += bytes[i];
            }

            trafficWriter.WriteLine(">>> " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " SendGroupUpdate: " + requestType + " " + logString);
        }

	    // Snapshots go to Others only, so the sender never applies its own update.
	    PhotonNetwork.RPC(photonView, "OnGroupUpdate", PhotonTargets.Others, false, bytes);
	    // Stored only after a real send, so a blocked call never changes the comparison baseline.
	    lastSendGroupUpdate = bytes;
    }

    public void SendRespawn(Vector2 pos, byte legions, byte heroID, bool isBot)
    {
        // The position is already a Vector2 and is sent unchanged; this command and the ones below
        // are not logged.
        PhotonNetwork.RPC(photonView, "RequestRespawn", PhotonTargets.All, false, pos, legions, heroID, isBot);
    }

    public void SendMergeSwarms(int swarmID1, int swarmID2)
    {
        PhotonNetwork.RPC(photonView, "RequestMergeSwarms", PhotonTargets.All, false, swarmID1, swarmID2);
    }

    public void SendFightSwarms(int swarmID1, int swarmID2, bool isSwarmStunned, int damage = 0, SwarmController.FightType fightType = SwarmController.FightType.Normal)
    {
        // The enum travels as a byte and is cast back in RequestFightSwarms; damage defaults to 0
        // and the type to Normal.
        PhotonNetwork.RPC(photonView, "RequestFightSwarms", PhotonTargets.All, false, swarmID1, swarmID2, isSwarmStunned, damage, (byte)fightType);
    }

    public void SendHitByTerrorGoat(int swarmID, int terrorGoatGroupId, Vector3 collisionPosition, int boidDamage, int energyDamage)
    {
        PhotonNetwork.RPC(photonView, "RequestHitByTerrorGoat", PhotonTargets.All, false, swarmID, terrorGoatGroupId, Helpers.Vector3ToVector2(collisionPosition), boidDamage, energyDamage);
    }

    public void SendPowerUpUsed(PowerUp.PowerUpType powerUpType, UnityEngine.Vector3 position)
    {
        PhotonNetwork.RPC(photonView, "RequestPowerUpUsed", PhotonTargets.All, false, (byte)powerUpType, Helpers.Vector3ToVector2(position));
    }

    // Update all Clients.
    [PunRPC]
    private void OnRequestInitGroupUpdate(int targetId)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " OnInitGroupUpdate: " + this.name);
        // Runs on the master client, which asks its controller to prepare a full update for the
        // requesting player.
        swarmGroupController.RequestOnGroupUpdateForNewPlayer(targetId);
    }

    [PunRPC]
    private void OnInitGroupUpdate(byte[] groupPackageBytes, int targetId)
    {
        // Init packages bypass the timestamp check in OnGroupUpdate and do not advance
        // lastReceivePackage.
        var groupPackage = GroupPackage.ReadBytes(groupPackageBytes);
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " OnInitGroupUpdate: " + groupPackage.ToString());
        swarmGroupController.OnInitGroupUpdate(groupPackage, targetId);
    }

    [PunRPC]
    private void OnGroupUpdate(byte[] groupPackageBytes)
    {
        var groupPackage = GroupPackage.ReadBytes(groupPackageBytes);
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " OnGroupUpdate: " + groupPackage.RequestType);

        // Strictly newer only: with 5.2 stored, packages stamped 5.1 or 5.2 are discarded, while
        // 5.3 is applied and becomes the new mark.
        if (groupPackage.Timestamp > this.lastReceivePackage)
        {
            this.lastReceivePackage = groupPackage.Timestamp;
            this.swarmGroupController.OnGroupUpdate(groupPackage);
        }
        else if (LoggingEnabled)
        {
            trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " OnGroupUpdate: throw away!");
        }
    }

    // Restlicher Command-Kram.
    [PunRPC]
    private void RequestOnMoveToPoint(Vector2 targetPosition)
    {
        if(LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnMoveToPoint: " + this.name + " " + targetPosition);
        // Reached on every client, the sender included, because SendOnSwarmMove targets All.
        this.swarmGroupController.RequestOnMoveToPoint(Helpers.Vector2ToVector3(targetPosition));
    }

    [PunRPC]
    private void RequestOnStoppGroupMovement(Vector2 targetPosition)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnStoppGroupMovement: " + this.name);
        this.swarmGroupController.RequestOnStoppGroupMovement(Helpers.Vector2ToVector3(targetPosition));
    }

    [PunRPC]
    private void RequestOnSplit()
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnSplit: " + this.name);
        this.swarmGroupController.RequestOnSplit();
    }

    [PunRPC]
    private void RequestOnRangeAttack()
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnRangeAttack: " + this.name);
        this.swarmGroupController.RequestPrepareRangeAttack();
    }

    [PunRPC]
    private void RequestOnFiredRangeAttack(Vector2 targetPos)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnFiredRangeAttack: " + this.name);
        this.swarmGroupController.RequestFireRangeAttack(Helpers.Vector2ToVector3(targetPos));
    }

    [PunRPC]
    private void RequestOnHeroRangeAttack(int skillID)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnHeroRangeAttack: " + this.name + "," + skillID);
        this.swarmGroupController.RequestPrepareHeroRangeAttack(skillID);
    }

    [PunRPC]
    private void RequestOnFiredHeroRangeAttack(byte skillEffectType, bool isFullUpgrade)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnFiredHeroRangeAttack: " + this.name + "," + skillEffectType);
        this.swarmGroupController.RequestFireHeroRangeAttack(skillEffectType, isFullUpgrade);
    }

    [PunRPC]
    private void RequestOnPrepareTeleport(int skillID)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnPrepareTeleport: " + this.name + "," + skillID);
        this.swarmGroupController.RequestPrepareTeleport(skillID);
    }

    [PunRPC]
    private void RequestOnSendStartActivateTerrorGoat(Vector2 startPosition, Vector2 startDirection)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnSendStartActivateTerrorGoat: " + this.name + "," + startPosition + "," + startDirection);
        this.swarmGroupController.RequestStartActivateTerrorGoat(Helpers.Vector2ToVector3(startPosition), Helpers.Vector2ToVector3(startDirection));
    }

    [PunRPC]
    private void RequestSendOnTerrorGoatMove(Vector2 direction)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestSendOnTerrorGoatMove: " + this.name + "," + direction);
        this.swarmGroupController.RequestSendOnTerrorGoatMove(Helpers.Vector2ToVector3(direction));
    }

    [PunRPC]
    private void RequestSendOnTerrorGoatExplode(Vector2 position)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestSendOnTerrorGoatExplode: " + this.name + "," + position);
        this.swarmGroupController.RequestSendOnTerrorGoatExplode(Helpers.Vector2ToVector3(position));
    }
    
    [PunRPC]
    private void RequestOnTerrorGoatDeactivate()
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnTerrorGoatDeactivate: " + this.name);
        this.swarmGroupController.RequestOnTerrorGoatDeactivate();
    }

    [PunRPC]
    private void RequestOnTeleport(Vector2 targetPosition)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnTeleport: " + this.name + "," + targetPosition);
        this.swarmGroupController.RequestOnTeleportToPoint(Helpers.Vector2ToVector3(targetPosition));
    }

    [PunRPC]
    private void RequestOnDropPoisonCloud(Vector3 targetPosition)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnDropPoisonCloud: " + this.name + "," + targetPosition);
        // The Vector3 is used directly, matching SendDropPoisonCloud, which sends it without
        // conversion.
        this.swarmGroupController.RequestOnDropPoisonCloud(targetPosition);
    }

    [PunRPC]
    private void RequestUseHeroSkill(int heroSkillID)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestUseHeroSkill: " + this.name + " " + heroSkillID);
        this.swarmGroupController.RequestUseHeroSkill(heroSkillID);
    }

    [PunRPC]
    private void RequestDestroyOnMerge(int winnerID, Vector2 lastSwarmPositon, byte hitByType)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestDestroyOnMerge: " + this.name);
        // The byte is cast back to HitByType, reversing the cast in SendDestroyOnMerge.
        this.swarmGroupController.RequestDestroyOnMerge(winnerID, Helpers.Vector2ToVector3(lastSwarmPositon), (SwarmController.HitByType)hitByType);
    }

    [PunRPC]
    private void RequestDeactivateSwarm(int swarmID, byte isSwarmMerge)
    {
        if (LoggingEnabled) trafficWriter.WriteLine("<<< " + System.DateTime.Now.ToString("hh:mm:ss:ms") + " RequestDeactivateSwarm: " + this.name + " " + swarmID);
        // Decodes the byte from SendDeactivateSwarm: 1 means a merge, and any other value is
        // treated as false.
        this.swarmGroupController.RequestDeactivateSwarm(swarmID, isSwarmMerge == 1);
    }

    [PunRPC]
    private void RequestRespawn(Vector2 pos, byte legions, byte heroID, bool isBot)
    {
        // The position reaches the controller as a Vector2, with no conversion on either side.
        this.swarmGroupController.RequestRespawn(pos, legions, heroID, isBot);
    }
    
    [PunRPC]
    private void RequestMergeSwarms(int swarmID1, int swarmID2)
    {
        this.swarmGroupController.RequestMergeSwarms(swarmID1, swarmID2);
    }

    [PunRPC]
    private void RequestFightSwarms(int swarmID1, int swarmID2, bool isSwarmStunned, int damage, byte fightType)
    {
        // The byte is cast back to FightType, reversing the cast in SendFightSwarms.
        this.swarmGroupController.RequestFightSwarms(swarmID1, swarmID2, isSwarmStunned, damage, (SwarmController.FightType)fightType);
    }

    [PunRPC]
    private void RequestHitByTerrorGoat(int swarmId, int terrorGoatGroupId, Vector2 collisionPosition, int boidDamage, int energyDamage)
    {
        this.swarmGroupController.RequestHitByTerrorGoat(swarmId, terrorGoatGroupId, Helpers.Vector2ToVector3(collisionPosition), boidDamage, energyDamage);
    }

    [PunRPC]
    private void RequestPowerUpUsed(byte powerUpType, Vector2 position)
    {
        // The byte is cast back to PowerUpType and the position is restored to a Vector3.
        this.swarmGroupController.RequestPowerUpUsed((PowerUp.PowerUpType)powerUpType, Helpers.Vector2ToVector3(position));
    }
}
