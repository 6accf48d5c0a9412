/// <summary>
/// The version of this build, read through TrackedBundleVersion.Instance.current.version. It is
/// the game assembly's version, which the project file sets.
/// </summary>
public class TrackedBundleVersion
{
    public static readonly TrackedBundleVersion Instance = new TrackedBundleVersion();

    public readonly TrackedBundleVersionInfo current =
        new TrackedBundleVersionInfo(typeof(TrackedBundleVersion).Assembly.GetName().Version.ToString());
}

public class TrackedBundleVersionInfo
{
    public readonly string version;

    public TrackedBundleVersionInfo(string version)
    {
        this.version = version;
    }
}
