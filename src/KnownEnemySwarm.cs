/*
 * Plain record of an enemy swarm's id, controller reference and distance.
 */
using JalraRia.SwarmLogic;

public class KnownEnemySwarm
{
    #region Instance Attributes

    public int Id;
    public SwarmController Swarm;
    public float Distance;

    #endregion
}
