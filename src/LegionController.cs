/*
 * Tracks the player's legion count against a legion limit and refills it one legion at a time on a
 * 30-minute clock. The Legions and LegionLimit setters raise a static strength event, and a
 * coroutine counts down to the next legion, reports the time left each second and keeps granting
 * legions until the limit is reached. Spending goes through RemoveLegion, either at once or
 * through a 30-second delayed removal that a cancelled game can force or drop. Purchases extend an
 * infinite-legions window during which the setter refuses decreases. State round-trips through
 * ObscuredPrefs and JSON, and OnSaveGameLoaded resumes the countdown from the saved start time.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using I2.Loc;
using SA.Pattern;
using UnityEngine;
using JalraRia;


	
public class LegionController : MonoBehaviour
	{
	/// <summary>
	/// Rubies per legion beyond the first; GetRubiesForLegion multiplies it by legionCount - 1. The
	/// serialized default can be overridden in the inspector.
	/// </summary>
	[SerializeField]
	ObscuredInt rubiesToLegion  = 5;
	
	[SerializeField]
	ObscuredInt goldToLegion  = 50;
	
	
	/// <summary>
	/// Nation levels needed to select exactly two legions and three or more; both
	/// GetRequiredLevelForLegions and HasRequiredNationLevelForLegions read these.
	/// </summary>
	[SerializeField]
	ObscuredInt requiredLevelTwoLegion  = 5;
	
	[SerializeField]
	ObscuredInt requiredLevelThreeLegion  = 8;
	
	public static LegionController Instance;
	
	
	/// <summary>
	/// StopRecrutingLegions sends a span of minus one second when no countdown is running.
	/// </summary>
	public delegate void OnNextLegionRecrutedTimerChangedHandler(TimeSpan timeLeft);

	/// <summary>
	/// increase is true when the new count is above the previously stored count; limit changes
	/// always pass false.
	/// </summary>
	public delegate void OnPlayerLegionStrengthChangedHandler(int legions,int legionLimit, bool increase);

	const int LegionRecrutingTimeInMinutes  = 30;
	
	/// <summary>
	/// While DateTime.Now is before this, InfiniteLegionsActive is true; its default value lies in
	/// the past, so the window starts inactive.
	/// </summary>
	DateTime infiniteLegionEnd;
	
	/// <summary>
	/// -1 means no refill notification has been scheduled yet.
	/// </summary>
	ObscuredInt lastNotificationID = -1;
	
	ObscuredInt legions = 0;
	public ObscuredInt Legions
		{	
		
		private set {
	
			// Outside the infinite window any value is stored; inside it only increases are, so
			// RemoveLegion leaves the count unchanged.
			if (!this.InfiniteLegionsActive ()) {
		
				this.legions = value;
				
				} else if (value > this.legions) {
			
				this.legions = value;
				
			}
			
			// The event reports the assigned value and compares it with oldLegionValue, the count
			// stored by the previous assignment.
			if (OnPlayerLegionStrengthChanged != null) {
				OnPlayerLegionStrengthChanged (value, this.LegionLimit, this.oldLegionValue < value);
			}
			
			this.oldLegionValue = this.legions;
			}
		get { 
			return this.legions;  
			}
		}

	
	/// <summary>
	/// Set by RemovePreSelectedLegions and cleared when the delayed removal runs or is cancelled,
	/// so one request removes legions at most once.
	/// </summary>
	ObscuredBool removePreSelectedLegionsPending = false; 	
	ObscuredInt selectedLegionCount =0;
	public ObscuredInt SelectedLegionCount {get{return selectedLegionCount; }set{selectedLegionCount = value;}}	
	
	
	
	
	ObscuredInt legionLimit =0; 
	public ObscuredInt LegionLimit {
		get {
			return this.legionLimit;
		}
		// Changing the limit fires the strength event but does not start or stop recruiting;
		// SetLegionLimit does that.
		private set {
			this.legionLimit = value;
			if (OnPlayerLegionStrengthChanged != null) {
				OnPlayerLegionStrengthChanged (this.Legions, value, false);
			}
			}
		
		
		}
	
	void Awake()
	{
		Instance = this;
	}
				
	public void IncreaseLegionLimit(int increase){

		this.SetLegionLimit ((int)this.LegionLimit + increase);
	}
				
	public void SetLegionLimit(int maxLegions)
	{
		// Negative limits are ignored; zero is accepted.
		if (maxLegions < 0) {
			return;
		}

		this.LegionLimit = maxLegions;

		// If recruiting is already running, StartRecruteNewLegions returns and the existing
		// countdown continues.
		if (this.Legions < this.LegionLimit) {
			this.StartRecruteNewLegions (DateTime.Now);
		}
	}
	
	
	public int GetGoldForLegion()
	{
		return this.goldToLegion;
	}

	/// <summary>
	/// The first legion is free: with rubiesToLegion at 5, one legion costs 0, two cost 5 and three
	/// cost 10.
	/// </summary>
	public int GetRubiesForLegion(int legionCount) {
		return (legionCount-1) * this.rubiesToLegion;
	}
	
	ObscuredInt preSelectedLegions = 1;

	/// <summary>
	/// Below 2 needs no level, exactly 2 uses requiredLevelTwoLegion, anything larger
	/// requiredLevelThreeLegion; with the defaults, 3 legions need level 8.
	/// </summary>
	public int GetRequiredLevelForLegions(int selectedLegions) {
		if (selectedLegions < 2) {
			return 0;
		} else if (selectedLegions == 2) {
			return this.requiredLevelTwoLegion;
		} else  {return this.requiredLevelThreeLegion;
		}
	}
	
	public bool HasRequiredNationLevelForLegions(int selectedLegions) {
		if (selectedLegions < 2) {
			return true;
		} else if (selectedLegions == 2) {
			return Player.Instance.CurrentNation.Level >= this.requiredLevelTwoLegion;
		} else {return Player.Instance.CurrentNation.Level >= this.requiredLevelThreeLegion;
		}
	}
	
	/// <summary>
	/// Out-of-range sizes are clamped, so 0 becomes 1 and 5 becomes 3.
	/// </summary>
	public void SetPreSelectedLegions(int legionSize)
	{
		
		this.preSelectedLegions = Mathf.Clamp(legionSize, 1,3);
		
	}
	public int GetPreSelectedLegions()
	{
		return this.preSelectedLegions;
	}
	
	/// <summary>
	/// Negative amounts are ignored; the count may end above the limit, and reaching the limit
	/// stops the countdown.
	/// </summary>
	public void AddLegion(int amount)
	{
		if (amount < 0) {
			return;
		}

		this.Legions += amount;


		if (this.Legions >= this.LegionLimit) {
			this.StopRecrutingLegions ();
			}
		}
	
	/// <summary>
	/// The removal is only flagged and scheduled 30 seconds later, giving HandleOnCancelGame time
	/// to force or cancel it.
	/// </summary>
	public void RemovePreSelectedLegions()
	{
		this.removePreSelectedLegionsPending = true;

		this.SelectedLegionCount = Mathf.Clamp(this.preSelectedLegions,1,3);
		// Invoke calls the method by name, so renaming DoPendingRemovePreSelectedLegions breaks
		// the delayed removal.
		Invoke ("DoPendingRemovePreSelectedLegions", 30f);
	}
	
	/// <summary>
	/// Removes the preSelectedLegions value as it is now, not as it was when the removal was
	/// requested.
	/// </summary>
	public void DoPendingRemovePreSelectedLegions()
	{
		if (this.removePreSelectedLegionsPending == true) {
		
			// A direct call from HandleOnCancelGame cancels the still-scheduled timed call.
			this.CancelInvoke ("DoPendingRemovePreSelectedLegions");

			this.RemoveLegion (this.preSelectedLegions);
			this.removePreSelectedLegionsPending = false;
			
		}
		
	}
	
	public void CancelPendingRemovePreSelectedLegions()
	{
		if (this.removePreSelectedLegionsPending == true) {
			
			this.CancelInvoke ("DoPendingRemovePreSelectedLegions");
			this.removePreSelectedLegionsPending = false;
			
		}
		
	}
	
	
	
	/// <summary>
	/// Does nothing during the tutorial; otherwise the selected count is recorded even when the
	/// removal is then skipped for a negative amount or an empty pool.
	/// </summary>
	public void RemoveLegion(int amount)
	{
		if (TutorialController.Instance.IsInTutorial) {

			return;
		}
		
		this.SelectedLegionCount = Mathf.Clamp(amount,1,3);
		
		
		if ((amount < 0) || (this.Legions == 0)) {
			return;
		}
		
		// The setter still runs with an unchanged count, so the strength event fires anyway.
		if (this.InfiniteLegionsActive()) {
		
				amount = 0;
			
		}

		// The upper bound is never below the new value, so this only floors at zero: 2 legions
		// minus 3 gives 0.
		this.Legions = Mathf.Clamp (this.Legions - amount, 0, Mathf.Max (this.LegionLimit, this.Legions - amount));

		// Running dry is reported to the Google Play events service and to analytics.
		if (this.Legions == 0) {

			Singleton<GooglePlayEvents>.Instance.SumbitEvent ("GOOGLE_PLAY_EVENT_ID");
			AnalyticsController.Instance.LogEvent ("NotEnoughLegions");
		}
		
		if (this.Legions < this.LegionLimit) {
			this.StartRecruteNewLegions (DateTime.Now);
		}
		
		
		
	}

	/// <summary>
	/// Product ids are compared in lower case; any unlisted product returns before state changes.
	/// </summary>
	public void OnInappItemPurchased(string productId, DateTime purchaseDate)
	{
		
		int days;
		
		switch (productId.ToLower()) {
		
			case "tinyarmy.legionlimit.infinite.24h":
			
				days = 1;
				break;

			case "tinyarmy.legionlimit.infinite.168h":
			case "tinyarmy.pack.bigbattle":
				
				days = 7;
				break;

			default:
				return;
		}

		// An ended window restarts at the purchase date; a running one is extended: 2 days left
		// plus a 7-day purchase leaves 9 days.
		if (this.infiniteLegionEnd < purchaseDate) {

			this.infiniteLegionEnd = purchaseDate.AddDays (days);
		} else {
			this.infiniteLegionEnd = this.infiniteLegionEnd.AddDays (days);
		}
		
		// Fills the pool to at least the limit; the setter allows this because it is an increase.
		this.Legions = Mathf.Max (this.LegionLimit, this.Legions);

		this.StopRecrutingLegions ();
	}
	
	/// <summary>
	/// Checked against the local clock on every call, so the window ends without any timer.
	/// </summary>
	public bool InfiniteLegionsActive()
	{
		return System.DateTime.Now < this.infiniteLegionEnd;
	}
	public bool IsRecrutingLegions { get; private set;}

		/// <summary>
		/// Editor test: start is now minus 29 min 30 s, so the next legion is due 30 seconds from
		/// now.
		/// </summary>
		[ContextMenu("StartRecruteNewLegions(30s left)")]
		void Test30SLeft()
	{
		this.IsRecrutingLegions = false;
		DateTime time = DateTime.Now.AddSeconds(-30);
		time = time.AddMinutes(- (LegionRecrutingTimeInMinutes-1));
		this.StartRecruteNewLegions (time);
	}
	
	/// <summary>
	/// Editor test of offline catch-up: starting 75 minutes ago, intervals ended 45 and 15 minutes
	/// ago, so up to two legions arrive at once and 15 minutes remain.
	/// </summary>
	[ContextMenu("StartRecruteNewLegions(1h15Ago)")]
	void  TestStart1H15MAgo()
	{
		this.IsRecrutingLegions = false;
		
		DateTime time = DateTime.Now.AddHours(-1);
		time = time.AddMinutes(-15);
		this.StartRecruteNewLegions (time);
	}
	
	/// <summary>
	/// A forced cancel takes the pending legions now; a normal cancel keeps them by dropping the
	/// removal.
	/// </summary>
	private void HandleOnCancelGame(bool forceCancel) {
		if (forceCancel == true) {
			this.DoPendingRemovePreSelectedLegions();
		} else {
			this.CancelPendingRemovePreSelectedLegions();
		}
	}
	
	private void StartRecruteNewLegions(DateTime startTime)
	{
		// A running countdown is never replaced; OnSaveGameLoaded and the test methods clear the
		// flag first to force a restart.
		if (this.IsRecrutingLegions == true) {
		
			return;
		}
		
		this.timeRecruteLegionStarted = startTime;
		this.timeNextLegionRecruted   = this.timeRecruteLegionStarted.AddMinutes(LegionRecrutingTimeInMinutes); // x Minuten
		
		// This also clears the flag, so the flag must be set after this call.
		this.StopRecrutingLegions ();

		this.IsRecrutingLegions = true;


		this.recruteLegionTimerCoroutine = StartCoroutine(this.RecruteNewLegionTimer());
		
		var timeleft = (int)this.timeNextLegionRecruted.Subtract(DateTime.Now).TotalSeconds;

		// A notification is scheduled only if the refill is over a minute away and legions are not
		// infinite; the previous one is deleted so just one is pending.
		if (OptionController.Instance.IsNotificationActivate && TutorialController.Instance.IsInTutorial == false && timeleft > 60 && this.InfiniteLegionsActive() == false) {
		
			var message = ScriptLocalization.Get("Push.Legion.Upgrade.Title");
			var desc = ScriptLocalization.Get("Push.Legion.Upgrade.Description");
			
			if (this.lastNotificationID != -1) {
			
				LocalNotificationController.Instance.DeleteNotificationByID(this.lastNotificationID);
			}
			
			this.lastNotificationID = LocalNotificationController.Instance.SetLocalNotification(message,desc,timeleft);

			// LocalNotificationController reads this key to tell that the app was opened from this
			// refill notification.
			ObscuredPrefs.SetInt("LastNotificationIDLegions",this.lastNotificationID);
		}
		
	}
	
	private void StopRecrutingLegions()
	{
		this.IsRecrutingLegions = false;
		
		if (this.recruteLegionTimerCoroutine != null) {

			StopCoroutine(this.recruteLegionTimerCoroutine);
		}
		
		if (OnNextLegionRecrutedTimerChanged != null) {
			
			OnNextLegionRecrutedTimerChanged (new TimeSpan(0, 0, 0, -1));
		}
	}
	
	Coroutine recruteLegionTimerCoroutine = null;
	
	/// <summary>
	/// The next legion is due LegionRecrutingTimeInMinutes after this start; saved as a Unix
	/// timestamp so the countdown survives restarts.
	/// </summary>
	DateTime timeRecruteLegionStarted = new DateTime();
	DateTime timeNextLegionRecruted = new DateTime();
	
	public static event OnPlayerLegionStrengthChangedHandler OnPlayerLegionStrengthChanged;
	public static event OnNextLegionRecrutedTimerChangedHandler OnNextLegionRecrutedTimerChanged;
	
	/// <summary>
	/// Waits a second per pass while an interval runs, but loops without waiting while intervals
	/// are overdue, so offline time pays out in a burst; ends once no time is left and the limit is
	/// reached.
	/// </summary>
	private IEnumerator RecruteNewLegionTimer () 
	{
		TimeSpan timeLeft;
		
		do {

			// Computed before the wait, so the value reported below can be up to a second old.
			timeLeft = this.timeNextLegionRecruted.Subtract(DateTime.Now);
			
			
			
			if(timeLeft.TotalSeconds > 0) { 
		
				yield return new WaitForSeconds(1.0f);
			}
			
			if (OnNextLegionRecrutedTimerChanged != null) {
			
				OnNextLegionRecrutedTimerChanged(timeLeft);
			}
			
			
			// Both times step forward from the previous due time, not from now, so no elapsed time
			// is lost.
			if(timeLeft.TotalSeconds <= 0) { 
				this.AddLegion(1);

				if (this.Legions < this.LegionLimit) {

					this.timeRecruteLegionStarted = this.timeRecruteLegionStarted.AddMinutes (LegionRecrutingTimeInMinutes);
					this.timeNextLegionRecruted = this.timeRecruteLegionStarted.AddMinutes (LegionRecrutingTimeInMinutes);
				}
			}
			
			
			
		}while(timeLeft.TotalSeconds > 0 || this.Legions < this.LegionLimit);
		
		this.IsRecrutingLegions = false;
	}
	
	
	/// <summary>
	/// Starts at 100, so a first assignment below 100 reports increase false.
	/// </summary>
	ObscuredInt oldLegionValue = 100;

	/// <summary>
	/// Reads ObscuredPrefs when no JSON is given, otherwise the same keys from the JSON. Both
	/// branches floor the limit at Balancing's starting limit and set the limit before the count;
	/// recruiting is only restarted later by OnSaveGameLoaded.
	/// </summary>
	public void LoadValues( JSONObject jsonLegion = null ) {
	
			// standard values if nothing else set
		this.legions = Balancing.Instance.LegionLimitAtStart;
		// Backing fields are set directly, so these defaults raise no events and serve as
		// fallbacks for missing keys.
		this.legionLimit = Balancing.Instance.LegionLimitAtStart;


		if (jsonLegion == null) {

			this.LegionLimit = ObscuredPrefs.GetInt ("LegionLimit", this.LegionLimit);
		

			// Just to make sure it is not loaded with wrong (old) values like legionlimit = 2

			
			if (Balancing.Instance != null && this.LegionLimit < Balancing.Instance.LegionLimitAtStart) {
			
				this.LegionLimit = Balancing.Instance.LegionLimitAtStart;
				
			}
			
			// And Legions
			this.Legions = ObscuredPrefs.GetInt("Legions",this.Legions);
			
			// Check if recruting of last levelsession is still active
			this.IsRecrutingLegions = ObscuredPrefs.GetInt("IsRecrutingLegions",0) == 1;

			int infiniteLegionEndTimestamp = ObscuredPrefs.GetInt ("InfiniteLegionEnd");
			this.infiniteLegionEnd = Helpers.TimeFromUnixTimestamp (infiniteLegionEndTimestamp);
			
			if (this.infiniteLegionEnd > DateTime.Now) {
			
				TimeSpan difference = this.infiniteLegionEnd - DateTime.Now;
				
				DebugController.Log ($"Infinit Legions ends in {difference.Days}d {difference.Hours}h {difference.Minutes}m {difference.Seconds}s");
			
			}
			
			int timeRecruteLegionStartedTimestamp = ObscuredPrefs.GetInt("TimeRecruteLegionStarted");
			this.timeRecruteLegionStarted = Helpers.TimeFromUnixTimestamp(timeRecruteLegionStartedTimestamp);
			// Self-assignment reruns the setter only to fire the strength event with the loaded
			// values.
			this.Legions = this.Legions;
		} else {

			int legionLimit;
			jsonLegion.GetField (out legionLimit, "LegionLimit", this.LegionLimit);
			this.LegionLimit = legionLimit;

			// Just to make sure it is not loaded with wrong (old) values like legionlimit = 2

			if (Balancing.Instance != null && this.LegionLimit < Balancing.Instance.LegionLimitAtStart) {
			
				this.LegionLimit = Balancing.Instance.LegionLimitAtStart;
				
			}

			// And Legions
			int legions;
			jsonLegion.GetField (out legions, "Legions", this.Legions);
			this.Legions = legions;


			// Check if recruting of last levelsession is still active
			bool isRecrutingLegions;
			jsonLegion.GetField (out isRecrutingLegions, "IsRecrutingLegions", false);
			this.IsRecrutingLegions = isRecrutingLegions;


			int timeRecruteLegionStartedTimestamp;
			jsonLegion.GetField (out timeRecruteLegionStartedTimestamp, "TimeRecruteLegionStarted", 0);
			this.timeRecruteLegionStarted = Helpers.TimeFromUnixTimestamp (timeRecruteLegionStartedTimestamp);

			int infiniteLegionEndTimestamp;
			jsonLegion.GetField (out infiniteLegionEndTimestamp, "InfiniteLegionEnd", 0);
			this.infiniteLegionEnd = Helpers.TimeFromUnixTimestamp (infiniteLegionEndTimestamp);

			if (this.infiniteLegionEnd > DateTime.Now) {

				TimeSpan difference = this.infiniteLegionEnd - DateTime.Now;

				DebugController.Log ($"Infinit Legions ends in {difference.Days}d {difference.Hours}h {difference.Minutes}m {difference.Seconds}s");

			}
		}
	}
	
	/// <summary>
	/// Writes each value to ObscuredPrefs and returns it as JSON too; booleans become 1/0 and dates
	/// Unix timestamps, as LoadValues expects.
	/// </summary>
	public JSONObject SaveValues()
	{
		JSONObject returnJson = new JSONObject ();
		

		ObscuredPrefs.SetInt("LegionLimit",this.LegionLimit);
		returnJson.AddField("LegionLimit",this.LegionLimit);

		ObscuredPrefs.SetInt("Legions",this.Legions);
		returnJson.AddField("Legions",this.Legions);

		
		ObscuredPrefs.SetInt("IsRecrutingLegions",this.IsRecrutingLegions ? 1: 0);
		returnJson.AddField("IsRecrutingLegions",this.IsRecrutingLegions ? 1: 0);
		

		ObscuredPrefs.SetInt("TimeRecruteLegionStarted",Helpers.UnixTimestampFromDateTime(this.timeRecruteLegionStarted));
		returnJson.AddField("TimeRecruteLegionStarted",Helpers.UnixTimestampFromDateTime(this.timeRecruteLegionStarted));

		ObscuredPrefs.SetInt("InfiniteLegionEnd",Helpers.UnixTimestampFromDateTime(this.infiniteLegionEnd));
		returnJson.AddField("InfiniteLegionEnd",Helpers.UnixTimestampFromDateTime(this.infiniteLegionEnd));
		
		return returnJson;
	}
	
	void OnSaveGameLoaded() {
	
		if (this.IsRecrutingLegions) {
		
			// Cleared because StartRecruteNewLegions returns early while it is true.
			this.IsRecrutingLegions = false;
			
			// Resuming from the saved start grants the intervals that passed while the game was
			// closed.
			this.StartRecruteNewLegions(this.timeRecruteLegionStarted);
			
			
		} else if (this.Legions < this.LegionLimit) {

			this.StartRecruteNewLegions (DateTime.Now);
			
		} else {
			this.StopRecrutingLegions();
		}
	}
	
	/// <summary>
	/// These static subscriptions are removed in OnDisable so a disabled controller gets no events.
	/// </summary>
	void OnEnable()
	{
		SaveController.OnSaveGameLoaded += OnSaveGameLoaded;
		
		IABController.OnInappItemPurchased += this.OnInappItemPurchased;
	
		GameController.OnCancelGame += this.HandleOnCancelGame;
	}
	
	void OnDisable()
	{
		SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;
		IABController.OnInappItemPurchased -= this.OnInappItemPurchased;

		GameController.OnCancelGame -= this.HandleOnCancelGame;
	
	}
	
	
}
