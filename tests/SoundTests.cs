/*
 * Exercises the sound layer through objects built in the host: a garage whose music and ambiance
 * setter and two mute buttons drive the SoundManager's tracks, a scene with no SoundManager where
 * music starts late, an eased and fading loop, reference-counted clip loading, and one-shot
 * platform landing sounds. Each test registers its clips with Host.RegisterAsset under the path
 * names later asked for. Scene-building tests fill an inactive root and activate it at the end.
 * The tests then read back the AudioSources, the buttons' Off images and the PlayerPrefs keys the
 * sounds leave behind.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SoundTests {
    /// <summary>
    /// Registers a mono 44100 Hz clip named after its asset path, so clip.name checks can compare
    /// against that path; for 60 seconds the sample count is 44100 × 60 = 2,646,000, truncated to
    /// int.
    /// </summary>
    static void Clip(string path, float seconds) {
        Host.RegisterAsset(path, AudioClip.Create(path, (int)(44100 * seconds), 1, 44100, false));
    }

    /// <summary>
    /// Adds the setter on a child of root and fills its four fields; callers that deactivate root
    /// first have these values in place before the component's Awake runs on activation.
    /// </summary>
    static SetMusicAndAmbianceSounds Setter(GameObject root, string music, float musicVolume, string ambiance, float ambianceVolume) {
        var setter = Program.Child(root, "Music and ambiance").AddComponent<SetMusicAndAmbianceSounds>();
        setter.musicClipName = music;
        setter.musicVolume = musicVolume;
        setter.ambianceClipName = ambiance;
        setter.ambianceVolume = ambianceVolume;
        return setter;
    }

    // the music source is the manager's first, the ambiance its second
    static AudioSource Track(int index) { return SoundManager.Instance.GetComponents<AudioSource>()[index]; }

    /// <summary>
    /// Each button holds a child named Off, and its activeSelf is read as that button's muted
    /// state.
    /// </summary>
    static GameObject Off(SoundUIButton button) { return button.transform.Find("Off").gameObject; }

    [Fact]
    public void The_garage_plays_its_music_and_ambiance_and_the_buttons_mute_them_and_the_sounds() {
        // The garage contents are built in the OnSceneLoad callback, so they exist only once
        // FadeAndLoadScene has loaded that scene, and the two buttons reach the outer locals from
        // there.
        Scenes.Boot();
        SoundUIButton music = null, sounds = null;
        Host.OnSceneLoad(CCScenesManager.SceneName_Garage, scene => {
            var root = new GameObject("Garage");
            root.SetActive(false);
            Setter(root, "Music/garage", 0.7f, "Ambiance/birds", 0.3f);
            music = Program.Child(root, "Music button").AddComponent<SoundUIButton>();
            music.soundType = SoundUIButton.SoundButtonType.music;
            // Only the music button gets its desactivatedImage set; the sound button just has the
            // Off child, and both are checked through that child.
            music.desactivatedImage = Program.Child(music.gameObject, "Off").AddComponent<Image>();
            sounds = Program.Child(root, "Sound button").AddComponent<SoundUIButton>();
            sounds.soundType = SoundUIButton.SoundButtonType.sound;
            Program.Child(sounds.gameObject, "Off").AddComponent<Image>();
            root.SetActive(true);
        });
        // The clips are registered after the load hook but before the load starts, so they are
        // available when the garage objects ask for them.
        Clip("Music/garage", 60f);
        Clip("Ambiance/birds", 60f);
        Clip("Sounds/horn", 5f);
        CCScenesManager.Instance.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        // After five seconds the music plays on the first track at 0.7 and the ambiance on the
        // second at 0.3, the values given to Setter.
        Host.Run(5f);

        Assert.Equal(new object[] { "Music/garage", true, 0.7f }, new object[] { Track(0).clip.name, Track(0).isPlaying, Track(0).volume });
        Assert.Equal(new object[] { "Ambiance/birds", true, 0.3f }, new object[] { Track(1).clip.name, Track(1).isPlaying, Track(1).volume });
        Assert.False(Off(music).activeSelf);
        Assert.False(Off(sounds).activeSelf);

        // The horn is started before any click, so its source already exists when the mutes are
        // toggled.
        var horn = SoundManager.PlaySound("Sounds/horn");
        // The music click mutes both the music and the ambiance tracks but not the horn; only the
        // later sound click mutes the horn's source.
        music.GetComponent<Button>().OnPointerClick(null);
        Assert.True(Off(music).activeSelf);
        Assert.True(Track(0).mute && Track(1).mute);
        Assert.False(horn.Source.mute);
        sounds.GetComponent<Button>().OnPointerClick(null);
        Assert.True(Off(sounds).activeSelf);
        Assert.True(horn.Source.mute);
        // After both clicks all three keys read 1, so the single music click wrote both MusicMuted
        // and AmbianceMuted.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { PlayerPrefs.GetInt("MusicMuted"), PlayerPrefs.GetInt("AmbianceMuted"), PlayerPrefs.GetInt("SoundMuted") });

        // A second music click toggles back: the Off image hides and both tracks play unmuted
        // again.
        music.GetComponent<Button>().OnPointerClick(null);
        Assert.False(Off(music).activeSelf);
        Assert.False(Track(0).mute || Track(1).mute);
    }

    [Fact]
    public void Without_a_SoundManager_the_music_waits_a_second_and_an_empty_name_stops_it() {
        // The garage is built straight from Scenes.Start, not through FadeAndLoadScene; after 0.5
        // s there is still no SoundManager, and after a further 0.6 s, 1.1 s in all, music is
        // playing on the first track.
        Scenes.Start(CCScenesManager.SceneName_Garage, scene => {
            Clip("Music/garage", 60f);
            Clip("Ambiance/birds", 60f);
            var root = new GameObject("Garage");
            root.SetActive(false);
            Setter(root, "Music/garage", 1f, "Ambiance/birds", 1f);
            root.SetActive(true);
        });
        Host.Run(0.5f);
        Assert.True(SoundManager.Instance == null);
        Host.Run(0.6f);
        Assert.True(Track(0).isPlaying);

        // The additive scene's setter has empty clip names and ambiance volume 0.2: the empty
        // music name stops and clears the first track, while the empty ambiance name keeps the
        // birds playing and changes only their volume.
        Host.OnSceneLoad(CCScenesManager.SceneName_Pizza, scene => Setter(new GameObject("Pizza"), "", 1f, "", 0.2f));
        SceneManager.LoadScene(CCScenesManager.SceneName_Pizza, LoadSceneMode.Additive);
        Host.Step(2);
        Assert.False(Track(0).isPlaying);
        Assert.Null(Track(0).clip);
        Assert.Equal(new object[] { "Ambiance/birds", true, 0.2f }, new object[] { Track(1).clip.name, Track(1).isPlaying, Track(1).volume });
    }

    [Fact]
    public void A_loop_eases_to_its_targets_pauses_and_fades_out() {
        Scenes.Start();
        Clip("Sounds/engine", 1f);
        // The loop starts at volume 0.2; after SetTargetValues asks for volume 1 and pitch 1.5,
        // the volume is between 0.3 and 0.95 after 0.05 s, so it eases rather than jumps, and
        // within 0.005 of its target after another second.
        var loop = SoundManager.InitLoopSound("Sounds/engine", 0.2f, 1f, 0.1f);
        var source = loop.Source;
        Assert.Equal(0.2f, source.volume);
        loop.SetTargetValues(1f, 1.5f, 0.1f);
        Host.Run(0.05f);
        Assert.InRange(source.volume, 0.3f, 0.95f);
        Host.Run(1f);
        Assert.InRange(source.volume, 0.995f, 1f);
        Assert.InRange(source.pitch, 1.45f, 1.5f);

        // Setting IsPlaying pauses and resumes the same source, each change seen after one step.
        loop.IsPlaying = false;
        Host.Step();
        Assert.False(source.isPlaying);
        loop.IsPlaying = true;
        Host.Step();
        Assert.True(source.isPlaying);

        // Halfway through the fade-out the loop still holds its source; once the fade ends the
        // source is stopped and the loop's Source is cleared.
        SoundManager.StopLoopSoundClip(loop, true, 0.1f);
        Host.Run(0.05f);
        Assert.Same(source, loop.Source);
        Host.Run(1f);
        Assert.Null(loop.Source);
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void A_clip_stays_until_its_last_user_unloads_it() {
        Scenes.Start();
        Clip("Sounds/horn", 5f);
        // Two loads and one unload leave the clip in use, so the horn keeps playing; the second
        // unload releases it and clears the horn's Source at once, without a step.
        SoundManager.LoadSound("Sounds/horn");
        SoundManager.LoadSound("Sounds/horn");
        var horn = SoundManager.PlaySound("Sounds/horn");
        SoundManager.UnloadSound("Sounds/horn");
        Host.Step();
        Assert.True(horn.Source.isPlaying);
        SoundManager.UnloadSound("Sounds/horn");
        Assert.Null(horn.Source);
    }

    [Fact]
    public void A_falling_platform_plays_one_landing_sound_once_and_only_from_high_enough() {
        PlatformSound high = null, low = null;
        Collision ground = null;
        // The controller is added disabled with one landing sound; the floor gets the
        // GroundForWheels layer, and a Collision is built by hand around its collider to be sent
        // as the OnCollisionEnter argument.
        Scenes.Start(CCScenesManager.SceneName_Fireworks, scene => {
            var root = new GameObject("Destroyer");
            root.SetActive(false);
            var destroyer = root.AddComponent<DestroyerSceneController>();
            destroyer.enabled = false;
            destroyer.platformTouchedGroundSounds = new[] { "Sounds/land" };
            var floor = Program.Child(root, "ground collider");
            floor.layer = LayerMask.NameToLayer("GroundForWheels");
            ground = new Collision { collider = floor.AddComponent<BoxCollider>() };
            high = Program.Child(root, "High platform").AddComponent<PlatformSound>();
            high.transform.position = new Vector3(0f, 4f, 0f);
            low = Program.Child(root, "Low platform").AddComponent<PlatformSound>();
            low.transform.position = new Vector3(3f, 3f, 0f);
            root.SetActive(true);
        });
        Clip("Sounds/land", 1f);
        Host.Step();
        // The low platform at y 3 plays nothing and no SoundManager is created; the high one at y
        // 4 plays the landing sound, and its second collision adds no second playing source.
        low.SendMessage("OnCollisionEnter", ground);
        Assert.True(SoundManager.Instance == null);

        high.SendMessage("OnCollisionEnter", ground);
        high.SendMessage("OnCollisionEnter", ground);
        Assert.Single(SoundManager.Instance.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "Sounds/land");
    }
}
