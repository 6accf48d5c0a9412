using SA.Pattern;
using UnityEngine;
public class AppPackageController : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake, so a reader running before this object's Awake sees null or an earlier
    /// instance.
    /// </summary>
    public static AppPackageController Instance;
    /// <summary>
    /// Each flag stays false until its matching result arrives, so an early read reports false.
    /// </summary>
    public bool IsFacebookMessengerInstalled = false;
    public bool IsFacebookInstalled = false;
    public bool IsWhatsAppInstalled = false;

    private void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        // Subscribing before the checks means a result raised during the check call is still
        // caught.
        AndroidNativeUtility.OnPackageCheckResult += HandleOnPackageCheckResult;
        AndroidNativeUtility.Instance.CheckIsPackageInstalled("com.facebook.orca");
        AndroidNativeUtility.Instance.CheckIsPackageInstalled("com.facebook.katana");
        AndroidNativeUtility.Instance.CheckIsPackageInstalled("com.whatsapp");


    }


    void HandleOnPackageCheckResult(AN_PackageCheckResult res)
    {
        // A result whose package name is not one of these three changes no flag.
        switch (res.packageName)
        {
            case "com.facebook.orca":
                if (res.IsSucceeded)
                {
                    IsFacebookMessengerInstalled = true;
                }
                else
                {
                    IsFacebookMessengerInstalled = false;
                }
                break;
            case "com.facebook.katana":
                if (res.IsSucceeded)
                {
                    IsFacebookInstalled = true;
                }
                else
                {
                    IsFacebookInstalled = false;
                }
                break;
            case "com.whatsapp":
                if (res.IsSucceeded)
                {
                    IsWhatsAppInstalled = true;
                }
                else
                {
                    IsWhatsAppInstalled = false;
                }
                break;
        }
    }
    void HandleOnUrlCheckResultAction(ISN_CheckUrlResult result)
    {
        // URLs are matched exactly, so any other string leaves both flags unchanged.
        switch (result.url)
        {
            case "fb://":
                if (result.IsSucceeded)
                {
                    IsFacebookInstalled = true;
                }
                else
                {
                    IsFacebookInstalled = false;
                }
                break;

            case "whatsapp://":
                if (result.IsSucceeded)
                {
                    IsWhatsAppInstalled = true;
                }
                else
                {
                    IsWhatsAppInstalled = false;
                }
                break;
        }

    }
}
