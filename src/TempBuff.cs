/// <summary>
/// A buff a group holds for a while in battle (from a rune stone): its type, its value (0.2 =
/// +20 %), its duration in seconds and its end on the Photon server clock.
/// </summary>
public class TempBuff
{
    public BuffEffect.BuffEffectType Type;
    public float BuffValue;
    public float Duration;
    public float EndTime;

    public bool IsExpired()
    {
        return Helpers.GetPhotonServerTime() >= EndTime;
    }
}
