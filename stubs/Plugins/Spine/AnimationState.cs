// Stand-in for the Spine runtime's AnimationState and TrackEntry: written from what this game's scripts call,
// not the library's source. Tracks keep time; Complete fires at the end of a one-shot and at each loop.
using System;
using System.Collections.Generic;

namespace Spine {
    public class AnimationState {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Start, End, Complete;

        readonly SkeletonData data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data) { this.data = data; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
            var animation = data.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
            // The entry being replaced gets End at once, without the Interrupt event or the mixing
            // that Spine uses when one animation replaces another.
            ClearTrack(trackIndex);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var entry = new TrackEntry(trackIndex, animation, loop);
            tracks[trackIndex] = entry;
            entry.OnStart();
            Start?.Invoke(entry);
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) { return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null; }

        public void ClearTrack(int trackIndex) {
            var entry = GetCurrent(trackIndex);
            if (entry == null) return;
            tracks[trackIndex] = null;
            entry.OnEnd();
            End?.Invoke(entry);
        }

        public void ClearTracks() {
            for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
            tracks.Clear();
        }

        public void Update(float delta) {
            for (int i = 0; i < tracks.Count; i++) {
                var e = tracks[i];
                if (e == null) continue;
                // Complete is raised here during Update, whereas Spine raises it when the state is
                // applied to a skeleton.
                float last = e.trackLast, dur = e.Animation.Duration;
                e.trackTime += delta * e.TimeScale;
                e.trackLast = e.trackTime;
                bool complete = e.Loop
                    ? dur <= 0 || last >= 0 && Math.Floor(last / dur) < Math.Floor(e.trackTime / dur)
                    : e.trackTime >= dur && last < dur;
                if (!complete) continue;
                e.OnComplete();
                Complete?.Invoke(e);
            }
        }
    }

    public class TrackEntry {
        public float trackTime;
        internal float trackLast = -1;
        public event AnimationState.TrackEntryDelegate Start, End, Complete;

        public int TrackIndex { get; }
        public Animation Animation { get; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1;
        public float TrackTime { get { return trackTime; } set { trackTime = value; } }

        internal TrackEntry(int trackIndex, Animation animation, bool loop) {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        internal void OnStart() { Start?.Invoke(this); }
        internal void OnEnd() { End?.Invoke(this); }
        internal void OnComplete() { Complete?.Invoke(this); }
        public override string ToString() { return Animation.Name; }
    }
}
