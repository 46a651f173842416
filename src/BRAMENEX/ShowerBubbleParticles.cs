/*
 * Removes bubble particles as soon as they enter a trigger and plays a touch sound at most about
 * once every half second; OnParticleTrigger shortens lifetimes and closes the sound gate, and
 * Update reopens it after more than 0.5 seconds.
 */
using System.Collections.Generic;
using ELLEDEX;
using UnityEngine;

namespace BRAMENEX
{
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

        void Start()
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
                    timer = 0;
                }
            }
        }

        private void OnParticleTrigger()
        {
            int numEnter = ps.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);

            for (int i = 0; i < numEnter; i++)
            {
                if (allowSound)
                {
                    SoundManager.PlaySound(bubbleTouchSound, true);
                }

                allowSound = false;
                // Particle is a struct, so the copy with its lifetime cut to 0.01 seconds must be
                // written back into the list and then into the system with SetTriggerParticles.
                ParticleSystem.Particle p = enter[i];
                p.remainingLifetime = 0.01f;

                enter[i] = p;
            }

            ps.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);
        }
    }
}
