/*
 * Contract for loading and unloading sounds, where KeepSounds reports whether they stay loaded.
 */
using UnityEngine;

public interface ISoundLoader
{
    void LoadSounds();

    void UnloadSounds();

    bool KeepSounds();
}
