// Stand-in for Stan's Assets Android Native's licence check (AN_LicenseManager, AN_LicenseRequestResult,
// AN_LicenseStatusCode): there is no store licensing service here, so every request answers not licensed.
using System;
using SA.Pattern;

public enum AN_LicenseStatusCode
{
    ALLOW,
    NOT_LICENSED,
}

public class AN_LicenseRequestResult
{
    public AN_LicenseRequestResult(AN_LicenseStatusCode status)
    {
        Status = status;
    }

    public AN_LicenseStatusCode Status { get; private set; }
}

public class AN_LicenseManager : Singleton<AN_LicenseManager>
{
    public static event Action<AN_LicenseRequestResult> OnLicenseRequestResult;

    public void StartLicenseRequest()
    {
        if (OnLicenseRequestResult != null)
            OnLicenseRequestResult(new AN_LicenseRequestResult(AN_LicenseStatusCode.NOT_LICENSED));
    }
}
