/*
 * Tracks a countdown tied to a hero skill, started from the server-or-local UTC clock and saved as
 * JSON with its start time as a Unix timestamp. Static tick and screen-change events reach the
 * instance through a weak-reference relay. Each update recomputes the time left, then raises
 * either the updated event with the remaining span or, once it is used up, the ended event with
 * the current hero's id (or -1). Updates are skipped while the timer is stopped or while the time
 * controller reports the game running.
 */
using UnityEngine;
using System;
using JalraRia.Hero;
using JalraRia.SwarmLogic;
using JalraRia.UI;

namespace JalraRia
{
    public class HeroTimer
    {
        public delegate void OnHeroTimerEndedHandler(int endedHeroId);
        public delegate void OnHeroTimerUpdatedHandler(TimeSpan timeLeft);

        public static event OnHeroTimerUpdatedHandler OnHeroTimerUpdated;
        public static event OnHeroTimerEndedHandler OnHeroTimerEnded;

        static readonly TimeSpan ZeroTimeSpan = new TimeSpan(0, 0, 0, 0);

        public HeroTimer()
        {
            // These static events reference this instance only weakly, so the finalizer can still run.
            handlers = new WeakHandlers(this);
            TimeController.OnTickAction += handlers.HandleOnTick;
            MainUIController.OnGameScreenChanged += handlers.HandleOnGameScreenChanged;
        }

        readonly WeakHandlers handlers;

        /// <summary>
        /// Holds the owner only through a WeakReference, so the static event lists keep this relay
        /// alive but not the timer; once the timer is collected, both handlers see a null target
        /// and do nothing.
        /// </summary>
        private class WeakHandlers
        {
            readonly WeakReference target;

            public WeakHandlers(HeroTimer owner)
            {
                target = new WeakReference(owner);
            }

            public void HandleOnTick()
            {
                HeroTimer owner = target.Target as HeroTimer;
                if (owner != null)
                    owner.HandleOnTick();
            }

            public void HandleOnGameScreenChanged(GameScreen gameScreen)
            {
                HeroTimer owner = target.Target as HeroTimer;
                if (owner != null)
                    owner.HandleOnGameScreenChanged(gameScreen);
            }
        }
        
        int heroSkillId;
        public int HeroSkillId { get { return heroSkillId; } private set { heroSkillId = value; } }

        public DateTime StartTime
        {
            get;
            private set;
        }

        int durationInMinutes;
        public int DurationInMinutes { get { return durationInMinutes; } set { durationInMinutes = value; } }

        bool isTimerRunning;
        public bool IsTimerRunning { get { return isTimerRunning; } private set { isTimerRunning = value; } }

        /// <summary>
        /// Detaches the relay after collection; until this runs, the relay stays subscribed but
        /// forwards nothing.
        /// </summary>
        ~HeroTimer()
        {
            TimeController.OnTickAction -= handlers.HandleOnTick;
            MainUIController.OnGameScreenChanged -= handlers.HandleOnGameScreenChanged;
        }

        public TimeSpan GetTimeLeft()
        {
            // Example: start 10:00, duration 30, now 10:20 gives 10 minutes; past the end the
            // result turns negative.
            timeLeft = StartTime.AddMinutes(DurationInMinutes) - TimeController.GetServerOrLocalUtcTime();
            return timeLeft;
        }

        TimeSpan timeLeft;

        public bool IsSet()
        {
            // An unset StartTime equal to default(DateTime) is the "no timer" marker that
            // ResetTimer restores.
            return StartTime != default(DateTime);
        }

        public string GetFormatedTimer()
        {
            return Helpers.GetTimeStringFromTimeSpan(GetTimeLeft());
        }

        public JSONObject Serialize()
        {
            JSONObject json = new JSONObject();
            json.AddField("HeroSkillId", HeroSkillId);
            json.AddField("StartTime", Helpers.UnixTimestampFromDateTime(StartTime));
            json.AddField("DurationInMinutes", DurationInMinutes);
            json.AddField("IsTimerRunning", IsTimerRunning);
            return json;
        }

        public void Deserialize(JSONObject jsonObject)
        {
            if (jsonObject == null)
                return;

            // A missing skill id falls back to -1, the same value ResetTimer uses.
            jsonObject.GetField(out heroSkillId, "HeroSkillId", -1);

            int startTime;
            jsonObject.GetField(out startTime, "StartTime", -1);
            // A missing start time (-1) leaves the current StartTime as it was.
            if (startTime > -1)
                StartTime = Helpers.TimeFromUnixTimestamp(startTime);

            jsonObject.GetField(out durationInMinutes, "DurationInMinutes", 0);
            jsonObject.GetField(out isTimerRunning, "IsTimerRunning", false);
        }

        public void SetOrUpdateTimer(int skillId)
        {
            // Calling again with the same skill while set changes nothing, even after the
            // countdown has ended, because ending does not clear StartTime.
            if (!IsSet() || skillId != HeroSkillId)
            {
                HeroSkillId = skillId;
                StartTime = TimeController.GetServerOrLocalUtcTime();
                DurationInMinutes = Balancing.Instance.HeroTimerDurationInMinutes;
                IsTimerRunning = true;
            }
        }

        public void ResetTimer()
        {
            HeroSkillId = -1;
            StartTime = default(DateTime);
            DurationInMinutes = 0;
            timeLeft = ZeroTimeSpan;
            IsTimerRunning = false;
        }

        void HandleOnTick()
        {
            // Ticks refresh only on the main screen; the Hero and TreasureChamber screens get one
            // refresh when they are shown.
            if (MainUIController.Instance != null && MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen)
            {
                UpdateTimer();
            }
        }

        void HandleOnGameScreenChanged(GameScreen gameScreen)
        {
            if (gameScreen == GameScreen.Hero || gameScreen == GameScreen.MainScreen || gameScreen == GameScreen.TreasureChamber)
            {
                UpdateTimer();
            }
        }

        void UpdateTimer()
        {
            if (!IsTimerRunning)
                return;

            if (IsGameRunning())
            {
                return;
            }

            timeLeft = GetTimeLeft();
            // Zero or negative time stops the timer, so later updates return early and the ended
            // event fires once per countdown.
            IsTimerRunning = timeLeft.TotalSeconds > 0;

            if (IsTimerRunning)
            {
                if (OnHeroTimerUpdated != null)
                    OnHeroTimerUpdated(timeLeft);
            }
            else
            {
                // With no subscribers the timer still stops, but no ended notification is sent.
                if (OnHeroTimerEnded != null)
                {
                    int heroId = -1;
                    global::Hero hero = Player.Instance.CurrentNation.GetCurrentHero();
                    if (hero != null)
                    {
                        heroId = hero.Id;
                    }
                    else
                    {
                        DebugController.LogWarning("HeroTimer ended, but currently no Hero set!");
                    }

                    OnHeroTimerEnded(heroId);
                }
            }
        }

        bool IsGameRunning()
        {
            return TimeController.Instance.IsGameRunning;
        }

        public float GetTotalProgress()
        {
            // Fraction of the duration still left: 10 minutes left of 30 gives 600 / 1800 ≈ 0.33,
            // falling from 1 toward 0 and below zero after expiry.
            return (float)(GetTimeLeft().TotalSeconds / (DurationInMinutes * 60));
        }
    }
}
