/*
 * Loads sound clips from Resources by path, counting loads so that a clip is dropped when its last
 * user unloads it, and plays them on pooled AudioSources: one-shots, eased loops (SMLoopSound),
 * music and ambiance. A sound played without being loaded is loaded on demand. Mute flags are kept
 * in PlayerPrefs. The static calls create the manager on first use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundSettings : ScriptableObject
{
    public string OpenMenuButtonSound;
    public string CloseMenuButtonSound;
    public string CalculatorOnGoodAnswerSound;
    public string CalculatorNumberClickedSound;
    public string CalculatorUndoSound;
    public string[] CalculatorErrorSounds;
}

public class SoundManager : Singleton<SoundManager>
{
    /// <summary>
    /// Each flag is stored as 1 when muted and 0 otherwise; a key never written reads as 0, so
    /// everything starts unmuted.
    /// </summary>
    private const string SoundMutedKey = "SoundMuted", MusicMutedKey = "MusicMuted", AmbianceMutedKey = "AmbianceMuted";

    public SoundSettings settings;

    /// <summary>
    /// Clips are cached by Resources path. A clip played without LoadSound is cached here too but
    /// gets no entry in loadCounts, so UnloadSound leaves it alone.
    /// </summary>
    [System.NonSerialized] private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    [System.NonSerialized] private Dictionary<string, int> loadCounts = new Dictionary<string, int>();
    /// <summary>
    /// sounds holds every handle that has a pooled source attached; stoppingLoops holds the loops
    /// that are fading out; freeSources holds idle AudioSources on this object, ready for Play to
    /// reuse.
    /// </summary>
    [System.NonSerialized] private List<SMSound> sounds = new List<SMSound>();
    [System.NonSerialized] private List<SMLoopSound> stoppingLoops = new List<SMLoopSound>();
    [System.NonSerialized] private List<AudioSource> freeSources = new List<AudioSource>();
    [System.NonSerialized] private AudioSource music, ambiance;
    /// <summary>
    /// ready makes Setup run once, whether it is reached from OnAwake or from Manager.
    /// </summary>
    [System.NonSerialized] private bool ready, soundMuted, musicMuted, ambianceMuted;
    [System.NonSerialized] private string lastRandomSound;

    public static SoundSettings Settings
    {
        get { return Instance != null ? Instance.settings : null; }
    }

    /// <summary>
    /// Init can adopt an instance found in the scene without creating one, so Setup is called here
    /// as well; ready keeps it from running twice.
    /// </summary>
    private static SoundManager Manager
    {
        get
        {
            Init();
            Instance.Setup();
            return Instance;
        }
    }

    protected override void OnAwake()
    {
        Setup();
    }

    private void Setup()
    {
        if (ready)
        {
            return;
        }
        ready = true;
        // Unity keeps only root objects across scene loads, so a manager parented under another
        // object stays tied to that parent's scene.
        if (transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
        soundMuted = PlayerPrefs.GetInt(SoundMutedKey) == 1;
        musicMuted = PlayerPrefs.GetInt(MusicMutedKey) == 1;
        ambianceMuted = PlayerPrefs.GetInt(AmbianceMutedKey) == 1;
        // Music and ambiance get their own sources, which never enter freeSources, so one-shots
        // and loops cannot take them.
        music = NewSource();
        music.loop = true;
        music.mute = musicMuted;
        ambiance = NewSource();
        ambiance.loop = true;
        ambiance.mute = ambianceMuted;
    }

    private AudioSource NewSource()
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        return source;
    }

    /// <summary>
    /// The loop runs backwards because Release removes entries from sounds. A one-shot is released
    /// once its source stops playing. A loop is released only after StopLoopSoundClip has put it in
    /// stoppingLoops, and then only when it has stopped or its volume is 0.01 or lower. For
    /// example, a loop at 0.8 faded over 0.5 s stays in the list until about that time has passed.
    /// A handle whose source is gone is released at once.
    /// </summary>
    void Update()
    {
        for (int i = sounds.Count - 1; i >= 0; i--)
        {
            SMSound sound = sounds[i];
            SMLoopSound loop = sound as SMLoopSound;
            if (sound.Source != null)
            {
                if (loop == null && sound.Source.isPlaying)
                {
                    continue;
                }
                if (loop != null)
                {
                    loop.UpdateLoopSoundClip();
                    if (!stoppingLoops.Contains(loop) || (loop.IsPlaying && loop.GetVolume() > 0.01f))
                    {
                        continue;
                    }
                }
            }
            Release(sound);
        }
    }

    /// <summary>
    /// Removing something that is not in a list does nothing, so one-shots pass through safely.
    /// Detach makes IsValid false. The source is then stopped, reset and returned to the pool.
    /// </summary>
    private void Release(SMSound sound)
    {
        sounds.Remove(sound);
        stoppingLoops.Remove(sound as SMLoopSound);
        AudioSource source = sound.Source;
        sound.Detach();
        if (source != null)
        {
            source.Stop();
            source.clip = null;
            source.loop = false;
            freeSources.Add(source);
        }
    }

    /// <summary>
    /// A cached entry whose clip has been destroyed compares equal to null, so it is loaded again.
    /// A missing clip logs a warning and nothing is cached.
    /// </summary>
    private AudioClip GetClip(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        AudioClip clip;
        if (!clips.TryGetValue(name, out clip) || clip == null)
        {
            clip = Resources.Load<AudioClip>(name);
            if (clip == null)
            {
                Debug.LogWarning("SoundManager: no sound at " + name);
                return null;
            }
            clips[name] = clip;
        }
        return clip;
    }

    /// <summary>
    /// When the clip is missing, the handle comes back with no source. This is how PlaySound avoids
    /// returning null. Attach runs before Play, so the handle's volume and pitch are set before the
    /// sound starts. The sound mute flag applies to one-shots and loops alike.
    /// </summary>
    private SMSound Play(SMSound sound, string name, bool loop)
    {
        AudioClip clip = GetClip(name);
        if (clip == null)
        {
            return sound;
        }
        AudioSource source;
        if (freeSources.Count > 0)
        {
            source = freeSources[freeSources.Count - 1];
            freeSources.RemoveAt(freeSources.Count - 1);
        }
        else
        {
            source = NewSource();
        }
        source.clip = clip;
        source.loop = loop;
        source.mute = soundMuted;
        sound.Attach(source, name);
        source.Play();
        sounds.Add(sound);
        return sound;
    }

    /// <summary>
    /// If avoidRepeat is set and the list has more than one entry, a pick equal to the last sound
    /// is shifted. For example, with {a, b, c} and b last, index 1 moves by 1 or 2 to index 2 or 0,
    /// never 1. A one-entry list may repeat. lastRandomSound is shared by every list.
    /// </summary>
    private string PickRandom(string[] names, bool avoidRepeat)
    {
        if (names == null || names.Length == 0)
        {
            return null;
        }
        int index = Random.Range(0, names.Length);
        if (avoidRepeat && names.Length > 1 && names[index] == lastRandomSound)
        {
            index = (index + Random.Range(1, names.Length)) % names.Length;
        }
        lastRandomSound = names[index];
        return lastRandomSound;
    }

    private IEnumerator PlayLater(string name, string[] names, float delay, bool realtime)
    {
        // A realtime wait uses unscaled time, so it still ends while Time.timeScale is 0. The cast
        // gives both branches of the conditional a common type.
        yield return realtime ? (object)new WaitForSecondsRealtime(delay) : new WaitForSeconds(delay);
        if (names != null)
        {
            PlayRandomSound(names);
        }
        else
        {
            PlaySound(name);
        }
    }

    /// <summary>
    /// If the same clip is already playing, it is left alone so the track does not restart. A
    /// missing clip leaves the current track playing.
    /// </summary>
    private static void PlayTrack(AudioSource source, string name)
    {
        AudioClip clip = Manager.GetClip(name);
        if (clip == null || (source.clip == clip && source.isPlaying))
        {
            return;
        }
        source.clip = clip;
        source.Play();
    }

    public static void LoadSound(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        // Every call raises the count, even when no clip exists at name. Each load therefore needs
        // a matching UnloadSound.
        SoundManager manager = Manager;
        int count;
        manager.loadCounts.TryGetValue(name, out count);
        manager.loadCounts[name] = count + 1;
        manager.GetClip(name);
    }

    public static void LoadSounds(string[] names)
    {
        if (names == null)
        {
            return;
        }
        foreach (string name in names)
        {
            LoadSound(name);
        }
    }

    /// <summary>
    /// When the last load is undone the clip is dropped and its loops stop; its one-shots stop too
    /// unless stopSounds is false, which lets them finish.
    /// </summary>
    public static void UnloadSound(string name, bool stopSounds = true)
    {
        // Instance is used instead of Manager, so unloading never creates a manager. For example,
        // a sound loaded twice has count 2; the first unload lowers it to 1, and the second drops
        // the clip. Loops already fading are not released here; Update releases them when the fade
        // ends.
        SoundManager manager = Instance;
        int count;
        if (manager == null || string.IsNullOrEmpty(name) || !manager.loadCounts.TryGetValue(name, out count))
        {
            return;
        }
        if (count > 1)
        {
            manager.loadCounts[name] = count - 1;
            return;
        }
        manager.loadCounts.Remove(name);
        manager.clips.Remove(name);
        foreach (SMSound sound in manager.sounds.ToArray())
        {
            SMLoopSound loop = sound as SMLoopSound;
            if (sound.Name == name && (loop != null ? !manager.stoppingLoops.Contains(loop) : stopSounds))
            {
                manager.Release(sound);
            }
        }
    }

    public static void UnloadSounds(string[] names, bool stopSounds = true)
    {
        if (names == null)
        {
            return;
        }
        foreach (string name in names)
        {
            UnloadSound(name, stopSounds);
        }
    }

    /// <summary>
    /// Never returns null: when the clip cannot be found the sound has no Source.
    /// </summary>
    public static SMSound PlaySound(string name)
    {
        return Manager.Play(new SMSound(), name, false);
    }

    public static SMSound PlayRandomSound(string[] names, bool avoidRepeat = true)
    {
        return PlaySound(Manager.PickRandom(names, avoidRepeat));
    }

    public static void PlaySoundWithDelay(string name, float delay, bool realtime)
    {
        // Manager is evaluated before the argument, so Instance is already set when PlayLater is
        // called.
        Manager.StartCoroutine(Instance.PlayLater(name, null, delay, realtime));
    }

    public static void PlayRandomSoundWithDelay(string[] names, float delay, bool realtime)
    {
        if (names != null && names.Length > 0)
        {
            Manager.StartCoroutine(Instance.PlayLater(null, names, delay, realtime));
        }
    }

    /// <summary>
    /// Starts a looping sound that eases toward its targets each frame; randomStart begins it at a
    /// random point of the clip.
    /// </summary>
    public static SMLoopSound InitLoopSound(string name, float volume, float pitch, float speed, bool randomStart = false)
    {
        SMLoopSound sound = new SMLoopSound();
        // Volume and pitch are set before Play so that Attach applies them. The targets start at
        // the same values, so nothing eases until the targets are changed.
        sound.SetVolume(volume).SetPitch(pitch);
        sound.SetTargetValues(volume, pitch, speed);
        Manager.Play(sound, name, true);
        // A random start happens only when a clip was found and attached.
        if (randomStart && sound.IsValid)
        {
            sound.Source.time = Random.Range(0f, sound.Source.clip.length);
        }
        return sound;
    }

    public static void StopLoopSoundClip(SMLoopSound sound, bool fadeOut, float fadeTime = 0.5f)
    {
        // Handles that are unknown or already released are ignored. A fade without a positive time
        // releases the loop at once; otherwise the loop eases to zero volume at its current target
        // pitch. Repeated calls do not add it to stoppingLoops twice.
        SoundManager manager = Instance;
        if (sound == null || manager == null || !manager.sounds.Contains(sound))
        {
            return;
        }
        if (!fadeOut || fadeTime <= 0f)
        {
            manager.Release(sound);
            return;
        }
        sound.SetTargetValues(0f, sound.GetTargetPitch(), fadeTime);
        if (!manager.stoppingLoops.Contains(sound))
        {
            manager.stoppingLoops.Add(sound);
        }
    }

    public static void PlayMusic(string name)
    {
        PlayTrack(Manager.music, name);
    }

    public static void StopMusic()
    {
        SoundManager manager = Manager;
        manager.music.Stop();
        manager.music.clip = null;
    }

    public static void PlayAmbiance(string name)
    {
        PlayTrack(Manager.ambiance, name);
    }

    public static void SetMusicVolume(float volume)
    {
        // Volume is set directly on the dedicated source and is separate from the mute flag.
        Manager.music.volume = volume;
    }

    public static void SetAmbianceVolume(float volume)
    {
        Manager.ambiance.volume = volume;
    }

    public static bool GetSoundMuted()
    {
        return Manager.soundMuted;
    }

    public static bool GetMusicMuted()
    {
        return Manager.musicMuted;
    }

    public static void SetSoundMuted(bool muted)
    {
        // The new flag is applied to every current sound; sounds started later get it in Play.
        // Music and ambiance keep their own flags.
        SoundManager manager = Manager;
        manager.soundMuted = muted;
        PlayerPrefs.SetInt(SoundMutedKey, muted ? 1 : 0);
        foreach (SMSound sound in manager.sounds)
        {
            if (sound.Source != null)
            {
                sound.Source.mute = muted;
            }
        }
    }

    public static void SetMusicMuted(bool muted)
    {
        SoundManager manager = Manager;
        manager.musicMuted = muted;
        manager.music.mute = muted;
        PlayerPrefs.SetInt(MusicMutedKey, muted ? 1 : 0);
    }

    public static void SetAmbianceMuted(bool muted)
    {
        SoundManager manager = Manager;
        manager.ambianceMuted = muted;
        manager.ambiance.mute = muted;
        PlayerPrefs.SetInt(AmbianceMutedKey, muted ? 1 : 0);
    }
}
