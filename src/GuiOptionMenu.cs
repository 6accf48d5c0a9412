/*
 * Settings screen that reflects and edits the options in OptionController, AudioLocator's audio
 * system, SaveController cloud saves and the Facebook login. OnEnable fills every toggle and
 * dropdown from the current state and subscribes to the login events; OnDisable removes those
 * handlers. Dropdown indices map directly onto ids or enum values, so the option order built in
 * OnEnable must match the order those values expect. The public Action methods are UI callbacks
 * that write one change back each. URL buttons show only when Balancing holds a URL for them, and
 * open that URL with the current language added.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JalraRia;

public class GuiOptionMenu : MonoBehaviour
{
    #region Inspector-Variables
	[SerializeField]
	Toggle MusicToggle;
	[SerializeField]
	Toggle EffectsToggle;
	[SerializeField]
	Dropdown LanguageDropdown;
	[SerializeField]
	Dropdown VideoSettingsQualityDropdown;
	[SerializeField]
	Text BundleVersionCodeText;
	[SerializeField]
	Toggle SaveEnergyToggle;

	[SerializeField]
	Dropdown PlayerColorDropdown;

	[SerializeField]
	Dropdown RegionDropdown;
	
	[SerializeField]
	Toggle toggleEnableCloudSave;
	[SerializeField]
	Text textCloudSave;
	[SerializeField]
	GameObject goCloudSaveEntry;

	[SerializeField]
	GameObject goButtonTerms;
	[SerializeField]
	GameObject goButtonPrivacy;
	[SerializeField]
	GameObject goButtonHelpCenter;
	[SerializeField]
	GameObject goButtonAboutUs;

	/// <summary>
	/// Cached in OnEnable; the toggle callbacks skip the change when no audio system was found.
	/// </summary>
	Audio audioSystem;
	
	[SerializeField]
	Text TextBtnFacebook;
	#endregion // Inspector-Variables

	#region Methods

	void OnDisable(){
		SPFacebook.OnLogOut -= HandleOnLogOut;
		SPFacebook.OnLoginStarted -= HandleOnLogin;
		FacebookController.OnFriendsLoaded -= SetFacebookOptions;

	}

	void OnEnable(){
		SPFacebook.OnLogOut += HandleOnLogOut;
		SPFacebook.OnLoginStarted += HandleOnLogin;
		FacebookController.OnFriendsLoaded += SetFacebookOptions;

        VideoSettingsQualityDropdown.value = (int)OptionController.Instance.CurrentQuality;
		audioSystem = AudioLocator.GetAudio();

		if (audioSystem)
		{
			MusicToggle.isOn = audioSystem.MusicEnabled;
			EffectsToggle.isOn = audioSystem.EffectsEnabled;
		}
				
		SaveEnergyToggle.isOn = OptionController.Instance.IsSaveEnergyMode;
		// Energy-saving mode forces Low quality and locks the quality dropdown, so the two
		// settings cannot conflict.
		if(OptionController.Instance.IsSaveEnergyMode) {
			OptionController.Instance.CurrentQuality = Enums.Quality.Low;
			VideoSettingsQualityDropdown.interactable = false;
		}

		SetCloudSaveOptions();
		
		BundleVersionCodeText.text = Helpers.GetBundleVersionCode();
				 
		if(LanguageDropdown != null)
		{
			
			// Add all languages to the Dropdown
			List<Dropdown.OptionData> langList = new List<Dropdown.OptionData>();
			List<string> allLanguageNameListFull = I2.Loc.LocalizationManager.GetAllLanguages();
			string lan;
			
			foreach(string langTmp in allLanguageNameListFull){
				
				// Keeps the text before the last "(" and drops its last character, so "Name (X)"
				// becomes "Name" and the key "Language.Name"; a name without "(" makes Substring
				// throw.
				lan = langTmp.Substring(0, langTmp.LastIndexOf("("));
				lan = lan.Remove(lan.Length -1);
				
				langList.Add(new Dropdown.OptionData{text = I2.Loc.ScriptLocalization.Get("Language."+lan)});
			}
			
			LanguageDropdown.options = langList;
			// The dropdown index is used as the language id, so the options keep the order of
			// GetAllLanguages.
			LanguageDropdown.value = OptionController.Instance.LanguageId;
		}

		RefreshVideoSettingsQualityDropdown();
		
		if(PlayerColorDropdown != null)
		{				
			List<Dropdown.OptionData> colors = new List<Dropdown.OptionData>();
			foreach(string color in PlayerColors.ColorNames){
				colors.Add(new Dropdown.OptionData{text = I2.Loc.ScriptLocalization.Get("Color."+color)});
			}
			
			PlayerColorDropdown.options = colors;
			PlayerColorDropdown.value = OptionController.Instance.PlayerColorId;
		}

		if(RegionDropdown != null){             
			List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
			// Options follow the enum's declaration order; the dropdown index is cast straight to
			// CloudRegionCode, which matches only when each enum value equals its position.
			CloudRegionCode[] arr = (CloudRegionCode[])System.Enum.GetValues(typeof(CloudRegionCode));
            foreach (CloudRegionCode code in arr)
            {
				options.Add(new Dropdown.OptionData{text = I2.Loc.ScriptLocalization.Get("Region."+code)});
			}
            RegionDropdown.options = options;
            RegionDropdown.value = (int)OptionController.Instance.PreferedRegion;

		}
		
		SetUrlButton(goButtonAboutUs, Balancing.Instance.UrlAboutUs);
		SetUrlButton(goButtonPrivacy, Balancing.Instance.UrlDataPrivacy);
		SetUrlButton(goButtonTerms, Balancing.Instance.UrlTermsOfUse);
		SetUrlButton(goButtonHelpCenter, Balancing.Instance.UrlHelpCenter);
		
		SetFacebookOptions();
    }
		
	void SetUrlButton(GameObject goButton, string url){
		if(goButton == null){
			return;
		}
		// Hides a button whose URL is empty, so its action never opens a bare link.
		goButton.SetActive(!string.IsNullOrEmpty(url));
	}
		
	private void HandleOnLogin(){
		TextBtnFacebook.text = I2.Loc.ScriptLocalization.Get("Settings.Facebook.Logout"); 
	}

	private void HandleOnLogOut(){
		TextBtnFacebook.text = I2.Loc.ScriptLocalization.Get("Settings.Facebook.Login"); 
	}

	private void SetFacebookOptions(){
		// Sets the button label from the current login state, since the login events only report
		// later changes.
		if(FacebookController.Instance.IsLoggedInFacebook()){
			HandleOnLogin();
		}else{
			HandleOnLogOut();
		}
	}

	void SetCloudSaveOptions(){
		bool hasValidPlatform = true; 
		// Cloud save is offered only on Android and iOS, each with its own label; on any other
		// platform the whole entry is hidden.
		switch(Application.platform){
			case RuntimePlatform.Android:
				textCloudSave.text = I2.Loc.ScriptLocalization.Get("Settings.CloudSave.Android"); 
				break;
			case RuntimePlatform.IPhonePlayer:
				textCloudSave.text = I2.Loc.ScriptLocalization.Get("Settings.CloudSave.iOS"); 
				break;
			default:
				hasValidPlatform = false;
				break;
		}
		
		if(hasValidPlatform){

			bool isEnabled = SaveController.Instance.IsCloudSaveEnabled();
			toggleEnableCloudSave.isOn = isEnabled;
		
			goCloudSaveEntry.SetActive(true);
		}else{
			// no valid platform for cloud save
			goCloudSaveEntry.SetActive(false);
		}
	}
	
	void RefreshVideoSettingsQualityDropdown(){
		if(VideoSettingsQualityDropdown != null){				
			List<Dropdown.OptionData> qualities = new List<Dropdown.OptionData>();
			// Listed in the order High, Medium, Low, because the dropdown index is cast to
			// Enums.Quality in both directions.
			qualities.Add(new Dropdown.OptionData{text = I2.Loc.ScriptLocalization.Get("Settings.Quality.High")});					
			qualities.Add(new Dropdown.OptionData{text = I2.Loc.ScriptLocalization.Get("Settings.Quality.Medium")});	
			qualities.Add(new Dropdown.OptionData{text = I2.Loc.ScriptLocalization.Get("Settings.Quality.Low")});	
        
			VideoSettingsQualityDropdown.options = qualities;
			VideoSettingsQualityDropdown.value = (int)OptionController.Instance.CurrentQuality;
		}
	}
	
	public void ActionClose(){
		MainUIController.Instance.OpenScreen(GameScreen.MainScreen, null);
	}
	
	public void ActionCloudSync(){
		SaveController.Instance.SyncCloudSave();
    }

	public void ActionToggleCloudSave(){
		SaveController.Instance.EnableCloudSave(toggleEnableCloudSave.isOn);
    }

	public void ActionToggleMusic(){
		if(audioSystem != null){
			audioSystem.MusicEnabled = MusicToggle.isOn;
		}
	}
	
	public void ActionToggleEffects(){
		if(audioSystem != null){
			audioSystem.EffectsEnabled = EffectsToggle.isOn;
            // One toggle drives both the game and the UI sound effects.
            audioSystem.UiEffectsEnabled = EffectsToggle.isOn;
        }
	}
	
	public void ActionToggleSaveEnergy(){
		
		OptionController.Instance.IsSaveEnergyMode = SaveEnergyToggle.isOn;
		VideoSettingsQualityDropdown.interactable = !(SaveEnergyToggle.isOn);
		if(OptionController.Instance.IsSaveEnergyMode)
		{
			OptionController.Instance.CurrentQuality = Enums.Quality.Low;
		}
		// Rebuilds the dropdown so it shows Low right after energy saving is switched on.
		RefreshVideoSettingsQualityDropdown();
    }

	public void ActionLanguageDropdownUsed(){
        OptionController.Instance.ChangeLanguage(LanguageDropdown.value);
    }

	public void ActionChangeRegion(){
		OptionController.Instance.ChangePreferedRegion((CloudRegionCode)RegionDropdown.value);
	}

    public void ActionVideoQualitySettingsDropdownUsed()
    {
        Enums.Quality oldQuality = OptionController.Instance.CurrentQuality;
        // The old value is read before the change so ReportUserChangedQualitySettings gets both
        // states.
        OptionController.Instance.CurrentQuality = (Enums.Quality)VideoSettingsQualityDropdown.value;
        OptionController.Instance.ReportUserChangedQualitySettings(oldQuality);
    }
	                                   

	public void ActionRestorePurchase(){
		IABController.Instance.RestoreCompletedTransactions();
	}

	public void ActionPlayerColorDropdownUsed()
	{
		OptionController.Instance.ChangePlayerColor( PlayerColorDropdown.value);
	}
	
	public void ActionFacebookConnect(){
		// One button toggles between logging in and logging out, based on the current state.
		if(FacebookController.Instance.IsLoggedInFacebook()){
			FacebookController.Instance.Logout();
		}else{
			FacebookController.Instance.Login();
		}
	}
	
	public void ActionTermsOfUse(){
	    OpenUrl(Balancing.Instance.UrlTermsOfUse);
	}
	
	public void ActionAboutUs(){
	    OpenUrl(Balancing.Instance.UrlAboutUs);
	}
	
	public void ActionDataPrivacy(){
	    OpenUrl(Balancing.Instance.UrlDataPrivacy);
	}

	public void ActionHelpCenter(){
		OpenUrl(Balancing.Instance.UrlHelpCenter);
	} 
	
	void OpenUrl(string url){
		if(!string.IsNullOrEmpty(url)){
			// Sends only the primary language subtag, for example "de" from "de-AT", as
			// "?lang=de".
			string[] localeSplit = I2.Loc.LocalizationManager.CurrentLanguageCode.Split('-');
			url = url + "?lang="+ localeSplit[0];
			Application.OpenURL(url);		
		}
	}
		
	#endregion // Methods
}
