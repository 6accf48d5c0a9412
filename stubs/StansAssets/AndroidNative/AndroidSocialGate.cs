// Stand-in for Stan's Assets Android Native's AndroidSocialGate and AN_PlusShareResult: a mail is handed to
// Application.OpenURL as a mailto: link; a share result says whether the share went through.
using System;
using SA.Common.Models;
using UnityEngine;

public class AN_PlusShareResult : Result
{
    public AN_PlusShareResult(bool isSucceeded) : base(isSucceeded) { }
}

public static class AndroidSocialGate
{
    // The chooser title has no place in a mailto: link.
    public static void SendMail(string subject, string body, string chooserTitle, string recipients)
    {
        Application.OpenURL("mailto:" + recipients + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
    }
}
