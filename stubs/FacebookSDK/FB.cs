// Stand-in for the Facebook SDK for Unity (Facebook.Unity: FB, LoginResult, Utilities): there is no Facebook
// here, so the player is never logged in and a login answers cancelled.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public class LoginResult
    {
        public LoginResult(bool cancelled, string error)
        {
            Cancelled = cancelled;
            Error = error;
        }

        public bool Cancelled { get; private set; }
        public string Error { get; private set; }
    }

    public static class FB
    {
        public static bool IsLoggedIn { get { return false; } }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<LoginResult> callback)
        {
            if (callback != null)
                callback(new LoginResult(true, null));
        }

        // Never logged in, so there is no session to end.
        public static void LogOut()
        {
        }
    }

    public static class Utilities
    {
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Whole seconds since the Unix epoch.
        public static long TotalSeconds(DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }
    }
}
