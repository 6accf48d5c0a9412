// Stand-in for Stan's Assets iOS Native's ISN_CheckUrlResult and ISN_LocalNotification: the result of a URL
// scheme check (no app answers one here, so it is not installed) and a local notification by its id.
using SA.Common.Models;

public class ISN_CheckUrlResult : Result
{
    public ISN_CheckUrlResult(string url, bool isInstalled) : base(isInstalled)
    {
        this.url = url;
    }

    public readonly string url;
}

public class ISN_LocalNotification
{
    public int Id { get; private set; }
}
