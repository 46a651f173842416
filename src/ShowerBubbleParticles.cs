/*
 * Removes bubble particles as they enter a trigger and plays a touch sound for them. Each entering
 * particle gets 0.01 s of remaining life and the list is written back, so it vanishes almost at
 * once. Any entering particle clears allowSound, and Update sets it again after more than 0.5 s,
 * so the sound plays at most once per half second.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ShowerBubbleParticles : MonoBehaviour
{
    private ParticleSystem ps;
    public string bubbleTouchSound = "Test";
    private float timer;

    private List<ParticleSystem.Particle> enter = new List<ParticleSystem.Particle>();
    private bool allowSound = true;

    private void Awake()
    {
        ps = GetComponent<ParticleSystem>();
    }

    private void Start()
    {
        SoundManager.LoadSound(bubbleTouchSound);
    }

    private void Update()
    {
        if (!allowSound)
        {
            timer += Time.deltaTime;
            if (timer > 0.5f)
            {
                allowSound = true;
                timer = 0f;
            }
        }
    }

    void OnParticleTrigger()
    {
        int prt = ps.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);
        for (int i = 0; i < prt; i++)
        {
            if (allowSound)
            {
                SoundManager.PlaySound(bubbleTouchSound);
            }

            allowSound = false;

            // Particle is a struct, so it is copied, changed and stored back into the list before
            // SetTriggerParticles applies it.
            ParticleSystem.Particle p = enter[i];
            p.remainingLifetime = 0.01f;
            enter[i] = p;
        }

        ps.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);
    }
}
