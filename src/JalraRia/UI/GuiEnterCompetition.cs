/*
 * Shows a competition-entry window that, each time it is enabled, fills its texts with localized
 * strings and shows either the entry form or a not-finished notice, depending on whether the score
 * gained since the competition started has reached the target. While the form is shown, edits to
 * the email and hashtag fields switch the OK button on or off. Closing submits the email and the
 * entry, then swaps to the entered view.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using JalraRia;
using JalraRia.SwarmLogic;
using JalraRia.UI;

using TinyExtension;

namespace JalraRia.UI
{

	public class GuiEnterCompetition : UIFeedbackPanelBase
    {
        [SerializeField]
        private GameObject panelEnter = null;
        [SerializeField]
        private GameObject panelEntered = null;
        [SerializeField]
        private GameObject panelNotFinished = null;

        [SerializeField]
        private Text descriptionText = null;
        [SerializeField]
        private Text notFinishedText = null;
        [SerializeField]
        private Text emailText;
        [SerializeField]
        private Text hashtagText;
        [SerializeField]
        private Button okButton;

        private bool IsFeedbackPanel()
        {
            // goWindow comes from the base class; when it is set, this panel counts as a feedback
            // panel and runs the base enable and disable logic.
            return goWindow != null;
        }

        public void ActionCancel()
        {
			// Hiding all three sub-panels before closing leaves none visible; InitScreen picks one
			// again on the next enable.
			panelEnter.SetActive(false);
			panelEntered.SetActive(false);
			panelNotFinished.SetActive(false);

            base.ActionClose();
        }

		/// <summary>
		/// This does not call the base close, so the window stays open and shows the entered view.
		/// The sent time is truncated to whole minutes, so 125.9 elapsed minutes becomes 125.
		/// </summary>
		public override void ActionClose()
		{
			// The same prefix rule as OnValueChanged, so the submitted hashtag always starts with
			// "#".
			if (!hashtagText.text.StartsWith("#"))
				hashtagText.text = "#" + hashtagText.text;
            ServerCommunicationController.Instance.UpdateUserEmail(emailText.text);
            ServerCommunicationController.Instance.EnterCompetition(hashtagText.text, (int)(PlayerStats.Instance.GetScore(Balancing.Instance.CompetitionType) - CompetitionController.Instance.GetCompetitionStartedValue()), (int)TimeController.Instance.CurrentServerUTCTime.Subtract(CompetitionController.Instance.GetCompetitionStartedDateTime()).TotalMinutes);

			panelEnter.SetActive(false);
			panelEntered.SetActive(true);
			panelNotFinished.SetActive(false);
		}

		/// <summary>
		/// The OK button is switched on here once both fields are non-empty, and switched back off
		/// if a field is cleared later.
		/// </summary>
		public void OnValueChanged(string input)
		{
			if (!hashtagText.text.StartsWith("#"))
				hashtagText.text = "#" + hashtagText.text;
			// A lone "#" has length 1, so the hashtag needs at least one character after the
			// prefix.
			if (okButton != null)
				okButton.interactable = !string.IsNullOrEmpty(emailText.text) && hashtagText.text.Length > 1;
		}

		#region UIPanel

		protected override void OnEnable()
		{
			if (IsFeedbackPanel()) // If this is a feedback panel, we call the implementation in the base class.
				base.OnEnable();

			this.InitScreen();
		}

		protected override void OnDisable()
		{
			if (IsFeedbackPanel()) // If this is a feedback panel, we call the implementation in the base class.
				base.OnDisable();
		}

		#endregion

		private void InitScreen()
		{
			string attributName = Helpers.GetLocalizedString("Challenge." + Balancing.Instance.CompetitionType.ToString() + ".Type");
			string competitionTitle = Helpers.GetLocalizedString("Challenge." + Balancing.Instance.CompetitionType.ToString());
			uint currentScore = (uint)(PlayerStats.Instance.GetScore(Balancing.Instance.CompetitionType) - CompetitionController.Instance.GetCompetitionStartedValue());
			// This is the amount still missing, kept between zero and the target: with a target of
			// 500 and a gain of 320, it is 180.
			float narrow = Mathf.Clamp(((Balancing.Instance.CompetitionTarget - currentScore)), 0, Balancing.Instance.CompetitionTarget);

			descriptionText.text = Helpers.GetLocalizedString("Panel.EnterCompetition.Description").Replace("[ChallengeName]", competitionTitle.ToString()).Replace("[Time]", Helpers.GetTimeStringFromTimeSpan(TimeController.Instance.CurrentServerUTCTime.Subtract(CompetitionController.Instance.GetCompetitionStartedDateTime())));
			notFinishedText.text = Helpers.GetLocalizedString("Panel.EnterCompetition.NotFinished").Replace("[Time]", Helpers.GetTimeStringFromTimeSpan(TimeController.Instance.CurrentServerUTCTime.Subtract(CompetitionController.Instance.GetCompetitionStartedDateTime()))).Replace("[Score]", Balancing.Instance.CompetitionTarget.ToString()).Replace("[ScoreNeeded]", narrow.ToString()).Replace("[Attribut]", attributName.ToString());

			// The button starts off and is enabled only by OnValueChanged once both fields are
			// filled.
			if (okButton != null)
				okButton.interactable = false;

            // All sub-panels are hidden first, so exactly one of the enter and not-finished panels
            // ends up visible.
            panelEnter.SetActive(false);
			panelNotFinished.SetActive(false);
			panelEntered.SetActive(false);
			if (PlayerStats.Instance.GetScore(Balancing.Instance.CompetitionType) - CompetitionController.Instance.GetCompetitionStartedValue() >= Balancing.Instance.CompetitionTarget)
				panelEnter.SetActive(true);
			else
				panelNotFinished.SetActive(true);
		}
	}
}
