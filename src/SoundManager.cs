/*
 * Routes game audio through one persistent manager that owns five channels (music, game effects,
 * UI effects, voice, ambient), each a SoundSource wrapping a pool of AudioSources. Game events
 * arrive through listeners registered in OnEnable and turn into music cross-fades, volume changes,
 * voice lines or ambient loops, while static PlayClip methods let other code play effects through
 * the shared instance. Music changes funnel through AddMusic and crossFade, which alternate
 * between two pooled sources so one fades out while the other fades in. One-shot clips run as
 * coroutines that claim a free source, wait the clip length and stop it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using GameEvents;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of each half of a music cross-fade.
    /// </summary>
    private float fadeTime = 1f;
    private bool sceneStarted = true;

    /// <summary>
    /// Set by the first manager to wake; every static method returns without effect while it is
    /// null.
    /// </summary>
    public static SoundManager instance;
    [SerializeField]
    private SoundSource musicSource;
    [SerializeField]
    private SoundSource effectsSource;
    [SerializeField]
    private SoundSource effectsUISource;
    [SerializeField]
    private SoundSource voiceSource;
    [SerializeField]
    private SoundSource ambientSource;
    private ISceneData scene;
    /// <summary>
    /// Asset currently chosen for music, compared by reference so the same asset is not restarted.
    /// </summary>
    private MusicAsset music;
    private bool effectPlaying;
    private bool enemySighted;

    /// <summary>
    /// Null when no manager exists yet.
    /// </summary>
    public static MusicAsset CurrentMusic
    {
        get
        {
            if (instance != null)
            {
                return instance.music;
            }

            return null;
        }
    }

    // Awake is always called before any Start functions
    private void Awake()
    {
        // Check if instance already exists
        if (instance == null)
        {
            // if not, set instance to this
            instance = this;
            // Sets this to not be destroyed when reloading scene
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            // Destroy duplicate manager
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Applies saved volumes once at start; the ambient channel shares the sound effects volume
    /// rather than having its own.
    /// </summary>
    private void Start()
    {
        musicSource.Volume = Settings.MusicVolume;
        effectsSource.Volume = Settings.SoundFXVolume;
        effectsUISource.Volume = Settings.SoundFXUIVolume;
        voiceSource.Volume = Settings.VoiceVolume;
        ambientSource.Volume = Settings.SoundFXVolume;
    }

    /// <summary>
    /// Every listener added here is removed in OnDisable, so a destroyed duplicate leaves no
    /// handlers behind.
    /// </summary>
    protected void OnEnable()
    {
        Events.instance.AddListener<TacticalCompletedEvent>(onTacticalCompleted);
        Events.instance.AddListener<UpdateMusicEvent>(onUpdateMusic);
        Events.instance.AddListener<SceneStartEvent>(onSceneStart);
        Events.instance.AddListener<UpdateVolumeEvent>(onUpdateVolume);
        Events.instance.AddListener<AlertLevelChangedEvent>(onAlertLevelChanged);
        Events.instance.AddListener<PlayVoiceClipEvent>(onPlayVoiceClip);
        Events.instance.AddListener<MissionCompletedEvent>(onMissionCompleted);
        Events.instance.AddListener<PlayMusicEvent>(onPlayMusic);
    }

    protected void OnDisable()
    {
        Events.instance.RemoveListener<TacticalCompletedEvent>(onTacticalCompleted);
        Events.instance.RemoveListener<UpdateMusicEvent>(onUpdateMusic); 
        Events.instance.RemoveListener<SceneStartEvent>(onSceneStart);
        Events.instance.RemoveListener<UpdateVolumeEvent>(onUpdateVolume);
        Events.instance.RemoveListener<AlertLevelChangedEvent>(onAlertLevelChanged);
        Events.instance.RemoveListener<PlayVoiceClipEvent>(onPlayVoiceClip);
        Events.instance.RemoveListener<MissionCompletedEvent>(onMissionCompleted);
        Events.instance.RemoveListener<PlayMusicEvent>(onPlayMusic);
    }

    /// <summary>
    /// Voice lines play only in the base scene or for a visible character; with follow mode on,
    /// only the follow leader speaks.
    /// </summary>
    void onPlayVoiceClip(PlayVoiceClipEvent e)
    {
        if (e.Character != null)
        {
            if (GameManager.IsBaseScene || e.Character.IsVisible)
            {
                if (e.Character != GameState.FollowLeader && FollowManager.CurrentState == FollowManager.State.On) return;
                // A specific phrase takes priority, then a class clip, and a random clip from the
                // pack is the fallback.
                if (e.Phrase != VoicePack.Phrase.None)
                {
                    PlayVoiceClip(e.Character.Voice, e.Phrase);
                }
                else if (e.Class != Character.ClassType.None)
                {
                    PlayVoiceClip(e.Character.Voice, e.Class);
                }
                else
                {
                    PlayVoiceClip(e.Character.Voice);
                }
            }
        }
    }

    void onUpdateVolume(UpdateVolumeEvent e)
    {
        // Each case saves the setting and applies it live; the Sound case also changes the ambient
        // channel to match Start.
        switch (e.VolumeType)
        {
            case UpdateVolumeEvent.Type.Music:
                Settings.MusicVolume = e.Volume;
                musicSource.Volume = e.Volume;
                // Lets music that was not playing start again after its volume changes.
                updateSceneMusic();
                break;
            case UpdateVolumeEvent.Type.Sound:
                Settings.SoundFXVolume = e.Volume;
                effectsSource.Volume = e.Volume;
                ambientSource.Volume = e.Volume;
                break;
            case UpdateVolumeEvent.Type.Voice:
                Settings.VoiceVolume = e.Volume;
                voiceSource.Volume = e.Volume;
                break;
            case UpdateVolumeEvent.Type.UISound:
                Settings.SoundFXUIVolume = e.Volume;
                effectsUISource.Volume = e.Volume;
                break;
        }
    }

    void onUpdateMusic(UpdateMusicEvent e)
    {
        updateSceneMusic(e.SceneName);
    }

    void onPlayMusic(PlayMusicEvent e)
    {
        AddMusic(e.Music);
    }

    /// <summary>
    /// Resets per-scene state and re-picks music and ambient for the new scene.
    /// </summary>
    void onSceneStart(SceneStartEvent e)
    {
        sceneStarted = true;
        enemySighted = false;
        updateSceneMusic();
        updateSceneAmbient();
    }

    void onMissionCompleted(MissionCompletedEvent e)
    {
        Debug.Log("stop scene ambient");
        // Stops the ambient loop outright instead of lowering its volume.
        ambientSource.Mute();
    }

    void onAlertLevelChanged(AlertLevelChangedEvent e)
    {
        if (GameState.CurrentMission != null)
        {
            // The alert level is stored before the mission's Music is read; AddMusic ignores it
            // when it is the asset already set.
            GameState.CurrentMission.AlertLevel = e.AlertLevel;
            AddMusic(GameState.CurrentMission.Music);
        }
    }

    void onTacticalCompleted(TacticalCompletedEvent e)
    {
        // Re-fades into the current music even if it is the same clip, restarting the track.
        if (music != null && music.Music != null)
        {
            crossFade(music.Music);
        }
    }

    void crossFade(AudioClip toPlay)
    {
        // With music muted nothing starts or stops, so the current track keeps its state.
        if (!Settings.MuteMusic)
        {
            // Finishes any running music tweens first: a pending fade-out stops its source and
            // restores its volume, so the previous track's source is free again and the picks
            // below see a settled state.
            DOTween.Complete(musicSource);
            AudioSource from = musicSource.PlayingSource;
            AudioSource to = musicSource.AvailableSource;
            // From is null when nothing is playing, so only the fade-in runs.
            if (from != null)
                fade(from, Fade.Out, fadeTime);
            to.clip = toPlay;
            fade(to, Fade.In, fadeTime);
        }
    }
    private enum Fade
    {
        In,
        Out
    }

    /// <summary>
    /// Fades one source between silence and its current volume; the tween is tagged with
    /// musicSource so crossFade can complete it early.
    /// </summary>
    void fade(AudioSource source, Fade fade, float fadeDuration = 0.1f)
    {
        float originalVolume = source.volume;
        // For a fade in the target is the volume the source had before being zeroed, so e.g. 0.8
        // fades 0 to 0.8 over the duration.
        float from = fade == Fade.In ? 0f : source.volume;
        float to = fade == Fade.Out ? 0f : source.volume;

        if (fade == Fade.In)
        {
            source.volume = from;
            source.Play();
        }

        source.DOFade(to, fadeDuration).SetId(musicSource).OnComplete(() =>
        {
            // A faded-out source is stopped and its volume put back, so the next fade-in on it
            // reaches the full level again.
            if (fade == Fade.Out)
            {
                source.Stop();
                source.volume = originalVolume;
            }
        });
    }

    void updateSceneMusic(string sceneName = "")
    {
        // With no name, or a name containing "Arena", the scene comes from GameManager's current
        // SceneData; the field keeps its old value when that is null.
        if (string.IsNullOrEmpty(sceneName) || sceneName.Contains("Arena"))
        {
            if (GameManager.instance != null && scene != GameManager.instance.SceneData && GameManager.instance.SceneData != null)
            {
                scene = GameManager.instance.SceneData;
            }
        }
        else
        {
            // Other names are looked up among all game scenes; an unknown name leaves scene null.
            scene = AssetFinder.AllGameScenes.FirstOrDefault(s => s.SceneName == sceneName);
        }

        try
        {
            // New music is only added when the scene's track differs from the one already set;
            // otherwise a stopped channel is restarted with the current track.
            if (scene != null && scene.Music != null && (music == null || music.Music != scene.Music))
            {
                AddMusic(scene.Music);
            }
            else if (!musicSource.IsPlaying && music != null)
            {
                crossFade(music.Music);
            }
        }
        catch (MissingReferenceException)
        {
            Debug.LogWarning("GameObject is null but you tried to use it");
        }
        catch (System.NullReferenceException)
        {
            Debug.LogWarning("GameObject is null but you tried to use it");
        }
    }

    void updateSceneAmbient()
    {
        Debug.Log("try to play scene ambient");
        try
        {
            // Ambient only plays when the current mission's asset lists at least one ambient clip;
            // in every other case the channel is silenced.
            MissionManager missionManager = FindObjectOfType<MissionManager>();
            if (missionManager != null && missionManager.CurrentMission != null && missionManager.CurrentMission.Asset != null && missionManager.CurrentMission.Asset.AmbientSounds != null && missionManager.CurrentMission.Asset.AmbientSounds.Length > 0)
            {
                StopAmbient();
                Debug.Log("play scene ambient");
                // Picks one clip at random from the list and loops it through PlayAmbient.
                PlayAmbient(missionManager.CurrentMission.Asset.AmbientSounds.GetRandom());
            }
            else
            {
                StopAmbient();
            }
        }
        catch (MissingReferenceException)
        {
            Debug.LogWarning("GameObject is null but you tried to use it");
        }
        catch (System.NullReferenceException)
        {
            Debug.LogWarning("GameObject is null but you tried to use it");
        }
    }

    public void AddMusic(MusicAsset music)
    {
        // Setting the same asset again does nothing, so repeated events do not restart the track.
        if (music != null && this.music != music)
        {
            this.music = music;
            // The asset is stored even when it has no clip, so later comparisons still treat it as
            // current.
            if (this.music.Music != null)
            {
                Debug.Log("set music to " + this.music.Music.name);
                crossFade(this.music.Music);
            }
        }
        else if (music == null && GameManager.instance != null)
        {
            Debug.LogError("attempted to add null music " + GameManager.instance.SceneData.SceneName);
        }
    }

    static void PlayVoiceClip(VoicePack voicePack)
    {
        // Skipped in the demo scene, with voice muted or without a voice channel; the three
        // overloads differ only in how the clip is chosen.
        if (!GameManager.IsDemoScene && instance != null && instance.voiceSource != null && voicePack != null && !Settings.MuteVoice)
        {
            AudioClip clip = voicePack.GetRandomClip();

            if (clip != null)
            {
                // Passing the clip length stops the source right as the line finishes.
                instance.StartCoroutine(instance.PlayClipOnSource(clip, instance.voiceSource, clip.length));
            }
        }
    }

    static void PlayVoiceClip(VoicePack voicePack, VoicePack.Phrase phrase)
    {
        if (!GameManager.IsDemoScene && instance != null && instance.voiceSource != null && voicePack != null && !Settings.MuteVoice)
        {
            AudioClip clip = voicePack.GetClip(phrase);
            if (clip != null)
            {
                instance.StartCoroutine(instance.PlayClipOnSource(clip, instance.voiceSource, clip.length));
            }
        }
    }

    static void PlayVoiceClip(VoicePack voicePack, Character.ClassType c)
    {
        if (!GameManager.IsDemoScene && instance != null && instance.voiceSource != null && voicePack != null && !Settings.MuteVoice)
        {
            AudioClip clip = voicePack.GetWeaponAssignClip(c);
            if (clip != null)
            {
                instance.StartCoroutine(instance.PlayClipOnSource(clip, instance.voiceSource, clip.length));
            }
        }
    }


    [System.Serializable]
    public class SoundSource
    {
        [SerializeField]
        private AudioSource[] sources;

        public string Name
        {
            get
            {
                if (sources.Length > 0)
                {
                    return sources[0].name;
                }
                return "";
            }
        }

        /// <summary>
        /// First source not playing; when all are busy it falls back to the first one, and it is
        /// null only for an empty pool.
        /// </summary>
        public AudioSource AvailableSource
        {
            get
            {
                foreach (AudioSource source in sources)
                {
                    if(!source.isPlaying)
                        return source;
                }
                if(sources.Length > 0)
                {
                    return sources[0];
                }
                return null;
            }
        }

        /// <summary>
        /// First source currently playing, or null when the pool is silent.
        /// </summary>
        public AudioSource PlayingSource
        {
            get
            {
                foreach (AudioSource source in sources)
                {
                    if (source.isPlaying)
                        return source;
                }
                return null;
            }
        }

        public bool IsPlaying
        {
            get
            {
                foreach (AudioSource source in sources)
                {
                    if (source.isPlaying) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Stops playback on every busy source rather than changing their volume.
        /// </summary>
        public void Mute()
        {
            foreach (AudioSource source in sources)
            {
                if (source.isPlaying)
                {
                    source.Stop();
                }
            }
        }

        /// <summary>
        /// Write-only, and applied to every source in the pool at once.
        /// </summary>
        public float Volume
        {
            set
            {
                foreach (AudioSource source in sources)
                {
                    source.volume = value;
                }
            }
        }
    }
    /// <summary>
    /// Game effects go to the effects channel, while the UI effect overload below goes to the UI
    /// channel.
    /// </summary>
    public static void PlayClip(SoundGameEffects.Type effect)
    {
        if (instance != null)
        {
            PlayClip(AssetFinder.GameSoundEffects.GetClip(effect), instance.effectsSource);
        }
    }

    public static void PlayClip(SoundEffects.Type effect)
    {
        if (instance != null)
        {
            PlayClip(AssetFinder.UiSoundEffects.GetClip(effect), instance.effectsUISource);
        }
    }

    public static void PlayClip(AudioClip clip)
    {
        if (instance != null)
        {
            PlayClip(clip, instance.effectsSource);
        }
    }

    public static void PlayAmbient(AudioClip clip)
    {
        if (instance != null)
        {
            // The property is read three times, but it returns the same idle source each time
            // because nothing plays until the last call.
            instance.ambientSource.AvailableSource.clip = clip;
            instance.ambientSource.AvailableSource.loop = true;
            instance.ambientSource.AvailableSource.Play();
        }
    }

    public static void StopClip()
    {
        if (instance != null)
        {
            instance.effectsSource.Mute();
        }
    }

    public static void StopAmbient()
    {
        if (instance != null)
        {
            instance.ambientSource.Mute();
        }
    }

    /// <summary>
    /// Effects are dropped silently when sound effects are muted or the clip or channel is missing.
    /// </summary>
    public static void PlayClip(AudioClip clip, SoundSource source)
    {
        if (instance != null && clip != null && source != null && !Settings.MuteSoundFX)
        {
            instance.StartCoroutine(instance.PlayClipOnSource(clip, source));
        }
    }

    /// <summary>
    /// The clip keeps looping for the given number of seconds before it is stopped.
    /// </summary>
    public static void PlayClipLoop(SoundGameEffects.Type effect, float duration)
    {
        if (AssetFinder.GameSoundEffects != null)
        {
            PlayClipLoop(AssetFinder.GameSoundEffects.GetClip(effect), duration);
        }
    }

    public static void PlayClipLoop(AudioClip clip, float duration)
    {
        if (instance != null && clip != null && !Settings.MuteSoundFX)
        {
            instance.StartCoroutine(instance.PlayClipOnSource(clip, instance.effectsSource, duration, true));
        }
    }

    /// <summary>
    /// Plays a clip on a free source of the channel and stops it after duration seconds, the clip
    /// length when duration is 0.
    /// </summary>
    private IEnumerator PlayClipOnSource(AudioClip clip, SoundSource source, float duration = 0, bool loop = false)
    {
        if (source != null && sceneStarted)
        {
            AudioSource audioSource = source.AvailableSource;
            // When every source in the pool is busy, AvailableSource returns one that is playing
            // and the clip is dropped instead of cutting it off.
            if (!audioSource.isPlaying)
            {
                if (duration == 0) duration = clip.length;
                audioSource.clip = clip;
                audioSource.loop = loop;
                audioSource.Play();
                yield return new WaitForSeconds(duration);
                // Stops after the wait whether or not the clip has ended, which is what ends a
                // looping clip.
                audioSource.Stop();
            }
        }
    }

}
