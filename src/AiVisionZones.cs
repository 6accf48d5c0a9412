/// <summary>
/// Plain data holder for four float distances; it has no behaviour.
/// </summary>
public class AiVisionZones
{
    #region Instance Attributes

    public float SwarmRadius;
    public float VisibilityDistance;
    public float AlertDistance;
    public float DangerDistance;

    #endregion
}
