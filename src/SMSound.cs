/*
 * Handle on one sound played by SoundManager. Source is its AudioSource while it plays and becomes
 * null once the sound has finished or was stopped; volume and pitch are kept and applied to it.
 * Setters return the instance so that calls can be chained.
 */
using System;
using UnityEngine;

[Serializable]
public class SMSound
{
    [NonSerialized] private AudioSource source;
    private float volume = 1f;
    private float pitch = 1f;

    public string Name { get; private set; }

    public AudioSource Source
    {
        get { return source; }
    }

    public bool IsValid
    {
        get { return source != null; }
    }

    internal void Attach(AudioSource source, string name)
    {
        this.source = source;
        Name = name;
        source.volume = volume;
        source.pitch = pitch;
    }

    internal void Detach()
    {
        source = null;
    }

    public float GetVolume()
    {
        return volume;
    }

    public SMSound SetVolume(float volume)
    {
        this.volume = volume;
        if (source != null)
        {
            source.volume = volume;
        }
        return this;
    }

    public float GetPitch()
    {
        return pitch;
    }

    public SMSound SetPitch(float pitch)
    {
        this.pitch = pitch;
        if (source != null)
        {
            source.pitch = pitch;
        }
        return this;
    }
}
