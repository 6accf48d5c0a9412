/*
 * Chooses and positions the background music from the live mission state, the play scene and the
 * current UI screen. Mission start, mission finish and screen changes call SwitchToBattleMusic or
 * SwitchToCooldownMusic. Each of these picks a clip from the scene's DynamicMusicSoundSet and
 * works out how far into the clip to start from how much of the mission or cooldown has elapsed.
 * Both then go through ChangeMusicTheme, which records the clip so a later call can reuse it.
 * Separately, timer ticks in the last minute start volume blends on the battle music source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using JalraRia.Tutorial;
using JalraRia.UI;
using UnityEngine;

namespace JalraRia.AlvaRia.Sound {
  public class DynamicMusicController : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the most recently awoken instance is the one exposed.
    /// </summary>
    public static DynamicMusicController Instance;

    /// <summary>
    /// Volume that the countdown tick handler blends the battle music source to when the cooldown
    /// timer reaches fadeToBattleStartSeconds.
    /// </summary>
    [SerializeField] [Range(0f, 1f)] private float fadeToBattleTargetVolume;
    /// <summary>
    /// Volume that the countdown tick handler blends the battle music source to when the mission
    /// timer reaches fadeToCooldownStartSeconds.
    /// </summary>
    [SerializeField] [Range(0f, 1f)] private float fadeToCooldownTargetVolume;

    [Header("Music Soundsets")]
    [SerializeField]
    private List<DynamicMusicSoundSet> dynamicSoundSets = new List<DynamicMusicSoundSet>();

    /// <summary>
    /// Passed to SmoothlySwitchMusicAudioClipOnSource, so it is only used by the non-instant path
    /// of ChangeMusicTheme.
    /// </summary>
    [SerializeField] private float blendSpeed = -1f;

    [Space(10)]
    [Header("Pre/Post Match Countdown Music Fading")]
    [SerializeField]
    [Range(0, 10)]
    private int fadeToBattleStartSeconds = 9; // start of the fade in to battle music before the match starts

    [SerializeField]
    [Range(0, 10)]
    private float fadeToBattleStartDuration = 9f;

    [SerializeField]
    [Range(0, 10)]
    private int fadeToCooldownStartSeconds = 9; // start of the fade to cooldown music after the match ended

    [SerializeField]
    [Range(0, 10)]
    private float fadeToCooldownStartDuration = 9f;


    /// <summary>
    /// Last clip handed to ChangeMusicTheme, reused when a switch is called with
    /// continueCurrentAudioClip set.
    /// </summary>
    private SoundId currentMusicClipSoundId = SoundId.BattleTheme01;


    /// <summary>
    /// The handlers are attached to static events, so they are removed again in OnDisable;
    /// otherwise the events would keep calling this component after it is disabled or destroyed.
    /// </summary>
    private void OnEnable() {
      LiveMissionController.OnLiveMissionTimerTicked += HandleOnLiveMissionTimerTicked;
      LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
      LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinshed;
      MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
    }

    private void OnDisable() {
      LiveMissionController.OnLiveMissionTimerTicked -= HandleOnLiveMissionTimerTicked;
      LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
      LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinshed;
      MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
    }

    private void Awake() {
      Instance = this;
    }


    /// <summary>
    /// Falls back to BattleTheme01 when no sound set is configured for the scene.
    /// </summary>
    private SoundId GetNextSceneBattleSoundId(NetworkController.PlayScene scene) {
      DynamicMusicSoundSet soundSet = GetDynamicSoundSetForScene(scene);
      if (soundSet != null) {
        return soundSet.GetNextRandomBattleMusicSoundId();
      }
      return SoundId.BattleTheme01;
    }

    /// <summary>
    /// Falls back to BattleTheme02 when no sound set is configured for the scene.
    /// </summary>
    private SoundId GetNextSceneCooldownSoundId(NetworkController.PlayScene scene) {
      DynamicMusicSoundSet soundSet = GetDynamicSoundSetForScene(scene);
      if (soundSet != null) {
        return soundSet.GetNextRandomCoolDownMusicSoundId();
      }
      return SoundId.BattleTheme02;
    }


    /// <summary>
    /// Returns the first set whose Scene matches, so any later set for the same scene is ignored;
    /// returns null when none match.
    /// </summary>
    private DynamicMusicSoundSet GetDynamicSoundSetForScene(NetworkController.PlayScene scene) {
      return dynamicSoundSets.FirstOrDefault(soundSet => soundSet.Scene == scene);
    }


    public void SwitchToBattleMusic(bool continueCurrentAudioClip = false) {
      // during the tutorial always have the same battle music
      if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial) {
        ChangeMusicTheme(SoundId.BattleTheme01, AudioController.GameMusic.BattleTheme, 0, true);
        AudioLocator.GetAudio().SetGameMusic(AudioController.GameMusic.BattleTheme);
        return;
      }

      // A null mission or one of type None counts as inactive, and the method then hands off to
      // cooldown music instead.
      LiveMission.LiveMission mission = LiveMissionController.Instance.GetCurrentLiveMission();
      bool missionActive = false;
      if (mission != null) {
        missionActive = mission.LiveMissionType != LiveMissionType.None;
      }
      if (missionActive == false) {
        SwitchToCooldownMusic();
        return;
      }

      // get the right battle music for the current play scene
      SoundId soundId = continueCurrentAudioClip
        ? currentMusicClipSoundId
        : GetNextSceneBattleSoundId(NetworkController.Instance.CurrentPlayScene);

      TimeSpan remainingDuration = LiveMissionController.Instance.GetTimeLeftInMission();
      // The mission end is rebuilt as now plus the time left, and its start as that end minus the
      // full duration. For example, a 300 s mission with 100 s left puts now at 200 s into the
      // mission, about 0.67 on the 0 to 1 scale below.
      DateTime missionEndTime = TimeController.GetServerOrLocalUtcTime().AddMilliseconds(remainingDuration.TotalMilliseconds);
      TimeSpan durationSpan = new TimeSpan(0, 0, 0, mission.LiveMissionData.DurationInSeconds);


      float playTime = 0;
      // With a zero duration the start offset stays 0.
      if (durationSpan.TotalSeconds > 0) {
        DateTime missionStartTime = missionEndTime.Subtract(durationSpan);

        playTime = Helpers.FXLinear(TimeController.GetServerOrLocalUtcTime().Ticks, missionStartTime.Ticks,
                                                   missionEndTime.Ticks, 0f, 1, true);
      }

      // Uses the default instant switch, so battle music cuts in rather than blending.
      ChangeMusicTheme(soundId, AudioController.GameMusic.BattleTheme, playTime);
    }

    // continueCurrentAudioClip should always be false for battle->cooldown - since we need to refresh the music to 
    // the current sceneTheme, because the sceneTheme music switch was only caused during the battle, 
    // but does not take effects during Cool down (as that takes only registered battleTheme). (just like in SwitchToBattleMusic())
    public void SwitchToCooldownMusic(bool continueCurrentAudioClip = false) {
      // during the tutorial (for now) we do not want to have some specific music
      if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial) {
        return;
      }

      // get the right cooldown music for the current play scene
      SoundId soundId = continueCurrentAudioClip
        ? currentMusicClipSoundId
        : GetNextSceneCooldownSoundId(NetworkController.Instance.CurrentPlayScene);

      TimeSpan timeRemainingInCooldown = LiveMissionController.Instance.GetTimeTillNextLiveMission();
      // The cooldown window is reconstructed the same way as the mission window, with the
      // balancing delay between missions as its length.
      DateTime cooldownEndTime = TimeController.GetServerOrLocalUtcTime().AddMilliseconds(timeRemainingInCooldown.TotalMilliseconds);

      DateTime cooldownStartTime = cooldownEndTime.Subtract(new TimeSpan(0, 0, 0, Balancing.Instance.LiveMissionDelayBetweenMissions));

      float playTime = Helpers.FXLinear(TimeController.GetServerOrLocalUtcTime().Ticks, cooldownStartTime.Ticks,
                                                 cooldownEndTime.Ticks, 0f, 1, true);

      // Uses the BattleTheme music type and a non-instant switch, so the clip is blended on the
      // same source at blendSpeed.
      ChangeMusicTheme(soundId, AudioController.GameMusic.BattleTheme, playTime, false);
    }

    /// <summary>
    /// Both paths store the clip id first and call SetGameMusic with the given type; only the clip
    /// switch differs between a hard switch and a blend.
    /// </summary>
    private void ChangeMusicTheme(SoundId soundId, AudioController.GameMusic musicType, float playtime, bool instant = true) {
      currentMusicClipSoundId = soundId;
      if (instant) {
        AudioLocator.GetAudio().SwitchMusicClipAndPlay(soundId, musicType, playtime);
        AudioLocator.GetAudio().SetGameMusic(musicType);
      } else {
        AudioLocator.GetAudio().SmoothlySwitchMusicAudioClipOnSource(soundId, blendSpeed, playtime);
        AudioLocator.GetAudio().SetGameMusic(musicType);
      }
    }


    // fade to battle music during the pre-battle countdown and fade to cooldown music during the post-battle countdown
    private void HandleOnLiveMissionTimerTicked(TimeSpan timeSpan, bool cooldown = false) {
      // if there are 60 seconds or more left, no fading is needed, just return
      if (timeSpan.Minutes >= 1) { return; }

      // Both branches blend the same BattleTheme source and differ only in target volume and
      // duration. The blend starts on the tick whose Seconds value equals the configured start
      // second.
      if (cooldown) {
        if (timeSpan.Seconds == fadeToBattleStartSeconds) {
          AudioLocator.GetAudio().BlendMusicAudioSourceVolume(AudioController.GameMusic.BattleTheme, fadeToBattleTargetVolume, fadeToBattleStartDuration);
        }
      } else {
        if (timeSpan.Seconds == fadeToCooldownStartSeconds) {
          AudioLocator.GetAudio().BlendMusicAudioSourceVolume(AudioController.GameMusic.BattleTheme, fadeToCooldownTargetVolume, fadeToCooldownStartDuration);
        }
      }
    }


    private void HandleOnLiveMissionFinshed(string winnerName, int winnerId) {
      SwitchToCooldownMusic();
    }

    private void HandleOnLiveMissionStarted(LiveMissionData mission) {
      SwitchToBattleMusic();
    }

    /// <summary>
    /// Battle and Leaderboard both go through SwitchToBattleMusic, which itself falls back to
    /// cooldown music when no mission is running. Screens not listed leave the music unchanged.
    /// </summary>
    private void HandleOnGameScreenChanged(GameScreen gameScreen) {
      switch (gameScreen) {
        case GameScreen.MainScreen:
          AudioLocator.GetAudio().SetGameMusic(AudioController.GameMusic.MainTheme);
          AudioLocator.GetAudio().SwitchMusicClipAndPlay(SoundId.MainTheme, AudioController.GameMusic.MainTheme, 0f);
          break;
        case GameScreen.Battle:
          SwitchToBattleMusic();
          break;
        case GameScreen.Leaderboard:
          SwitchToBattleMusic();
          break;
      }
    }
  }
}
