/*
 * Plain record that pairs an id and swarm with attack time, distance and danger.
 */
using JalraRia.SwarmLogic;

public class Attacker
{
    #region Instance Attributes

    public int Id;
    public SwarmController Swarm;
    public float LastAttackTime;
    public float Distance;
    public float DangerLevel;

    #endregion
}
