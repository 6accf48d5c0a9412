/*
 * Shows the reward for connecting to Facebook and destroys itself when the friends list loads. It
 * listens for that event only while enabled.
 */
using JalraRia.Inapp_Billing;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI.Feedback
{
	public class UINotConnectedToFacebook : MonoBehaviour
	{
		[SerializeField]
		private Text rewardValueText;

		private void OnEnable()
		{
			FacebookController.OnFriendsLoaded += HandleOnFriendsLoadedHandler;
		}

		void Start()
		{
			if (PreOfferwallController.Instance != null)
			{
				Reward reward = PreOfferwallController.Instance.GetRewardByType(PreOfferwallType.FacebookConnect);

				// A reward value of 50 displays as "+50". Without the offerwall controller, the
				// text keeps its scene value.
				rewardValueText.text = "+" + reward.GetRewardValue();
			}
		}

		private void OnDisable()
		{
			FacebookController.OnFriendsLoaded -= HandleOnFriendsLoadedHandler;
		}

		private void HandleOnFriendsLoadedHandler()
		{
			FacebookController.OnFriendsLoaded -= HandleOnFriendsLoadedHandler;

			Destroy(this.gameObject);
		}
	}
}
