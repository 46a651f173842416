/*
 * Serializable description of one character car: its prefab name under Prefabs/PNJ, its scale
 * factor, whether it has a cover or a trailer, and four sound names that LoadSounds and
 * UnloadSounds pass to SoundManager together.
 */
using UnityEngine;

[System.Serializable]
public class PNJ
{
    public string carName = string.Empty;
    /// <summary>
    /// Multiplied by the scale passed to GeneratePNJ to size the spawned car.
    /// </summary>
    public float carSize = 1.3f;

    public bool hasCache = false;
    public bool carWithRemorque = false;

    public string onEnterScreenSound;
    
    public string onEventActionSound;

    public string onFinishEventSound;

    public string onEndingSound;

    /// <summary>
    /// Copies field by field. All fields are values or strings, so later assignments on either
    /// object don't reach the other.
    /// </summary>
    public PNJ(PNJ copyFrom)
    {
        carName = copyFrom.carName;
        carSize = copyFrom.carSize;
        hasCache = copyFrom.hasCache;
        carWithRemorque = copyFrom.carWithRemorque;
        onEnterScreenSound = copyFrom.onEnterScreenSound;
        onFinishEventSound = copyFrom.onFinishEventSound;
        onEndingSound = copyFrom.onEndingSound;
        onEventActionSound = copyFrom.onEventActionSound;
    }

    public void LoadSounds()
    {
        SoundManager.LoadSound(onEnterScreenSound);
        SoundManager.LoadSound(onFinishEventSound);
        SoundManager.LoadSound(onEndingSound);
        SoundManager.LoadSound(onEventActionSound);
    }
    public void UnloadSounds()
    {
        SoundManager.UnloadSound(onEnterScreenSound, false);
        SoundManager.UnloadSound(onFinishEventSound, false);
        SoundManager.UnloadSound(onEndingSound, false);
        SoundManager.UnloadSound(onEventActionSound, false);
    }
}
