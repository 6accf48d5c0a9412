// Stand-in for Unity's WWW (UnityEngine): URL escaping for real; a request reads a local file://
// address and fails for any other, since there is no network here. It is done at once.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            bytes = new byte[0];
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                if (File.Exists(path)) bytes = File.ReadAllBytes(path);
                else error = "Cannot open file " + path;
            }
            else error = "Cannot resolve destination host";
        }

        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return new Texture2D(); } }
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose() { }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }
}
