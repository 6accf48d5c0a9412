using UnityEngine;
using System;
using System.Collections.Generic;
using I2.Loc;
using JalraRia;

/// <summary>
/// Hero skill controller.
/// 
/// Handles all logic relating to hero skills.
/// </summary>
public class HeroSkillController : MonoBehaviour {

    // Public instance for easy access
    public static HeroSkillController Instance;

    //** EVENTS **//

    /// <summary>
    /// Event that gets sent when hero is upgrading skill.
    /// </summary>
    public static event OnSkillUpgradeHandler OnSkillUpgrade;
    public delegate void OnSkillUpgradeHandler(int heroID, int skillID, float progress, TimeSpan timeLeft);

    /// <summary>
    /// Event that gets fired when starting hero skill upgrade.
    /// </summary>
    public static event OnHeroSkillUpgradeStartedHandler OnHeroSkillUpgradeStarted;
    public delegate void OnHeroSkillUpgradeStartedHandler(int heroID, int skillID);

    /// <summary>
    /// Event that gets fired when hero skill upgrade is completed.
    /// </summary>
    public static event OnHeroSkillUpgradeEndedHandler OnHeroSkillUpgradeFinished;
    public delegate void OnHeroSkillUpgradeEndedHandler(int heroID, int skillID);




    // JSON data file of all hero skills
    [SerializeField]
    private TextAsset jsonHeroSkills;



    // The current skill being upgraded.
    private HeroSkill currentSkillUpgrade;

    // ID of the hero that we are upgrading skill for.
    private int currentHeroID;

    // Info for the skill upgrade, start time, duration, ...
    private DateTime upgradeStartTime;
    private bool isUpgradingSkill = false;
    private TimeSpan timeLeft;


    // A list of all skills, we fetch the skill info based on ID from this list
    private Dictionary<int, HeroSkill> heroSkills = new Dictionary<int, HeroSkill>();


    // Periodic check if skill has been completed.
    private float lastCheck;


    // The last notification ID received for skill upgrade, this is used to delete notifications when the upgrade is canceled
    private int lastNotificationID = -1;




    private void Awake() {
        // The last instance to wake replaces any earlier one.
        Instance = this;
    }

    private void Start() {
        this.ParseHeroSkills();
    }

    private void Update() {
        // If we are not upgrading stop the update this stop checking for time
        if( !this.isUpgradingSkill ) {
            return;
        }

        // Check every second instead of every update
        if( Time.time < this.lastCheck + 1.0f ) {
            return;
        }
        this.lastCheck = Time.time;

        // The skill should be completed at this time
        DateTime completeTime = this.upgradeStartTime.AddSeconds( (int)this.currentSkillUpgrade.UnlockTime );

        // Update every second because timer is in seconds
        if( OnSkillUpgrade != null ) {
            TimeSpan total = completeTime.Subtract( this.upgradeStartTime );
            TimeSpan current = System.DateTime.Now.Subtract( this.upgradeStartTime );
            // Fraction of the upgrade elapsed, not clamped. For example, an UnlockTime of 600 with
            // 150 s since the start gives 0.25. On the tick that finishes the upgrade it is above
            // 1 and timeLeft is negative. An UnlockTime of 0 divides by zero and yields Infinity
            // or NaN instead of throwing.
            float progress = (float)( current.TotalSeconds / total.TotalSeconds );

            // timeLeft is only refreshed inside this block, so it changes only while
            // OnSkillUpgrade has a subscriber. GetTimeLeftForCurrentUpgrade returns this stored
            // value.
            this.timeLeft = completeTime.Subtract( DateTime.Now );
            OnSkillUpgrade( this.currentHeroID, this.currentSkillUpgrade.ID, progress, this.timeLeft );
        }

        // It seems that progress time has ended
        if( DateTime.Now > completeTime ) {
            this.FinishHeroSkillUpgrade( this.currentSkillUpgrade.ID, this.currentHeroID, false );
        }

    }





    /// <summary>
    /// Heroes open to the player once the player's (current nation's) level reaches
    /// Balancing.HeroUnlockLevel; until then the hero menus show their lock overlay.
    /// </summary>
    public bool IsHeroLogicUnlocked() {
        return Player.Instance != null && Player.Instance.CurrentNation != null
            && Player.Instance.CurrentNation.Level >= Balancing.Instance.HeroUnlockLevel;
    }

    /// <summary>
    /// Check if we are upgrading a skill at the moment.
    /// </summary>
    public bool IsUpgradingSkill() {
        return this.isUpgradingSkill;
    }

    /// <summary>
    /// Gets the current skill we are upgrading.
    /// </summary>
    public HeroSkill GetCurrentUpgradingSkill() {
        return this.currentSkillUpgrade;
    }
    


    /// <summary>
    /// Return skill info based on ID in JSON, the skill info will be the same for all nations and heroes.
    /// This is used to get Level, Name, Description, Price, Cooldown etc.
    /// </summary>
    public HeroSkill GetSkillByID( int id ) {
        if( this.heroSkills.ContainsKey( id ) ) {
            return this.heroSkills[id];
        }

        return null;
    }

    /// <summary>
    /// Returns a clone of a skill based on skill ID.
    /// </summary>
    public HeroSkill GetClonedSkillByID( int id ) {
        if( this.heroSkills.ContainsKey( id ) ) {
            return this.heroSkills[id].CloneSkill();
        }

        return null;
    }

    /// <summary>
    /// Get time left for current upgrading skill in seconds.
    /// </summary>
    public int GetTimeLeftForCurrentUpgrade() {
        if( this.isUpgradingSkill && this.currentSkillUpgrade != null ) {
            // timeLeft already has info about the DateTime diff of complete skill time and the upgrade start time
            // Now it just converts the time to int in seconds
            return (int)this.timeLeft.TotalSeconds;
        }

        return 0;
    }




    /// <summary>
    /// Check if player can start a new hero upgrade.
    /// </summary>
    public bool CanDoSkillUpgrade() {
        // Only one skill upgrade can run at a time across all heroes.
        return !this.isUpgradingSkill;
    }


    /// <summary>
    /// Start to upgrade a skill for a hero.
    /// </summary>
    public void StartUpgradeSkillForHero( int skillID, int heroID, DateTime startTime ) {
        // Get the skill info based in the heroSkills JSON
        this.currentSkillUpgrade = this.GetSkillByID( skillID );
        // Definitions only exist once Start has parsed the JSON, so before that every ID returns
        // here.
        if( this.currentSkillUpgrade == null ) {
            return;
        }

        // Get the skill in the player instance with unlocked and upgrade values
        Hero hero = Player.Instance.GetNationHeroByID( heroID );
        if( hero != null ) {
            HeroSkill currentUpgradedSkill = hero.GetHeroSkillByID( skillID );
            // The state is set on the player's hero skill. The entry in heroSkills is the shared
            // definition for all nations and heroes and is left untouched.
            currentUpgradedSkill.SkillState = SkillState.Upgrading;
        }

        this.currentHeroID = heroID;

        this.upgradeStartTime = startTime;
        this.isUpgradingSkill = true;

        // Send a event if any hero is upgrading
        if( OnHeroSkillUpgradeStarted != null ) {
            OnHeroSkillUpgradeStarted( heroID, skillID );
        }



        // Set a push notification for upgrade complete
        DateTime endTime = this.upgradeStartTime.AddSeconds( (int)this.currentSkillUpgrade.UnlockTime );
        // Measured from now rather than from startTime, so a resumed upgrade schedules only its
        // remaining time. For example, a 3600 s upgrade started 1000 s ago gives 2600.
        int timeLeft = (int)endTime.Subtract( DateTime.Now ).TotalSeconds;

        // Only schedule a notification when enabled, outside the tutorial and for upgrades longer than a minute
        if( OptionController.Instance.IsNotificationActivate && !TutorialController.Instance.IsInTutorial && timeLeft > (1 * 60) ) {
            string title = ScriptLocalization.Get( "Push.Hero.Upgrade.Title" );
            string message = ScriptLocalization.Get( "Push.Hero.Upgrade.Description" );

            if( Player.Instance.CurrentNation.GetCurrentHero() != null ) {
                message = message.Replace( "[hero]", ScriptLocalization.Get( Player.Instance.CurrentNation.GetCurrentHero().NameKey ) );
            }
            message = message.Replace( "[upgrade]", ScriptLocalization.Get( this.currentSkillUpgrade.NameKey ) );

            // Delete the last hero notification
            if( this.lastNotificationID != -1 ) {
                LocalNotificationController.Instance.DeleteNotificationByID( this.lastNotificationID );
            }

            // Set the new notification for the current level upgrade
            this.lastNotificationID = LocalNotificationController.Instance.SetLocalNotification( title, message, timeLeft );
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt( "LastNotificationIDHero", this.lastNotificationID );
        }
    }

    /// <summary>
    /// Instant upgrade the skill for the hero.
    /// </summary>
    public void InstantUpgradeSkill( int skillID, int heroID, int instantUpgradePrice ) {
        if( Player.Instance.HasEnoughRubies( instantUpgradePrice ) ) {
            Player.Instance.RemoveRubies( instantUpgradePrice, SinkType.Hero );
            // Instant upgrade is the only path that passes isPermanent as true; skip, rent and
            // timer completion all finish as non-permanent.
            this.FinishHeroSkillUpgrade( skillID, heroID, true );
        }
        else {
            UIFeedbackController.Instance.OpenFeedbackScreen( FeedbackScreen.NotEnoughCurrency, new Reward( RewardType.Rubies, instantUpgradePrice ) );
        }
    }

    /// <summary>
    /// Skip skill upgrading for hero.
    /// </summary>
    public void SkipUpgradeSkill( int skillID, int heroID, bool isForFree = false ) {
        int upgradeSkipPrice = this.GetSkillByID( skillID ).UnlockSkipPrice;
        // isForFree bypasses the balance check as well as the charge.
        if( Player.Instance.HasEnoughRubies( upgradeSkipPrice ) || isForFree ) {
            if( !isForFree ) {
                Player.Instance.RemoveRubies( upgradeSkipPrice, SinkType.Hero );
            }
            this.FinishHeroSkillUpgrade( skillID, heroID, false );
        }
        else {
            UIFeedbackController.Instance.OpenFeedbackScreen( FeedbackScreen.NotEnoughCurrency, new Reward( RewardType.Rubies, upgradeSkipPrice ) );
        }
    }

    /// <summary>
    /// Rent a specific skill
    /// </summary>
    public void RentHeroSkillUpgrade( HeroSkill heroSkill ) {
        if( heroSkill == null ) {
            return;
        }

        this.FinishHeroSkillUpgrade( heroSkill.ID, heroSkill.HeroID, false );
    }

    /// <summary>
    /// Finishing a skill for the hero
    /// </summary>
    private void FinishHeroSkillUpgrade( int skillID, int heroID, bool isPermanent ) {
        Hero hero = Player.Instance.GetNationHeroByID( heroID );
        if( hero != null ) {
            hero.FinishSkillUpgrade( skillID, isPermanent );
        }

        // Only the flag is cleared. currentSkillUpgrade and currentHeroID keep their values, so
        // SaveValues still writes the old SkillId but a StartTime of -1, which LoadValues rejects.
        if( this.currentSkillUpgrade == null || ( this.currentSkillUpgrade.ID == skillID && this.currentHeroID == heroID ) ) {
            this.isUpgradingSkill = false;
        }

        // Send a event that the hero skill upgrade has finished
        if( OnHeroSkillUpgradeFinished != null ) {
            OnHeroSkillUpgradeFinished( heroID, skillID );
        }
    }

    /// <summary>
    /// Checks if all hero skills are seen
    /// </summary>
    public bool AreAllUnlockedHeroSkillsSeen() {
        try {
            Hero currentHero = Player.Instance.CurrentNation.GetCurrentHero();

            if( currentHero == null ) {
                return true;
            }

            foreach( HeroSkill heroSkill in currentHero.GetHeroSkills() ) {
                // Only a skill that is both new and unlocked counts as unseen.
                if( heroSkill.IsNew ) {
                    if( heroSkill.LockState == LockState.Unlocked ) {
                        return false;
                    }
                }
            }
        }
        catch( Exception e ) {
            // Any exception is logged and the method falls through to true, so an error reads as
            // all skills seen.
            DebugController.LogWarning( "Error while checking for not seen skills on current hero: " + e );
        }

        return true;
    }






    /// <summary>
    /// Save all current upgrade info to user JSON
    /// </summary>
    public JSONObject SaveValues() {
        JSONObject jsonHero = new JSONObject( JSONObject.Type.OBJECT );
        jsonHero.AddField( "HeroId", this.currentHeroID );

        // Save the currently upgrading skill ID
        int skillCurrentUpgradeId = ( this.currentSkillUpgrade != null ) ? this.currentSkillUpgrade.ID : -1;
        jsonHero.AddField( "SkillId", skillCurrentUpgradeId );

        // Save upgrade start time
        int startTime = ( this.isUpgradingSkill ) ? Helpers.UnixTimestampFromDateTime( this.upgradeStartTime ) : -1;
        jsonHero.AddField( "StartTime", startTime );

        // Also written to ObscuredPrefs, which is where LoadValues reads from when called without
        // an argument.
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString( "HeroSkillUpgrade", jsonHero.ToString() );
        return jsonHero;
    }

    /// <summary>
    /// Load all skill upgrade info, either from user JSON or from current Hero
    /// </summary>
    public void LoadValues( JSONObject jsonHero = null ) {
        int heroID, skillID;
        DateTime startTime;


        JSONObject jsonSkillUpgrade = null;
        if( jsonHero == null ) {
            // Backwards compatible
            string skillUpgradeJson = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString( "HeroSkillUpgrade", string.Empty );
            if( string.IsNullOrEmpty( skillUpgradeJson ) ) {
                DebugController.LogWarning( "Unable to load HeroSkillUpgrade, no JSON found in Save!" );
                return;
            }
            jsonSkillUpgrade = new JSONObject( skillUpgradeJson );
        }
        else {
            jsonSkillUpgrade = jsonHero;
        }

        // The hero ID
        jsonSkillUpgrade.GetField( out heroID, "HeroId", -1 );

        // The skill ID
        jsonSkillUpgrade.GetField( out skillID, "SkillId", -1 );
        // -1 is the value SaveValues writes when there is no skill, so IDs are expected to be
        // positive; a zero ID is also treated as no upgrade.
        if( skillID <= 0 || heroID <= 0 ) {
            return;
        }

        // Start skill upgrade time
        int tmpStartTime;
        jsonSkillUpgrade.GetField( out tmpStartTime, "StartTime", -1 );
        // StartTime is -1 whenever nothing was upgrading at save time, so this warning is the
        // normal path after a finished upgrade, not only for a damaged save.
        if( tmpStartTime <= 0 ) {
            DebugController.LogWarning( "Unable to start HeroSkillUpgrade because of invalid StartTime!" );
            return;
        }
        startTime = Helpers.TimeFromUnixTimestamp( tmpStartTime );

        // Resuming goes through the normal start path with the saved start time. An upgrade that
        // ran out while the game was closed is marked Upgrading again, gets no notification
        // because its remaining time is negative, and finishes on the first Update check.
        this.StartUpgradeSkillForHero( skillID, heroID, startTime );
    }

    /// <summary>
    /// Parse all hero skills from JSON object to HeroSkill class.
    /// </summary>
    private void ParseHeroSkills() {
        // Get JSON array of all skills
        JSONObject jsonHeroSkills = new JSONObject( this.jsonHeroSkills.text );
        JSONObject heroSkills = jsonHeroSkills.GetField( "HeroSkills" );

        // Parse each skill and add them to the controller
        if( heroSkills != null ) {
            for( int i = 0; i < heroSkills.list.Count; i++ ) {
                HeroSkill heroSkill = HeroSkill.ParseSkill( heroSkills.list[i] );
                if( heroSkill != null ) {
                    // Dictionary.Add throws on a duplicate skill ID, which stops parsing of the
                    // remaining entries. A missing "HeroSkills" field leaves the dictionary empty.
                    this.heroSkills.Add( heroSkill.ID, heroSkill );
                }
            }
        }
    }



    /// <summary>
    /// Method to get combined upgrade effects that are available for current hero.
    /// </summary>
    /// <param name="hero">Hero.</param>
    /// <returns>Combined upgrade effect of all available upgrades.</returns>
    public static ArmyUpgradeEffect GetAvailableHeroUpgradeEffects( Hero hero, Enums.SkillType type ) {
        ArmyUpgradeEffect upgradeEffect = new ArmyUpgradeEffect( false );

        if( hero != null ) {
            foreach( HeroSkill heroSkill in hero.GetHeroSkills() ) {
                if( heroSkill.SkillType == type ) {
                    if( heroSkill.LockState == LockState.Unlocked ) {
                        // Upgrading and any other state add nothing; a skill contributes only once
                        // it is Done, Rented or Premium. A null hero returns the empty effect
                        // built above.
                        if( heroSkill.SkillState == SkillState.Done || heroSkill.SkillState == SkillState.Rented || heroSkill.SkillState == SkillState.Premium ) {
                            upgradeEffect.Add( heroSkill.GetHeroSkillEffects() );
                        }
                    }
                }
            }
        }

        return upgradeEffect;
    }

    /// <summary>
    /// Get the count of available heroes Active upgrades.
    /// </summary>
    public static int GetCountOfAvailableActiveHeroUpgrades( Hero hero ) {
        // hero must not be null here. Unlike GetAvailableHeroUpgradeEffects, the lock state is not
        // checked, only the skill state.
        List<HeroSkill> heroSkills = hero.GetHeroSkillsOfType( Enums.SkillType.Active );
        int count = 0;

        for( int i = 0; i < heroSkills.Count; i++ ) {
            if( heroSkills[i].SkillState == SkillState.Done || heroSkills[i].SkillState == SkillState.Rented || heroSkills[i].SkillState == SkillState.Premium ) {
                count++;
            }
        }

        return count;
    }



    /// <summary>
    /// Method to get combined upgrade effects that are available for current hero but only used for the potion.
    /// </summary>
    /// <param name="hero">Hero.</param>
    public static ArmyUpgradeEffect GetAllHeroUpgradeEffectsForPotion( Hero hero, Enums.SkillType type ) {
        ArmyUpgradeEffect upgradeEffect = new ArmyUpgradeEffect( false );
        if( hero != null ) {
            foreach( HeroSkill heroSkill in hero.GetHeroSkills() ) {
                if( heroSkill.SkillType == type ) {
                    // Adds every skill of the given type regardless of lock or skill state.
                    upgradeEffect.Add( heroSkill.GetHeroSkillEffects() );
                }
            }
        }
        return upgradeEffect;
    }




}
