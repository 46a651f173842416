/*
 * Applies a scene's music and ambiance clips and volumes through SoundManager. If the SoundManager
 * singleton does not exist yet, it tries again once after a second. With updateValues set, both
 * volumes are reapplied every frame.
 */
using UnityEngine;

public class SetMusicAndAmbianceSounds : MonoBehaviour
{
    public bool updateValues;
    public string musicClipName = string.Empty;
    [Range(0f, 1f)] public float musicVolume = 1f;
    public string ambianceClipName = string.Empty;
    [Range(0f, 1f)] public float ambianceVolume = 1f;

    // Start is called before the first frame update
    void Start()
    {
        if(Singleton<SoundManager>.Instance != null)
        {
            Play();
        }
        else
        {
            Invoke("Play", 1f);
        }
    }

    void Play()
    {
        // An empty music name stops the music. An empty ambiance name only sets the ambiance
        // volume and does not stop the current ambiance.
        if(musicClipName != string.Empty)
        {
            SoundManager.SetMusicVolume(musicVolume);
            SoundManager.PlayMusic(musicClipName);
        }
        else
        {
            SoundManager.StopMusic();
        }

        if(ambianceClipName != string.Empty)
        {
            SoundManager.SetAmbianceVolume(ambianceVolume);
            SoundManager.PlayAmbiance(ambianceClipName);
        }
        else
        {
            SoundManager.SetAmbianceVolume(ambianceVolume);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!updateValues)
        {
            return;
        }

        SoundManager.SetMusicVolume(musicVolume);
        SoundManager.SetAmbianceVolume(ambianceVolume);
    }
}
