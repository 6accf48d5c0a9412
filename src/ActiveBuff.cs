using System;

/// <summary>
/// A timed potion in effect: which potion, its effect and when it ends (UTC).
/// </summary>
public class ActiveBuff
{
    public int BuffId;
    public BuffEffect Effect;
    public DateTime BuffEnd;

    public TimeSpan GetTimeLeft()
    {
        TimeSpan left = BuffEnd - DateTime.UtcNow;
        return left > TimeSpan.Zero ? left : TimeSpan.Zero;
    }

    public bool IsExpired()
    {
        return DateTime.UtcNow >= BuffEnd;
    }
}
