// Stand-in for the Unity engine's ParticleSystem: written from what this game's scripts call, not the engine's
// source. Nothing is drawn; particles are emitted at the rate, age each frame and die at the end of their lifetime.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum ParticleSystemTriggerEventType { Inside, Outside, Enter, Exit }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component {
        public struct Particle {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }

        public struct EmissionModule {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
        }

        float duration = 5f, startLifetime = 5f, rate = 10f;
        bool loop = true, playOnAwake = true, emissionEnabled = true;
        int maxParticles = 1000;

        [NonSerialized] readonly List<Particle> particles = new List<Particle>();
        [NonSerialized] bool playing, emitting;
        [NonSerialized] float elapsed, pending;

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public int particleCount { get { return particles.Count; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren) {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play(bool withChildren = true) {
            foreach (var ps in Systems(withChildren)) {
                if (!ps.playing) {
                    ps.elapsed = ps.pending = 0f;
                    ps.playing = ps.emitting = true;
                }
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) {
            foreach (var ps in Systems(withChildren)) {
                ps.playing = ps.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particles.Clear();
            }
        }

        public void Emit(int count) {
            // Emitted particles start at the transform's position with zero velocity and the fixed
            // start lifetime; Unity also applies the start speed and a position from the shape
            // module.
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
                particles.Add(new Particle { position = transform.position, remainingLifetime = startLifetime, startLifetime = startLifetime });
        }

        /// <summary>
        /// The list is always emptied and the count is always 0 here; Unity fills the list with the
        /// particles that meet the trigger condition and returns how many there are.
        /// </summary>
        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> result) {
            result.Clear();
            return 0;
        }

        /// <summary>
        /// The list passed in is ignored here; Unity writes those particles back into the system.
        /// </summary>
        public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) { }

        void OnEnable() {
            if (playOnAwake) Play(false);
        }

        void OnDisable() { Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear); }

        void Update() {
            float dt = Time.deltaTime;
            for (int i = particles.Count - 1; i >= 0; i--) {
                var p = particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f) particles.RemoveAt(i);
                else particles[i] = p;
            }
            if (!playing) return;
            if (emitting) {
                elapsed += dt;
                if (!loop && elapsed >= duration) emitting = false;
                else if (emissionEnabled) {
                    pending += rate * dt;
                    int n = (int)pending;
                    pending -= n;
                    Emit(n);
                }
            }
            if (!emitting && particles.Count == 0) playing = false;
        }
    }
}
