/*
 * Serializable stopwatch for one named analytics event: UpdateTimer adds the given delta to the
 * running total unless paused, and GetTime returns that total in the units of the deltas passed
 * in.
 */
using UnityEngine;

namespace CR.Managers
{
    [System.Serializable]
    public class EventWithTimer
    {	
        public string eventName = string.Empty;

        [SerializeField]
        float timer;

        [SerializeField]
        bool paused;

        public EventWithTimer(string eventName)
        {
            this.eventName = eventName;
            this.timer = 0;
            this.paused = false;
        }

        public void SetPaused(bool paused)
        {
            this.paused = paused;
        }

        public void UpdateTimer(float deltaTime)
        {
            if (!paused)
                timer += deltaTime;
        }

        public float GetTime()
        {
            return timer;
        }

    }
}
