/*
 * Unity component that acts as the game's single audio service: it persists across scenes,
 * registers itself with AudioLocator on Awake and serves sound requests by SoundId. On Awake it
 * indexes the serialized sound groups into a dictionary. Playback goes through that dictionary,
 * then through LoadAudioClip (optionally backed by a least-recently-played clip cache), and ends
 * on one of four AudioSources picked by the sound's type. Music volume is blended by coroutines
 * that write exposed mixer parameters or AudioSource volumes each frame. The three enable flags
 * drive mixer parameters and are saved to and loaded from obscured player prefs as JSON. Editor
 * helpers assign missing ids and renumber duplicated ids.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;

[UsedImplicitly]
public class AudioController : Audio
{
    /// <summary>
    /// Written to the mixer's exposed parameters; -80 is the floor of a mixer group's attenuation
    /// range in decibels, so it acts as silence.
    /// </summary>
    private const float OffVolume = -80;
    private const float MusicOnVolume = -3f;
    /// <summary>
    /// Used only as the end value when BlendMusicVolume fades in the battle track.
    /// </summary>
    private const float BattleOnVolume = 0f;
    private const float EffectsOnVolume = -3f;
    private const float UiOnVolume = -3f;

    [SerializeField] private AudioMixer mainMixer;
    [SerializeField] private AudioSource musicMainAudioSource;
    [SerializeField] private AudioSource musicBattleAudioSource;
    [SerializeField] private AudioSource soundEffectAudioSource;
    [SerializeField] private AudioSource uiEffectAudioSource;
    [SerializeField] private AudioMixerGroup musicAudioGroup;
    [SerializeField] private AudioMixerGroup effectAudioGroup;
    [SerializeField] private AudioMixerGroup uiAudioGroup;
    /// <summary>
    /// Gates only the informational cache logs; warnings are logged regardless of this flag.
    /// </summary>
    [SerializeField] private bool debugOutput;
    #region Variables

    /// <summary>
    /// When false, LoadAudioClip neither reads nor fills the cache, although PreCacheAudioClips
    /// still fills it if doPreCacheAudioClips is set.
    /// </summary>
    [SerializeField]
    [Header("AudioClip Caching")]
    [Space(10)]
    private bool useAudioClipCache;

    [SerializeField] private bool doPreCacheAudioClips;

    /// <summary>
    /// Starts at the enum's default, MainTheme, so SetGameMusic(MainTheme) returns early until
    /// another theme has been requested.
    /// </summary>
    private GameMusic currentMusic;

    /// <summary>
    /// These start true, but the mixer is only written when a property setter runs, which
    /// LoadValues does only if saved settings exist.
    /// </summary>
    private bool musicEnabledState = true;
    private bool effectsEnabledState = true;
    private bool uiEffectsEnabledState = true;

    /// <summary>
    /// Kept so that a new SetGameMusic call can stop a blend still running before starting its own.
    /// </summary>
    private Coroutine blendMusicCoroutine;
    private Coroutine smoothSwitchAudioClipOnSourceCoroutine;
    /// <summary>
    /// Shared by both music sources, so starting a blend on one source stops any blend running on
    /// the other, leaving that one at its partial volume.
    /// </summary>
    private Coroutine blendMusicSourceVolumeCoroutine;

    [SerializeField]
    [Space(10)]
    [Header("Music blending")]
    private float blendSpeed = 0.3f;

    [SerializeField]
    [Range(0, 2)]
    private float inSpeedModifier = 2f;
    [SerializeField]
    [Range(0, 2)]
    private float offSpeedModifier = 0.9f;

    [SerializeField]
    [Space(10)]
    [Header("AudioClip database")]

    private List<SoundEffectGroup> soundEffectGroups = new List<SoundEffectGroup>();
    /// <summary>
    /// Filled once in Awake from soundEffectGroups; editing the groups later does not update it.
    /// </summary>
    private readonly Dictionary<SoundId, SoundEffect> soundEffectDict = new Dictionary<SoundId, SoundEffect>();

    /// <summary>
    /// Eviction starts once adding a clip would exceed this count; PreCacheAudioClips can raise it
    /// at runtime.
    /// </summary>
    [SerializeField] private int cacheSize = 30;
    /// <summary>
    /// Passed to SoundEffect.MinReplayTimePassed before each PlaySoundEffect, so a repeat of the
    /// same effect inside this window is dropped.
    /// </summary>
    [SerializeField] private float minTimeBetweenIdenticalSounds = 0.1f;

    private readonly Dictionary<SoundId, CachedAudioClip> audioClipCache = new Dictionary<SoundId, CachedAudioClip>();

    #endregion
    #region Properties
    public float MinTimeBetweenIdenticalSounds
    {
        get { return minTimeBetweenIdenticalSounds; }
    }

    /// <summary>
    /// Setting the value writes the mixer immediately; enabling also rewinds both music sources to
    /// the start.
    /// </summary>
    public override bool MusicEnabled
    {
        get
        {
            return musicEnabledState;
        }

        set
        {
            musicEnabledState = value;
            SetMusicMuteState(musicEnabledState);
        }
    }
    public override bool EffectsEnabled
    {
        get
        {
            return effectsEnabledState;
        }

        set
        {
            effectsEnabledState = value;
            SetEffectMuteState(effectsEnabledState);
        }
    }
    public override bool UiEffectsEnabled
    {
        get
        {
            return uiEffectsEnabledState;
        }

        set
        {
            uiEffectsEnabledState = value;
            SetUiSoundMuteState(uiEffectsEnabledState);
        }
    }
    #endregion
    #region Unity Methods

    private void Awake()
    {
        // Keeps this object, together with its child temporary crossfade sources, alive across
        // scene loads.
        DontDestroyOnLoad(gameObject);

        var audioController = this;
        // Registered before anything else so code run later can find the service through the
        // locator.
        AudioLocator.Provide(audioController);

        // These read soundEffectGroups directly rather than the dictionary, which is why they can
        // run before FillSoundEffectDict.
        SetInitialMusicVolume(musicMainAudioSource, SoundEffect.SoundType.MainMusic);
        SetInitialMusicVolume(musicBattleAudioSource, SoundEffect.SoundType.BattleMusic);

        FillSoundEffectDict();
    }

    /// <summary>
    /// Pausing pauses only the sources currently playing; on resume each source is unpaused, and
    /// any source still not playing is then started with Play, so a source that was stopped before
    /// the pause also starts its assigned clip.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (musicMainAudioSource.isPlaying)
                musicMainAudioSource.Pause();
            if (musicBattleAudioSource.isPlaying)
                musicBattleAudioSource.Pause();
            if (soundEffectAudioSource.isPlaying)
                soundEffectAudioSource.Pause();
            if (uiEffectAudioSource.isPlaying)
                uiEffectAudioSource.Pause();
        }
        else
        {
            musicMainAudioSource.UnPause();
            if (!musicMainAudioSource.isPlaying)
                musicMainAudioSource.Play();

            musicBattleAudioSource.UnPause();
            if (!musicBattleAudioSource.isPlaying)
                musicBattleAudioSource.Play();

            soundEffectAudioSource.UnPause();
            if (!soundEffectAudioSource.isPlaying)
                soundEffectAudioSource.Play();

            uiEffectAudioSource.UnPause();
            if (!uiEffectAudioSource.isPlaying)
                uiEffectAudioSource.Play();
        }
    }

    /// <summary>
    /// Keys each SoundEffect by its UniqueSoundId cast to SoundId; on a duplicated id the first
    /// entry in group order is kept and both entries' details are logged.
    /// </summary>
    private void FillSoundEffectDict()
    {
        foreach (var soundEffectGroup in soundEffectGroups)
        {
            foreach (var soundEffect in soundEffectGroup.Sounds)
            {
                var soundId = (SoundId) soundEffect.UniqueSoundId;
                if (!soundEffectDict.ContainsKey(soundId))
                {
                    soundEffectDict.Add(soundId, soundEffect);
                }
                else
                {
                    var existingSoundEffect = soundEffectDict[soundId];
                    var debugString = "Existing:\n" + existingSoundEffect.GetDetails() + "\nToAdd:\n" + soundEffect.GetDetails();
                    DebugController.LogWarning("Unable to add duplicated Key to SoundEffectDict!\n" + debugString);
                }
            }
        }
    }

    private void Start()
    {
        // Runs after Awake, so the dictionary is ready and the loaded flags can be applied to the
        // mixer.
        LoadValues();

        if (doPreCacheAudioClips)
            PreCacheAudioClips();
    }

    #endregion
    #region Methods

    /// <summary>
    /// A value type, so List.Contains in AddDuplicate compares group index, index in group and id
    /// field by field.
    /// </summary>
    private struct SoundPos
    {
        public int GroupIndex;
        public int IndexInGroup;
        public uint SoundId;

        public SoundPos(int groupIndex, int indexInGroup, uint soundId)
        {
            GroupIndex = groupIndex;
            IndexInGroup = indexInGroup;
            SoundId = soundId;
        }
    }

    private void SetEffectMuteState(bool play)
    {
        mainMixer.SetFloat("VolumeEffects", play ? EffectsOnVolume : OffVolume);
    }

    /// <summary>
    /// "VolumeMusic" is a separate parameter from "VolumeMainMusic" and "VolumeBattleMusic", which
    /// BlendMusicVolume crossfades, so muting and theme blending do not overwrite each other.
    /// </summary>
    private void SetMusicMuteState(bool play)
    {
        if (play)
        {
            if (musicMainAudioSource != null)
                musicMainAudioSource.time = 0;
            if (musicBattleAudioSource != null)
                musicBattleAudioSource.time = 0;
        }
        mainMixer.SetFloat("VolumeMusic", play ? MusicOnVolume : OffVolume);
    }

    private void SetUiSoundMuteState(bool play)
    {
        mainMixer.SetFloat("VolumeUi", play ? UiOnVolume : OffVolume);
    }

    /// <summary>
    /// Leaves the source untouched when it has no clip or no matching entry; otherwise clamps the
    /// entry's VolumeScale into 0..1, e.g. 1.4 becomes 1.
    /// </summary>
    private void SetInitialMusicVolume(AudioSource audioSource, SoundEffect.SoundType type)
    {
        if (audioSource == null)
            return;
        if (audioSource.clip == null)
            return;

        var soundEffect = GetSoundEffectFromClipAndGroupInfo("Music", type, audioSource.clip);
        if (soundEffect == null)
            return;
        audioSource.volume = Mathf.Clamp(soundEffect.VolumeScale, 0f, 1f);
    }

    /// <summary>
    /// Matches the group name exactly, then the sound type, then a path ending in the clip name,
    /// e.g. a clip named "Theme" matches path "Music/Theme"; the first match in list order wins and
    /// null means none matched.
    /// </summary>
    private SoundEffect GetSoundEffectFromClipAndGroupInfo(string groupName, SoundEffect.SoundType soundType, AudioClip clip)
    {
        foreach (var group in soundEffectGroups)
        {
            if (!group.GroupName.Equals(groupName))
                continue;
            foreach (var soundEffect in group.Sounds)
            {
                if (soundEffect.Type != soundType)
                    continue;
                if (soundEffect.Path.EndsWith(clip.name))
                    return soundEffect;
            }
        }
        return null;
    }


    /// <summary>
    /// A new blend starts from whatever values the mixer holds now, so interrupting a blend
    /// continues smoothly from the partial volumes.
    /// </summary>
    public override void SetGameMusic(GameMusic musicType)
    {
        if (currentMusic == musicType)
            return;

        if (blendMusicCoroutine != null)
            StopCoroutine(blendMusicCoroutine);
        blendMusicCoroutine = StartCoroutine(BlendMusicVolume(musicType));
    }

    private IEnumerator BlendMusicVolume(GameMusic musicToEnable)
    {
        // Set at the start rather than at the end, so a repeated request for the same theme during
        // the blend is ignored.
        currentMusic = musicToEnable;

        float volumeMainMusicStart;
        mainMixer.GetFloat("VolumeMainMusic", out volumeMainMusicStart);

        float volumeBattleMusicStart;
        mainMixer.GetFloat("VolumeBattleMusic", out volumeBattleMusicStart);

        float volumeMainMusicEnd;
        float volumeBattleMusicEnd;

        float volumeMainMusicSpeedModifier;
        float volumeBattleMusicSpeedModifier;

        if (musicToEnable == GameMusic.BattleTheme)
        {
            volumeMainMusicEnd = OffVolume;
            volumeMainMusicSpeedModifier = offSpeedModifier;

            volumeBattleMusicEnd = BattleOnVolume;
            volumeBattleMusicSpeedModifier = inSpeedModifier;

            // Only the track being faded in is rewound; the outgoing one keeps playing while it
            // fades out.
            musicBattleAudioSource.time = 0;
        }
        else
        {
            volumeMainMusicEnd = MusicOnVolume;
            volumeMainMusicSpeedModifier = inSpeedModifier;

            volumeBattleMusicEnd = OffVolume;
            volumeBattleMusicSpeedModifier = offSpeedModifier;

            musicMainAudioSource.time = 0;
        }

        float mainVolumeBlend = 0f;
        float battleVolumeBlend = 0f;
        // Both progress values run until the slower one reaches 1; Mathf.Lerp clamps t, so the
        // faster side holds its end value meanwhile. With the defaults the loop lasts about 3.7 s,
        // set by the fade-out rate.
        while (mainVolumeBlend < 1f || battleVolumeBlend < 1f)
        {
            mainVolumeBlend += Time.deltaTime * blendSpeed * volumeMainMusicSpeedModifier;
            battleVolumeBlend += Time.deltaTime * blendSpeed * volumeBattleMusicSpeedModifier;

            float volumeMainMusic = Mathf.Lerp(volumeMainMusicStart, volumeMainMusicEnd, mainVolumeBlend);
            float volumeBattleMusic = Mathf.Lerp(volumeBattleMusicStart, volumeBattleMusicEnd, battleVolumeBlend);

            mainMixer.SetFloat("VolumeMainMusic", volumeMainMusic);
            mainMixer.SetFloat("VolumeBattleMusic", volumeBattleMusic);

            yield return null;
        }
    }

    /// <summary>
    /// Chooses the source from the GameMusic argument, not from the sound's own type, and neither
    /// touches the mixer blend nor changes currentMusic.
    /// </summary>
    public override void SwitchMusicClipAndPlay(SoundId soundId, GameMusic type, float playTime = 0f)
    {
        var soundEffect = GetSoundEffectFromDict(soundId);
        if (soundEffect == null)
        {
            DebugController.LogWarning("Unable to play sound with SoundId '" + soundId + "', not found!");
            return;
        }

        var sourceToUse = type == GameMusic.MainTheme ? musicMainAudioSource : musicBattleAudioSource;

        var clipToUse = LoadAudioClipFromResources(soundEffect.Path);
        if (clipToUse == null)
        {
            DebugController.LogWarning("Unable to play sound with id " + soundEffect.UniqueSoundId + ", clip at path '" + soundEffect.Path + "' not found!");
            return;
        }

        // Stopping before the clip is replaced means the old clip is cut at once with no
        // crossfade.
        sourceToUse.Stop();   // backup stop, to be safe we stop the old music

        sourceToUse.clip = clipToUse;
        sourceToUse.volume = soundEffect.VolumeScale;
        sourceToUse.Play();
        // Set after Play; playTime is a fraction of the length, e.g. 0.5 on a 120 s clip starts at
        // 60 s.
        sourceToUse.time = GetClipTime(clipToUse, playTime);
    }

    /// <summary>
    /// The position in seconds that a fraction (0 to 1) of the clip's length stands for.
    /// </summary>
    private static float GetClipTime(AudioClip clip, float playTime)
    {
        // Values outside 0..1 are clamped first, so 1.5 on a 120 s clip gives 120 s.
        return Mathf.Clamp01(playTime) * clip.length;
    }

    public override void BlendMusicAudioSourceVolume(GameMusic musicType, float targetVolume, float duration)
    {
        var sourceToUse = musicType == GameMusic.MainTheme ? musicMainAudioSource : musicBattleAudioSource;
        if (blendMusicSourceVolumeCoroutine != null)
            StopCoroutine(blendMusicSourceVolumeCoroutine);
        blendMusicSourceVolumeCoroutine = StartCoroutine(BlendAudioSourceVolume(sourceToUse, targetVolume, duration));
    }

    /// <summary>
    /// Example: duration 2 s at 60 frames per second adds about 0.0083 per frame, so about 120
    /// frames pass before the final assignment.
    /// </summary>
    private IEnumerator BlendAudioSourceVolume(AudioSource source, float targetVolume, float duration)
    {
        float startVolume = source.volume;
        float progress = 0f;
        // A duration of zero or less sets the target at once.
        while (progress < 1f && duration > 0f)
        {
            progress += Time.deltaTime / duration;
            source.volume = Mathf.Lerp(startVolume, targetVolume, progress);
            yield return null;
        }

        // Sets the exact target after the loop because the last step can overshoot 1 and Lerp
        // clamps it.
        source.volume = targetVolume;
        blendMusicSourceVolumeCoroutine = null;
    }

    /// <summary>
    /// Uses the source for the sound's own type. A stopped source just switches clip at once; a
    /// source already playing this clip is left alone; otherwise the old clip moves to a temporary
    /// source and the two are crossfaded. A negative overrideblendSpeed means the default
    /// blendSpeed.
    /// </summary>
    public override void SmoothlySwitchMusicAudioClipOnSource(SoundId soundId, float overrideblendSpeed = -1, float playtime = 0f)
    {
        var soundEffect = GetSoundEffectFromDict(soundId);
        if (soundEffect == null)
        {
            DebugController.LogWarning("Unable to switch to clip '" + soundId + "', SoundEffect is unknown!");
            return;
        }

        var sourceToUse = GetAudioSource(soundEffect.Type);
        if (sourceToUse == null)
        {
            DebugController.LogWarning("Unable to switch to clip '" + soundId + "', no AudioSource of type '" + soundEffect.Type + "' found!");
            return;
        }

        var clipToUse = LoadAudioClipFromResources(soundEffect.Path);
        if (clipToUse == null)
        {
            DebugController.LogWarning("Unable to switch to clip '" + soundId + "', no AudioClip could be loaded at path '" + soundEffect.Path + "'!");
            return;
        }

        if (!sourceToUse.isPlaying)
        {
            // The source's volume is not changed here, so the clip plays at the volume the source
            // already had.
            sourceToUse.clip = clipToUse;
            sourceToUse.Play();
            sourceToUse.time = GetClipTime(clipToUse, playtime);
        }
        else
        {
            if (sourceToUse.clip == clipToUse)     // clip already playing
                return;

            // The temporary source copies clip, loop, position, volume, pitch and mixer group so
            // the outgoing music carries on while the real source takes over the new clip.
            var switchTempGo = new GameObject("SwitchAudioClipTempSource");

            var tempOutSource = switchTempGo.AddComponent<AudioSource>();
            tempOutSource.clip = sourceToUse.clip;
            tempOutSource.loop = sourceToUse.loop;
            tempOutSource.time = sourceToUse.time;
            tempOutSource.volume = sourceToUse.volume;
            tempOutSource.pitch = sourceToUse.pitch;
            tempOutSource.outputAudioMixerGroup = sourceToUse.outputAudioMixerGroup;

            // Parenting under this object keeps the temporary source alive across scene loads
            // until the crossfade destroys it.
            switchTempGo.transform.SetParent(this.transform);

            tempOutSource.Play();

            // reset original cource
            sourceToUse.Stop();

            sourceToUse.clip = clipToUse;
            // The real source restarts silent with pitch 1 so the crossfade can raise it to the
            // sound's VolumeScale.
            sourceToUse.volume = 0f;
            sourceToUse.pitch = 1f;
            sourceToUse.Play();
            sourceToUse.time = GetClipTime(clipToUse, playtime);

            // Not stored in a field, so several crossfades started in quick succession can run at
            // the same time.
            StartCoroutine(BlendAudioSourcesInOut(tempOutSource, sourceToUse, true, soundEffect, overrideblendSpeed));
        }
    }

    /// <summary>
    /// Fades one source from its start volume to 0 and the other up to the SoundEffect's
    /// VolumeScale, at rates set by the speed and the in/out modifiers; the loop runs until both
    /// reach 1.
    /// </summary>
    private IEnumerator BlendAudioSourcesInOut(AudioSource sourceToBlendOut, AudioSource sourceToBlendIn, bool destroyBlendOutSourceGo, SoundEffect soundEffect, float overrideblendSpeed = -1)
    {
        float volumeSourceToBlendInStart = sourceToBlendIn.volume;
        float volumeSourceToBlendOutStart = sourceToBlendOut.volume;

        float progressVolumeSourceToBlendIn = 0f;
        float progressVolumeSourceToBlendOut = 0f;

        if (overrideblendSpeed < 0)
            overrideblendSpeed = blendSpeed;

        while (progressVolumeSourceToBlendIn < 1f || progressVolumeSourceToBlendOut < 1f)
        {
            progressVolumeSourceToBlendIn = progressVolumeSourceToBlendIn + Time.deltaTime * overrideblendSpeed * inSpeedModifier;
            progressVolumeSourceToBlendOut = progressVolumeSourceToBlendOut + Time.deltaTime * overrideblendSpeed * offSpeedModifier;

            sourceToBlendIn.volume = Mathf.Lerp(volumeSourceToBlendInStart, soundEffect.VolumeScale, progressVolumeSourceToBlendIn);
            sourceToBlendOut.volume = Mathf.Lerp(volumeSourceToBlendOutStart, 0f, progressVolumeSourceToBlendOut);

            yield return null;
        }

        sourceToBlendIn.volume = soundEffect.VolumeScale;
        if (destroyBlendOutSourceGo)
        {
            // Destroys the whole GameObject, so the flag must only be true for a source created
            // just for the crossfade.
            Destroy(sourceToBlendOut.gameObject);
        }
        yield return null;
    }

    /// <summary>
    /// A missing or empty saved string returns early, keeping the defaults (all enabled) and
    /// leaving the mixer untouched.
    /// </summary>
    public override void LoadValues()
    {
        var settingsJson = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("SoundSettings", string.Empty);

        if (string.IsNullOrEmpty(settingsJson))
            return;

        // Each GetField call passes true as the third argument, and the result is assigned through
        // the property so the mixer is updated; enabling music this way also rewinds the music
        // sources.
        var volumeSettings = new JSONObject(settingsJson);

        bool playMusic;
        volumeSettings.GetField(out playMusic, "PlayMusic", true);
        MusicEnabled = playMusic;

        bool playEffects;
        volumeSettings.GetField(out playEffects, "PlayEffects", true);
        EffectsEnabled = playEffects;

        bool playUiEffects;
        volumeSettings.GetField(out playUiEffects, "PlayUiEffects", true);
        UiEffectsEnabled = playUiEffects;
    }

    public override List<SoundEffectGroup> GetSoundEffectGroupList()
    {
        return soundEffectGroups;
    }

    /// <summary>
    /// The key "SoundSettings" and the three field names must match LoadValues or saved settings
    /// are not read back.
    /// </summary>
    public override void SaveValues()
    {
        var writeToFile = new JSONObject();
        writeToFile.AddField("PlayMusic", MusicEnabled);
        writeToFile.AddField("PlayEffects", EffectsEnabled);
        writeToFile.AddField("PlayUiEffects", UiEffectsEnabled);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("SoundSettings", writeToFile.ToString());
    }

    public override void PlayDelayedSound(SoundId soundId, float delay, float overrideVolumeScale = -1)
    {
        StartCoroutine(DelayedSoundPlay(soundId, delay, overrideVolumeScale));
    }

    private IEnumerator DelayedSoundPlay(SoundId soundId, float delay, float overrideVolumeScale = -1)
    {
        // WaitForSeconds uses scaled time, and the wait stops if this component is disabled or
        // destroyed.
        yield return new WaitForSeconds(delay);

        PlaySound(soundId, overrideVolumeScale);
    }

    public override void PlaySound(SoundId soundId, float overrideVolumeScale = -1)
    {
        if(soundId == SoundId.Achievement)
        {
            DebugController.Log(soundId + " played!");
        }
        var soundEffect = GetSoundEffectFromDict(soundId);
        if (soundEffect == null)
        {
            DebugController.LogWarning("Unable to play sound with SoundId '" + soundId + "', not found!");
            return;
        }

        // Probabilities of 1 or more skip the roll and always play.
        if (soundEffect.PlayProbability < 1f)
        {
            var passed = RollTwoFaceDiceWithChance(soundEffect.PlayProbability);
            if (!passed)
                return;
        }
        PlaySoundEffect(soundEffect, overrideVolumeScale);
    }

    private void PlaySoundEffect(SoundEffect soundEffect, float overrideVolumeScale)
    {
        // Any override above -1 is taken as given; otherwise the absolute VolumeScale is used. A
        // result of 0 or less becomes full volume, e.g. VolumeScale -0.4 gives 0.4, VolumeScale 0
        // gives 1, override -0.5 gives 1.
        var volumeScale = overrideVolumeScale > -1 ? overrideVolumeScale : Mathf.Abs(soundEffect.VolumeScale);
        if (volumeScale <= 0f)
        {
            volumeScale = 1;
        }
        // Checked before the clip is loaded, so a throttled repeat costs no load.
        if (!soundEffect.MinReplayTimePassed(minTimeBetweenIdenticalSounds))
        {
            return;
        }

        var clip = GetAudioClip((SoundId) soundEffect.UniqueSoundId);
        if (clip == null)
        {
            DebugController.LogWarning("Unable to play sound at path '" + soundEffect.Path + "', file not found!");
            return;
        }

        var sourceToUse = GetAudioSource(soundEffect.Type);
        if (sourceToUse)
        {
            // PlayOneShot layers the clip over whatever the source plays; LastPlayTime, used by
            // the replay throttle, is set only once a source was found.
            sourceToUse.PlayOneShot(clip, volumeScale);
            soundEffect.LastPlayTime = Time.time;
        }
    }

    /// <summary>
    /// Returns null for any type not listed, which callers treat as nothing to play.
    /// </summary>
    private AudioSource GetAudioSource(SoundEffect.SoundType type)
    {
        switch (type)
        {
            case SoundEffect.SoundType.Effect:
                return soundEffectAudioSource;
            case SoundEffect.SoundType.Ui:
                return uiEffectAudioSource;
            case SoundEffect.SoundType.BattleMusic:
                return musicBattleAudioSource;
            case SoundEffect.SoundType.MainMusic:
                return musicMainAudioSource;
        }
        return null;
    }

    /// <summary>
    /// Logs its own warning on a miss, so callers that also log produce two warnings for one
    /// missing id.
    /// </summary>
    private SoundEffect GetSoundEffectFromDict(SoundId soundId)
    {
        if (soundEffectDict.ContainsKey(soundId))
        {
            return soundEffectDict[soundId];
        }
        DebugController.LogWarning("SoundEffectDict does not contain the requested SoundId '" + soundId + "'!");
        return null;
    }

    #endregion

	#region AudioCaching

	public override AudioClip GetAudioClip(SoundId soundId)
	{
		// Goes through the cache path, so a clip fetched here counts as recently played.
		return LoadAudioClip(soundId);
	}

    /// <summary>
    /// Returns true ChanceForSideA prior
    /// </summary>
    private bool RollTwoFaceDiceWithChance(float chanceForSideA)
    {
        // Picks a window of width chanceForSideA centred on a random point, moves it back inside
        // 0..1, then wins if a second random value lands in it, so the odds equal the window
        // width.
        var randomChance = Random.Range(0f, 1f);

        float chanceToHeadUseUpper = randomChance + chanceForSideA / 2;
        float chanceToHeadUseLower = randomChance - chanceForSideA / 2;

        // Example: chance 0.3 and centre 0.9 give upper 1.05, so the window becomes 0.7..1; a
        // throw of 0.8 wins.
        if (chanceToHeadUseUpper > 1f)
        {
            chanceToHeadUseUpper = 1f;
            chanceToHeadUseLower = chanceToHeadUseUpper - chanceForSideA;
        }
        // Example: chance 0.3 and centre 0.1 give lower -0.05, so the window becomes 0..0.3.
        if (chanceToHeadUseLower < 0f)
        {
            chanceToHeadUseUpper = chanceForSideA;
            chanceToHeadUseLower = 0f;
        }

        var thrownValue = Random.Range(0f, 1f);
        return chanceToHeadUseLower <= thrownValue && thrownValue <= chanceToHeadUseUpper;
    }

    #endregion

    // maintenance/editor methods

    #region Editor Methods

    private uint GetNextSoundId()
    {
        // Scans every group each call; since each assignment raises the maximum, repeated calls
        // give increasing ids, e.g. a maximum of 11 yields 12, then 13.
        return GetMaxUsedSoundId() + 1;
    }

    /// <summary>
    /// Returns 0 when there are no sounds.
    /// </summary>
    private uint GetMaxUsedSoundId()
    {
        uint maxUsedId = 0;
        foreach (var soundEffectGroup in soundEffectGroups)
        {
            foreach (var soundEffect in soundEffectGroup.Sounds)
            {
                if (soundEffect.UniqueSoundId > maxUsedId)
                {
                    maxUsedId = soundEffect.UniqueSoundId;
                }
            }
        }
        return maxUsedId;
    }

    /// <summary>
    /// Treats id 0 as unassigned and gives each such sound a fresh id, then renumbers duplicates.
    /// Returns true whenever any id was changed, so the caller knows the groups need saving.
    /// </summary>
    public bool ValideUniqueSoundIds()
    {
        bool changeable = false;
        foreach (var soundEffectGroup in soundEffectGroups)
        {
            foreach (var soundEffect in soundEffectGroup.Sounds)
            {
                if (soundEffect.UniqueSoundId == 0)
                {
                    soundEffect.UniqueSoundId = GetNextSoundId();
                    changeable = true;
                }
            }
        }

        var duplicates = GetIdDuplicates(soundEffectGroups);
        if (duplicates.Count == 0)
            return changeable;

        FixDuplicatedSoundIds(ref duplicates);

        return true;
    }

    /// <summary>
    /// Compares every sound with every other sound in both orders, so each duplicate pair is seen
    /// twice; AddDuplicate drops repeats. Each inner list collects all positions of one id, and its
    /// first element is the earliest occurrence in group-then-index order.
    /// </summary>
    private List<List<SoundPos>> GetIdDuplicates(List<SoundEffectGroup> listOfSoundEffectGroups)
    {
        var duplicates = new List<List<SoundPos>>();
        for (int groupIndex = 0; groupIndex < listOfSoundEffectGroups.Count; ++groupIndex)
        {
            for (int soundIndex = 0; soundIndex < listOfSoundEffectGroups[groupIndex].Sounds.Count; ++soundIndex)
            {
                for (int groupIndexLoop = 0; groupIndexLoop < listOfSoundEffectGroups.Count; ++groupIndexLoop)
                {
                    for (int soundIndexLoop = 0; soundIndexLoop < listOfSoundEffectGroups[groupIndexLoop].Sounds.Count; ++soundIndexLoop)
                    {
                        //skip self check
                        if (groupIndex == groupIndexLoop && soundIndex == soundIndexLoop)
                        {
                            // skip over self-check
                            continue;
                        }
                        // Example: id 2 at {0;1}, {0;2} and {1;0} first matches with outer {0;1},
                        // giving the list [{0;1}, {0;2}, {1;0}].
                        if (listOfSoundEffectGroups[groupIndex].Sounds[soundIndex].UniqueSoundId == listOfSoundEffectGroups[groupIndexLoop].Sounds[soundIndexLoop].UniqueSoundId)
                        {
                            // duplicate found
                            AddDuplicate(ref duplicates,
                                listOfSoundEffectGroups[groupIndex].Sounds[soundIndex].UniqueSoundId,
                                groupIndex, soundIndex);
                            AddDuplicate(ref duplicates,
                                listOfSoundEffectGroups[groupIndexLoop].Sounds[soundIndexLoop].UniqueSoundId,
                                groupIndexLoop, soundIndexLoop);
                        }
                    }
                }
            }
        }
        return duplicates;
    }

    /// <summary>
    /// Contains relies on the struct's value equality, so the same position is stored only once per
    /// id.
    /// </summary>
    private void AddDuplicate(ref List<List<SoundPos>> duplicates, uint soundId, int groupIndex, int indexInGroup)
    {
        var listForSoundId = GetOrCreateListForDuplicatesBySoundId(ref duplicates, soundId);
        var newDuplicate = new SoundPos(groupIndex, indexInGroup, soundId);

        if (!listForSoundId.Contains(newDuplicate))
        {
            listForSoundId.Add(newDuplicate);
        }
    }

    /// <summary>
    /// Finds the list whose entries carry this id by linear search; a new list is added empty and
    /// gets its first entry from the caller.
    /// </summary>
    private List<SoundPos> GetOrCreateListForDuplicatesBySoundId(ref List<List<SoundPos>> duplicates, uint soundId)
    {
        foreach (var soundDupGroupList in duplicates)
        {
            foreach (var soundPos in soundDupGroupList)
            {
                if (soundId == soundPos.SoundId)
                {
                    return soundDupGroupList;
                }
            }
        }
        var newListForDuplicates = new List<SoundPos>();
        duplicates.Add(newListForDuplicates);
        return newListForDuplicates;
    }

    /// <summary>
    /// Keeps the id of the first position in each list and gives each other position a new id from
    /// GetNextSoundId; the SoundPos entries still hold the old id afterwards.
    /// </summary>
    private void FixDuplicatedSoundIds(ref List<List<SoundPos>> duplicateGroups)
    {
        foreach (var duplicateGroup in duplicateGroups)
        {
            //skip first, keep id
            for (int index = 1; index < duplicateGroup.Count; ++index)
            {
                var dup = duplicateGroup[index];
                soundEffectGroups[dup.GroupIndex].Sounds[dup.IndexInGroup].UniqueSoundId = GetNextSoundId();
            }
        }
    }

    /// <summary>
    /// Replaces soundEffectGroups with fixed data. The duplicate lists come out as ids 1, 2, 7 and
    /// 5, and with the maximum at 11 the renumbering gives {2;3}=12, {0;2}=13, {1;0}=14, {1;3}=15,
    /// {2;0}=16.
    /// </summary>
    private void TestIdValidation()
    {
        var testSounds = new List<SoundEffectGroup>();

        var group0 = new SoundEffectGroup();
        group0.GroupName = "Ui";
        group0.Sounds = new List<SoundEffect>()
        {
            new SoundEffect() {UniqueSoundId = 1},
            new SoundEffect() {UniqueSoundId = 2},
            new SoundEffect() {UniqueSoundId = 2},
            new SoundEffect() {UniqueSoundId = 4},
            new SoundEffect() {UniqueSoundId = 7},
            new SoundEffect() {UniqueSoundId = 9},
        };

        testSounds.Add(group0);
        var group1 = new SoundEffectGroup();
        group1.GroupName = "Hero";
        group1.Sounds = new List<SoundEffect>()
        {
            new SoundEffect() {UniqueSoundId = 2},
            new SoundEffect() {UniqueSoundId = 3},
            new SoundEffect() {UniqueSoundId = 5},
            new SoundEffect() {UniqueSoundId = 7},
            new SoundEffect() {UniqueSoundId = 10},
        };

        testSounds.Add(group1);
        var group2 = new SoundEffectGroup();
        group2.GroupName = "Effect";
        group2.Sounds = new List<SoundEffect>()
        {
            new SoundEffect() {UniqueSoundId = 5},
            new SoundEffect() {UniqueSoundId = 8},
            new SoundEffect() {UniqueSoundId = 11},
            new SoundEffect() {UniqueSoundId = 1},
        };

        testSounds.Add(group2);

        soundEffectGroups = testSounds;

        var duplicates = GetIdDuplicates(soundEffectGroups);
        foreach (var duplicate in duplicates)
        {
            var firstElement = duplicate[0];
            print(soundEffectGroups[firstElement.GroupIndex].Sounds[firstElement.IndexInGroup].UniqueSoundId + " = {" + PrintList(duplicate) + "}");
        }
        FixDuplicatedSoundIds(ref duplicates);

        foreach (var duplicate in duplicates)
        {
            // duplicate[0].SoundId is still the old id, so each line pairs the old id with the new
            // ids.
            print(duplicate[0].SoundId + " = {" + PrintNewIdDetails(duplicate) + "}");
        }
    }

    /// <summary>
    /// Produces entries such as "{0;2} = [13]" joined by "; ", reading the current id from
    /// soundEffectGroups.
    /// </summary>
    string PrintNewIdDetails(List<SoundPos> groupsWithPrevouslySameId)
    {
        string output = string.Empty;
        for (int index = 0; index < groupsWithPrevouslySameId.Count; ++index)
        {
            var dup = groupsWithPrevouslySameId[index];
            output = output + "{" + dup.GroupIndex + ";" + dup.IndexInGroup + "} = [" + soundEffectGroups[dup.GroupIndex].Sounds[dup.IndexInGroup].UniqueSoundId + "]";
            if (index + 1 < groupsWithPrevouslySameId.Count)
            {
                output += "; ";
            }
        }
        return output;
    }

    /// <summary>
    /// Produces positions such as "{0;1}; {0;2}" with no trailing separator.
    /// </summary>
    string PrintList(List<SoundPos> list)
    {
        string output = string.Empty;
        for (int index = 0; index < list.Count; ++index)
        {
            output = output + "{" + list[index].GroupIndex + ";" + list[index].IndexInGroup + "}";
            if (index + 1 < list.Count)
            {
                output += "; ";
            }
        }
        return output;
    }

#endregion

#region Optimization Helpers

    public override AudioMixer GetAudioMixer()
    {
        return mainMixer;
    }

    public override AudioMixerGroup GetMusicAudioGroup()
    {
        return musicAudioGroup;
    }

    public override AudioMixerGroup GetEffectAudioGroup()
    {
        return effectAudioGroup;
    }

    public override AudioMixerGroup GetUiAudioGroup()
    {
        return uiAudioGroup;
    }

    /// <summary>
    /// Loads every sound marked PreCacheSound whether or not useAudioClipCache is set. If the
    /// result reaches cacheSize, the limit becomes 120% of the count, e.g. 30 clips with a limit of
    /// 30 give 36, so the next runtime load does not evict at once.
    /// </summary>
    private void PreCacheAudioClips()
    {
        foreach (var soundEffectGroup in soundEffectGroups)
        {
            foreach (var soundEffect in soundEffectGroup.Sounds)
            {
                if (!soundEffect.PreCacheSound)
                    continue;

                var soundId = (SoundId) soundEffect.UniqueSoundId;
                var preCacheClip = LoadAudioClipFromResources(soundEffect.Path);
                if (preCacheClip != null)
                {
                    AddAudioClipToCache(soundId, preCacheClip);                    
                }
                else
                {
                    DebugController.LogWarning("Unable to Cache Sound '" + soundEffect.UniqueName + "' with id " + soundEffect.UniqueSoundId + ", nothing found on defined path!");
                }
            }
        }

        if(debugOutput)
            DebugController.Log(audioClipCache.Count + " AudioClips have been Pre-Cached!");
        if (audioClipCache.Count >= cacheSize)
        {
            if(debugOutput)
                DebugController.LogWarning("Pre-Caching AudioClips exceeded set max CacheSize of " + cacheSize + " with a total of " + audioClipCache.Count + " entries. Size increased by 20% for now!");
            cacheSize = Mathf.RoundToInt(audioClipCache.Count * 1.2f);
        }
    }

    /// <summary>
    /// Unloads each clip's audio data before dropping the entries.
    /// </summary>
    private void ClearWholeAudioClipCache()
    {
        foreach (var entry in audioClipCache.Values)
        {
            entry.Clip.UnloadAudioData();
        }

        audioClipCache.Clear();
    }

    /// <summary>
    /// LastPlaytime is set on insert and on each cache hit; eviction removes the entry with the
    /// smallest value.
    /// </summary>
    private class CachedAudioClip
    {
        public SoundId Id;
        public float LastPlaytime;
        public AudioClip Clip;
    }

    /// <summary>
    /// MainTheme is the default value, which currentMusic starts with.
    /// </summary>
    public enum GameMusic
    {
        MainTheme,
        BattleTheme,
    }

    /// <summary>
    /// A cache hit refreshes the entry's time and returns at once; a miss loads from Resources
    /// through the dictionary entry's path and, with caching on, evicts the least recently played
    /// entry if needed before adding the clip.
    /// </summary>
    private AudioClip LoadAudioClip(SoundId soundId)
    {
        // cache
        if (useAudioClipCache && audioClipCache.ContainsKey(soundId))
        {
            audioClipCache[soundId].LastPlaytime = Time.time;
            return audioClipCache[soundId].Clip;
        }

        var soundEffect = GetSoundEffectFromDict(soundId);
        if (soundEffect == null)
        {
            DebugController.LogWarning("Unable to play sound with SoundId '" + soundId + "', not found!");
            return null;
        }

        var loadedClip = LoadAudioClipFromResources(soundEffect.Path);
        if (loadedClip == null)
        {
            DebugController.LogWarning("Unable to play sound at path '" + soundEffect.Path + "', file not found!");
            return null;
        }

        if (!useAudioClipCache)
            return loadedClip;

        // check size
        if (audioClipCache.Count + 1 > cacheSize)
        {
            SoundId longestNotPlayedSoundId = GetLongestNotPlayedSoundId();
            // MainTheme serves as the "nothing found" result of the search, which is what an empty
            // cache gives, e.g. with cacheSize 0; the clip is then returned without caching.
            if (longestNotPlayedSoundId == SoundId.MainTheme)
            {
                DebugController.LogWarning("Error determining longest not played AudioClip, to add new Clip to cache!");
                //error, return clip uncached
                return loadedClip;
            }
            RemoveAudioClipFromCache(longestNotPlayedSoundId);
        }
        AddAudioClipToCache(soundId, loadedClip);
        return loadedClip;
    }

    /// <summary>
    /// Does no size check; LoadAudioClip evicts beforehand and PreCacheAudioClips adjusts cacheSize
    /// afterwards.
    /// </summary>
    private void AddAudioClipToCache(SoundId soundId, AudioClip audioClip)
    {
        if (!audioClipCache.ContainsKey(soundId))
        {
            audioClipCache.Add(soundId, new CachedAudioClip() { Id = soundId, Clip = audioClip, LastPlaytime = Time.time });
            if(debugOutput)
                DebugController.Log("New AudioClip '" + soundId + "' cached, new Cache-Size: (" + audioClipCache.Count + "/" + cacheSize + ")");
        }
        else
        {
            DebugController.LogWarning("Unable to Add Sound '" + soundId + "' to Sound-Cache, it's already cached!");
        }
    }

    /// <summary>
    /// Only removes the dictionary entry; unlike ClearWholeAudioClipCache it does not unload the
    /// clip's audio data.
    /// </summary>
    private void RemoveAudioClipFromCache(SoundId soundId)
    {
        if(debugOutput)
            DebugController.Log("Sound-Cache full, removing longest time not used AudioClip " + soundId);
        if (audioClipCache.ContainsKey(soundId))
        {
            audioClipCache.Remove(soundId);
        }
        else
        {
            DebugController.LogWarning("Unable to Remove Sound '" + soundId + "' from Sound-Cache, it's not cached!");
        }
    }

    /// <summary>
    /// Uses a strict comparison, so among equal times the first entry in dictionary enumeration
    /// order wins; an empty cache returns MainTheme.
    /// </summary>
    private SoundId GetLongestNotPlayedSoundId()
    {
        SoundId longestNotPlayedSoundId = SoundId.MainTheme;
        var oldestPlaytime = Mathf.Infinity;
        foreach (var entry in audioClipCache.Values)
        {
            if (entry.LastPlaytime < oldestPlaytime)
            {
                longestNotPlayedSoundId = entry.Id;
                oldestPlaytime = entry.LastPlaytime;
            }
        }
        return longestNotPlayedSoundId;
    }

    private AudioClip LoadAudioClipFromResources(string path)
    {
        // The path is relative to a Resources folder and has no file extension; null comes back
        // when nothing of type AudioClip is found there.
        return Resources.Load<AudioClip>(path);
    }

    #endregion
}
