/*
 * Shows the current mission and the mystery-chest reward on a menu or result screen, and keeps
 * both in step with MissionController. OnEnable fills the texts, sets the chest fill bar, plays
 * the preview animations and subscribes to the mission, battle-quest, leaderboard-result and
 * tween-frame events. OnDisable removes all of those handlers again. Every mission event ends in
 * ShowMission, which refreshes the texts and the done-check animation and decides when
 * CheckFinishMission runs. Two flags, hasPlayerMissionDone and isPlayerRewarded, let the result
 * screen hand out a finished mission exactly once, after the leaderboard result is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JalraRia.Inapp_Billing;

public class GuiMission : MonoBehaviour
{
	#region Inspector-Variables
	[SerializeField]
	Text TextTitle;
	[SerializeField]
	Text TextDescription;
	[SerializeField]
	Text TextMissionCount;
	[SerializeField]
	Image MissionDone;

	[SerializeField]
	Animator missionAnimator;

	[SerializeField]
	bool isResultScreen = false;

	/// <summary>
	/// The mystery-chest references are optional; without the animator or the content image, a
	/// completed battle quest still pays out but shows nothing.
	/// </summary>
	[SerializeField]
	Animator mysteryChestAnimator;
	[SerializeField]
	Image mysteryChestContentImage;
	[SerializeField]
	Text mysteryChestContentText;
	[SerializeField]
	Image fillBarMaskImage;

	/// <summary>
	/// Holds the done state from the most recent ShowMission call; only the result-screen path in
	/// HandleOnLeaderboardResultClosed reads it.
	/// </summary>
	bool hasPlayerMissionDone;
	/// <summary>
	/// Stops repeated reward claims on the result screen; ShowMission sets it back to false for
	/// each mission it displays.
	/// </summary>
	bool isPlayerRewarded;

	#endregion // Inspector-Variables

	#region Unity-Methods
	void OnEnable() {

		if(missionAnimator != null){
			missionAnimator.enabled = true;
		}

		if(fillBarMaskImage != null){
			// Starts the fill bar from the progress recorded at the last check, passed through
			// Helpers.FXLinear with the bounds 0..1 and -10..2, so the later tween can animate on
			// from there.
			fillBarMaskImage.material.SetFloat("_node_9442", Helpers.FXLinear(MissionController.Instance.BattleQuestProgressLastChecked, 0,1,-10,2));
		}

		// Tutorial should not override missions
		if(!TutorialController.Instance.IsInTutorial || isResultScreen)
		{
			ShowMission(MissionController.Instance.GetCurrentMission());
			
			// Outside the tutorial the intro animation is not triggered here; the animator only
			// runs whatever state it is already in.
			if(missionAnimator != null && TutorialController.Instance.IsInTutorial)
				missionAnimator.SetTrigger("StartShow");
		}

		// The chest preview opens on every enable except on the result screen, which waits for its
		// tween frame to hide first.
		if(!isResultScreen && mysteryChestAnimator != null){
			mysteryChestAnimator.SetTrigger("OpenPreview");
			PlayChestSound(SoundId.ChestPreview);
		}

		// These static events outlive this object, so each subscription must be matched by the
		// removal in OnDisable.
		MissionController.OnMissionUpdate += OnMissionUpdate;
		MissionController.OnMissionComplete += OnMissionComplete;
		MissionController.OnMissionCreated += OnMissionCreated;

		MissionController.OnBattleQuestCompleted += OnBattleQuestCompleted;

		GuiLeaderboardResult.OnLeaderboardResultClosed += HandleOnLeaderboardResultClosed;
		UITweenFrame.OnUITweenFrameVisibilityChanged += HandleOnUITweenFrameVisibilityChanged;
		// A canceled game skips the usual frame-hide event, so the hidden-frame path is run at
		// once by hand.
		if(GameController.Instance.GameCanceled){
			HandleOnUITweenFrameVisibilityChanged(false);
		}
	}

	void OnDisable() {
		MissionController.OnMissionUpdate -= OnMissionUpdate;
		MissionController.OnMissionComplete -= OnMissionComplete;
		MissionController.OnMissionCreated -= OnMissionCreated;

		MissionController.OnBattleQuestCompleted -= OnBattleQuestCompleted;

		GuiLeaderboardResult.OnLeaderboardResultClosed -= HandleOnLeaderboardResultClosed;
		UITweenFrame.OnUITweenFrameVisibilityChanged -= HandleOnUITweenFrameVisibilityChanged;

	}

	private void HandleOnUITweenFrameVisibilityChanged(bool isVisible){
		if(!isVisible){
			if(mysteryChestAnimator != null){
				mysteryChestAnimator.SetTrigger("OpenPreview");
			}

			if(fillBarMaskImage != null){
				// Tweens the shader value from its current value to the new chest progress over
				// one second; once progress reaches 1, the upper bound passed to FXLinear rises
				// from 2 to 10.
				DOTween.To( ()=> {return fillBarMaskImage.material.GetFloat("_node_9442");}, x => {fillBarMaskImage.material.SetFloat("_node_9442", x);}, Helpers.FXLinear(MissionController.Instance.GetMissionChestProgress(), 0,1,-10, MissionController.Instance.GetMissionChestProgress() >= 1f? 10 : 2), 1f );
				PlayFillbarSound();
				PlayChestSound(SoundId.ChestPreview);
			}
			// Done last, after the fill animation has started, so any mission completion is
			// handled behind the now-hidden frame.
			MissionController.Instance.CheckFinishMission();
		}
	}

	private void OnBattleQuestCompleted(ChestContent chestContent){
		// With no chest UI to show the result in, the content is granted right away so the reward
		// is never lost.
		if(mysteryChestAnimator == null || mysteryChestContentImage == null){
			chestContent.GiveContentToPlayer();
			return;
		}

		mysteryChestAnimator.SetTrigger("OpenChest");
		PlayChestSound(SoundId.ChestBought);
			
		switch(chestContent.Type){
			case RewardType.Gold:
				mysteryChestContentImage.sprite = Resources.Load<Sprite>("RewardItems/iconGold");
				string loca = I2.Loc.ScriptLocalization.Get("Chest.GoldReward");
				mysteryChestContentText.text = loca.Replace("[value]", chestContent.RndValue.ToString());
				break;
			case RewardType.Rubies:
				mysteryChestContentImage.sprite = Resources.Load<Sprite>("RewardItems/iconRubies");
				string locaRubies = I2.Loc.ScriptLocalization.Get("Chest.RubiesReward");
				mysteryChestContentText.text =  locaRubies.Replace("[value]", chestContent.RndValue.ToString());
				break;
			case RewardType.Legion:
				mysteryChestContentImage.sprite = Resources.Load<Sprite>("RewardItems/iconLegion");

				mysteryChestContentText.text = chestContent.RndValue + " " +  I2.Loc.ScriptLocalization.Get("InappShopFilter.Legions");
				break;
			case RewardType.Potion:
				// For potions, ProductID holds a numeric buff ID; a non-numeric ID makes int.Parse
				// throw before the content is granted.
				Buff potion = BuffController.Instance.GetBuffByID(int.Parse(chestContent.ProductID));
				mysteryChestContentImage.sprite = potion.Icon;
				mysteryChestContentText.text = potion.BuffLoca(true);
				break;
			case RewardType.IabItem:
				mysteryChestContentImage.sprite = IABController.Instance.GetItemInfo(chestContent.ProductID).ShopIcon;
				mysteryChestContentText.text = I2.Loc.ScriptLocalization.Get( chestContent.ProductID + ".Title");
				break;
		}

		// Granted after the display is set up, and for any reward type, including types no case
		// above handles.
		chestContent.GiveContentToPlayer();
	}

	private void HandleOnLeaderboardResultClosed(){
		if(isResultScreen){
			// Stops coroutines running on this component before the reward check.
			StopAllCoroutines();

			// Grants at most once per shown mission: the flag blocks later closes until
			// ShowMission resets it.
			if(hasPlayerMissionDone && ! isPlayerRewarded){
				MissionController.Instance.CheckFinishMission();
				isPlayerRewarded = true;
			}
		}
	}
		
	#endregion // Unity-Methods

	#region Methods

	private void OnMissionComplete(Mission mission)
	{
		if(missionAnimator != null){
			missionAnimator.SetTrigger("StartWin");
		}
		if(mysteryChestAnimator != null){
			mysteryChestAnimator.SetTrigger("OpenChest");
			PlayChestSound(SoundId.ChestBought);
		}
	}

	private void OnMissionUpdate(Mission mission)
	{
		ShowMission(mission);
	}

	private void OnMissionCreated(Mission mission){
		
		ShowMission(mission);
		if(missionAnimator == null){
			return;
		}
		
		if(!mission.IsDone() && missionAnimator != null && TutorialController.Instance.IsInTutorial){
			missionAnimator.enabled = true;
			missionAnimator.SetTrigger("StartShow");
		}
	}

	private void ShowCurrentMission(){
		ShowMission(MissionController.Instance.GetCurrentMission());
		if(missionAnimator != null && TutorialController.Instance.IsInTutorial){
			missionAnimator.enabled = true;
			missionAnimator.SetTrigger("StartShow");
		}
	}

	private void ShowMission(Mission mission)
	{
		// A null mission leaves the previous texts and flags unchanged.
		if (mission == null) return;
		if(TextTitle != null)
			TextTitle.text = I2.Loc.ScriptLocalization.Get(mission.DescriptionKey + ".Title");
		TextDescription.text = I2.Loc.ScriptLocalization.Get(mission.DescriptionKey);

		// The counter reads, for example, "3/5" for CurrentValue 3 and TargetValue 5.
		TextMissionCount.text = mission.CurrentValue + "/" + mission.TargetValue;

		bool done = mission.IsDone();
		if (MissionDone != null)
		{
			// Cancels a pending fill from an earlier call, so quick updates never leave an old
			// animation running after the reset to 0.
			CancelInvoke("Animate");
			MissionDone.fillAmount = 0;
			if(done)
				Invoke("Animate", 1f);
		}
		hasPlayerMissionDone = done;
		isPlayerRewarded = false;
		// The result screen holds off on finishing here; HandleOnLeaderboardResultClosed does it
		// instead.
		if(! isResultScreen){
			MissionController.Instance.CheckFinishMission();
		}
	}
	private void Animate()
	{
		MissionDone.fillAmount = 0;
		// Stops a running fill tween so two tweens never write fillAmount at once.
		iTween.Stop(this.MissionDone.gameObject);
		
		// Fills the check mark from 0 to 1 in half a second; iTween calls SetFillAmount by name,
		// so renaming that method breaks the animation.
		iTween.ValueTo(this.MissionDone.gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.5f, "onupdatetarget", gameObject, "onupdate", "SetFillAmount"));
	}

	void SetFillAmount(float value)
	{
		MissionDone.fillAmount = value;
	}
	
	void PlayChestSound(SoundId sound){
		Audio sys = AudioLocator.GetAudio();
		sys.PlaySound(sound, -1);
	}

	void PlayFillbarSound(){
		Audio sys = AudioLocator.GetAudio();
		sys.PlaySound(SoundId.EnergyGain, .5f);
	}
	
	void PlaySwooshSound(){
		Audio sys = AudioLocator.GetAudio();
		sys.PlaySound(SoundId.Swoosh, -1);
	}
	#endregion // Methods
}
