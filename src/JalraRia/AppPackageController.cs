/*
 * Records whether certain other apps are installed on an Android device. Start subscribes to the
 * native package-check event and asks about three package identifiers. Each answer arrives later
 * through HandleOnPackageCheckResult, which sets the flag that matches the package name, so every
 * flag stays false until its answer comes in.
 */
using SA.Common.Models;
using SA.Common.Pattern;
using UnityEngine;

namespace JalraRia
{
	public class AppPackageController : MonoBehaviour
	{
		private void Awake()
		{
			// The last instance to wake becomes the shared Instance.
			AppPackageController.Instance = this;
		}

		private void Start()
		{
			AndroidNativeUtility.OnPackageCheckResult += this.HandleOnPackageCheckResult;
			Singleton<AndroidNativeUtility>.Instance.CheckIsPackageInstalled("com.facebook.orca");
			Singleton<AndroidNativeUtility>.Instance.CheckIsPackageInstalled("com.facebook.katana");
			Singleton<AndroidNativeUtility>.Instance.CheckIsPackageInstalled("com.whatsapp");
		}

		/// <summary>
		/// The check's success flag is taken as the installed state; a null or unrecognized package
		/// name is ignored.
		/// </summary>
		private void HandleOnPackageCheckResult(AN_PackageCheckResult res)
		{
			string packageName = res.packageName;
			if (packageName != null)
			{
				if (!(packageName == "com.facebook.orca"))
				{
					if (!(packageName == "com.facebook.katana"))
					{
						if (packageName == "com.whatsapp")
						{
							this.IsWhatsAppInstalled = res.IsSucceeded;
						}
					}
					else
					{
						this.IsFacebookInstalled = res.IsSucceeded;
					}
				}
				else
				{
					this.IsFacebookMessengerInstalled = res.IsSucceeded;
				}
			}
		}

		private void HandleOnUrlCheckResultAction(ISN_CheckUrlResult result)
		{
			string url = result.url;
			if (url != null)
			{
				if (!(url == "fb://"))
				{
					if (url == "whatsapp://")
					{
						this.IsWhatsAppInstalled = result.IsSucceeded;
					}
				}
				else
				{
					this.IsFacebookInstalled = result.IsSucceeded;
				}
			}
		}

		public static AppPackageController Instance;

		public bool IsFacebookMessengerInstalled;

		public bool IsFacebookInstalled;

		public bool IsWhatsAppInstalled;
	}
}
