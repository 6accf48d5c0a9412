/*
 * Shows one invite card for a league invite slot and sends the invite when the card is tapped.
 * Init stores the slot index and sets up the card from the slot state and its reward. ActionInvite
 * later uses that stored index, so Init must run first. ActionInvite shares a link through
 * WhatsApp, Facebook Messenger or the native share sheet, in the same order of preference that
 * picks the card's icon. It then marks the slot as Checking, shows the overlay and opens the
 * processing feedback screen after one second.
 */
using UnityEngine;
using UnityEngine.UI;
using JalraRia;
using JalraRia.SwarmLogic;
using I2.Loc;

namespace JalraRia.UI
{
    public class UILeagueInviteEntry : MonoBehaviour
    {
        [SerializeField]
        private Image imageCardState;
		[SerializeField]
		private Image imageGoldReward;
		[SerializeField]
		private Image imageRubiesReward;
		[SerializeField]
		private Image imageGlobesReward;
        [SerializeField]
        private Text textReward;
        [SerializeField]
        private Button buttonInvite;
        [SerializeField]
        private Sprite spriteWhatsApp;
        [SerializeField]
        private Sprite spriteFacebookMessenger;
        [SerializeField]
        private Sprite spriteChecked;
        [SerializeField]
        private Sprite spriteNativeShare;
		[SerializeField]
		private GameObject gameObjectRewardImages;
		[SerializeField]
		private GameObject gameObjectChechingOverlay;

        /// <summary>
        /// Slot index stored by Init and read by ActionInvite to update the slot state; stays 0 if
        /// Init was never called.
        /// </summary>
        private int slotID;

        public void ActionInvite()
        {
            // The user id from the server is appended directly to the landing page address, with
            // nothing added between them.
            string inviteUrl = Balancing.Instance.GetInviteLandingPage() + GameState.Instance.UserIdFromServer;

            string title = ScriptLocalization.Get("Invite.Title");
            string message = ScriptLocalization.Get("Invite.Message");

            // Only during Prewarm, for a player already in a team and outside single-player mode,
            // are the message and link swapped for the influencer variant, with the team name put
            // in place of "[Name]".
            if (LeagueController.GetCurrentLeagueState () == Phase.Prewarm &&
                LeagueController.IsPlayerInLeagueTeam ()) {
                LeagueTeam team = Balancing.Instance.GetLeagueTeamById (LeagueController.LeagueJoinedTeamId);
                if (!Balancing.Instance.IsSinglePlayerLeagueActive) {
                    message = ScriptLocalization.Get ("InfluencerVideo.Share.Message");
                    message = message.Replace ("[Name]", team.TeamName);
                    inviteUrl = Balancing.Instance.GetInfluencerLandingPage () + GameState.Instance.UserIdFromServer;
                }
            }

			// Same order as SetMessengerImage, so the channel used matches the icon shown on the
			// card.
			if( AppPackageController.Instance.IsWhatsAppInstalled )
            {
                ShareController.Instance.WhatsAppShare(title, message, inviteUrl);
			}
			else if(AppPackageController.Instance.IsFacebookMessengerInstalled)
			{
				ShareController.Instance.FacebookShare(title, message, inviteUrl);
			}
			else
			{
				ShareController.Instance.NativeShare (title, message, inviteUrl);
			}

			// The slot becomes Checking as soon as a share call has been made, whether or not the
			// user actually finished sharing.
			LeagueController.SetInviteSlotState (LeagueController.InviteState.Checking, slotID);
			SetCheckingOverlay (true);

			// Invoke finds the method by its name as a string, so renaming
			// OpenInviteProcessingFeedback would stop the feedback screen from opening without any
			// compile error.
			Invoke ("OpenInviteProcessingFeedback", 1.0f);
		}

		void OpenInviteProcessingFeedback()
		{
			UIFeedbackController.Instance.OpenFeedbackScreen (FeedbackScreen.LeagueInviteProcessing);
		}

        public void Init(LeagueController.InviteState state, int slotId, Reward reward)
        {
            this.slotID = slotId;

            // depending on the state, we need to adjust the card view
            textReward.gameObject.SetActive(state != LeagueController.InviteState.Rewarded);
			gameObjectRewardImages.SetActive(state != LeagueController.InviteState.Rewarded);

			// Only Open slots can be tapped; Checking and Rewarded cards show but stay disabled.
			buttonInvite.interactable = (state == LeagueController.InviteState.Open);

            if (state != LeagueController.InviteState.Rewarded)
            {
                SetMessengerImage();
				SetRewardImage (reward);

				string rewardString = reward.RewardValue.ToString ();
				// Uses integer division, so 2500 shows as "2k" and 1999 as "1k"; values below 1000
				// are shown in full.
				if (reward.RewardValue >= 1000) {
					rewardString = (reward.RewardValue / 1000) + "k";
				}
				textReward.text = rewardString;
			}
            else
            {
                // A rewarded card shows the checked sprite instead of a messenger icon, and its
                // reward text and images are hidden above.
                imageCardState.sprite = spriteChecked;
            }

			// The overlay is switched on for a checking slot and off for every other state.
			SetCheckingOverlay (state == LeagueController.InviteState.Checking);
        }

		void SetMessengerImage()
		{
			if (AppPackageController.Instance.IsWhatsAppInstalled)
			{
				imageCardState.sprite = spriteWhatsApp;
			}
			else if(AppPackageController.Instance.IsFacebookMessengerInstalled)
			{
				imageCardState.sprite = spriteFacebookMessenger;
			}
			else
			{
				imageCardState.sprite = spriteNativeShare;
			}
		}

		/// <summary>
		/// Shows the one image that matches the reward type; for any other type, the visibility of
		/// the three images is left as it was.
		/// </summary>
		void SetRewardImage(Reward reward){
			
			switch (reward.RewardType) {
			case RewardType.Gold:
				imageGoldReward.gameObject.SetActive (true);
				imageRubiesReward.gameObject.SetActive (false);
				imageGlobesReward.gameObject.SetActive (false);
				break;
			case RewardType.Rubies:
				imageGoldReward.gameObject.SetActive (false);
				imageRubiesReward.gameObject.SetActive (true);
				imageGlobesReward.gameObject.SetActive (false);
				break;
			case RewardType.Globes:
				imageGoldReward.gameObject.SetActive (false);
				imageRubiesReward.gameObject.SetActive (false);
				imageGlobesReward.gameObject.SetActive (true);
				break;
			}
			
		}

		/// <summary>
		/// The null check lets a card prefab leave out the checking overlay.
		/// </summary>
		void SetCheckingOverlay(bool active){
			if (gameObjectChechingOverlay != null) {
				gameObjectChechingOverlay.SetActive (active);
			}
		}

    }
}
