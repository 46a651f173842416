/*
 * Moves a looping sound toward a target volume and pitch each time UpdateLoopSoundClip is called,
 * easing with Mathf.SmoothDamp over about speed seconds. IsPlaying is compared with its value from
 * the previous update, so Pause or UnPause is called only when it changes. Setters return the
 * instance so that calls can be chained.
 */
using System;
using UnityEngine;

[Serializable]
public class SMLoopSound : SMSound
{
    /// <summary>
    /// Velocity state that SmoothDamp reads and writes; it must persist between updates for the
    /// easing to stay smooth.
    /// </summary>
    private float volumeSpeedReference;
    private float pitchSpeedReference;

    public bool IsPlaying = true;
    private float targetVolume = 1.0f;
    private float targetPitch = 1.0f;
    /// <summary>
    /// Smoothing time in seconds; smaller values reach the targets faster.
    /// </summary>
    private float speed = 0.5f;

    /// <summary>
    /// Starts true to match IsPlaying, so the first update does not call UnPause.
    /// </summary>
    private bool lastUpdateIsPlaying = true;

    public SMLoopSound()
    {
    }


    /// <summary>
    /// returns the target volume that the audio souce will have after the speed has taken effect.
    /// </summary>
    public float GetTargetVolume()
    {
        return this.targetVolume;
    }

    public SMLoopSound SetTargetVolume(float volume)
    {
        // Unlike pitch, the new volume target is stored only when IsValid holds.
        if (IsValid)
        {
            this.targetVolume = volume;
        }
        return this;
    }


    /// <summary>
    /// returns the target pitch that the audio souce will have after the speed has taken effect.
    /// </summary>
    public float GetTargetPitch()
    {
        return this.targetPitch;
    }

    public SMLoopSound SetTargetPitch(float pitch)
     {
        this.targetPitch = pitch;
        return this;
    }

    public float GetSpeed() { return this.speed; }

    public SMLoopSound SetSpeed(float speed)
    {
        this.speed = speed;
        return this;
    }


    /// <summary>
    /// Sets volume, pitch and speed all at once.
    /// </summary>
    public SMLoopSound SetTargetValues(float volume, float pitch, float speed)
    {
        this.targetPitch = pitch;
        this.targetVolume = volume;
        this.speed = speed;

        return this;
    }

    public SMLoopSound UpdateLoopSoundClip()
    {
        if (!IsPlaying)
        {
            if (lastUpdateIsPlaying)
            {
                Source.Pause();
            }
            lastUpdateIsPlaying = IsPlaying;
            return this;
        }

        if (!lastUpdateIsPlaying)
        {
            Source.UnPause();
        }

        // Easing stops only when both values are close, e.g. volume 0.997 against 1.0 (a gap of
        // 0.003) together with pitch 1.02 against 1.0 (a gap of 0.02).
        if (Mathf.Abs(GetVolume() - targetVolume) < 0.005 && Mathf.Abs(GetPitch() - targetPitch) < 0.05)
        {
            lastUpdateIsPlaying = IsPlaying;
            return this;
        }

        this.SetPitch(Mathf.SmoothDamp(this.GetPitch(), this.targetPitch, ref volumeSpeedReference, this.speed));
        this.SetVolume(Mathf.SmoothDamp(this.GetVolume(), this.targetVolume, ref pitchSpeedReference, this.speed));
        lastUpdateIsPlaying = IsPlaying;
        return this;
    }
}
