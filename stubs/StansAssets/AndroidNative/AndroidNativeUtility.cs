// Stand-in for Stan's Assets Android Native's AndroidNativeUtility and AN_PackageCheckResult: no other app is
// installed here, so every package check answers not installed; the rating page goes to Application.OpenURL.
using System;
using SA.Common.Models;
using SA.Pattern;
using UnityEngine;

public class AN_PackageCheckResult : Result
{
    public AN_PackageCheckResult(string packageName, bool isInstalled) : base(isInstalled)
    {
        this.packageName = packageName;
    }

    public readonly string packageName;
}

public class AndroidNativeUtility : Singleton<AndroidNativeUtility>
{
    public static event Action<AN_PackageCheckResult> OnPackageCheckResult;

    public void CheckIsPackageInstalled(string packageName)
    {
        if (OnPackageCheckResult != null)
            OnPackageCheckResult(new AN_PackageCheckResult(packageName, false));
    }

    public static void OpenAppRatingPage(string url)
    {
        Application.OpenURL(url);
    }
}
