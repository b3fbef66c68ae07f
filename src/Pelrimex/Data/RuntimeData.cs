/*
 * Holds a game-speed multiplier plus an instant-time switch that overrides it with 1000.
 * TimeScaleChanged is raised with the effective value whenever a setter changes that value. While
 * instant time is on, the stored multiplier can still change, but no event is raised until instant
 * time is switched off.
 */
using System;
using UnityEngine;

namespace Pelrimex.Data
{
    public class RuntimeData
    {
        public event Action<float> TimeScaleChanged;

        public float TimeScale 
        {
            get
            {
                if (InstantTime)
                {
                    return INSTANT_TIMESCALE;
                }
                return _timeScale;
            }
        }

        public bool InstantTime { get; private set; }

        public float _timeScale = 1.0f;

        public void SetTimeScale(float timeScale)
        {
            // This compares against the effective scale. With instant time on, setting 1000
            // returns without storing anything, and other values are stored silently.
            if (timeScale == TimeScale)
            {
                return;
            }
            _timeScale = timeScale;
            if (InstantTime)
            {
                return;
            }
            TimeScaleChanged?.Invoke(TimeScale);
        }

        public void SetInstantTime(bool active)
        {
            // Toggling always changes the effective scale, so the event fires on every real
            // change.
            if (InstantTime == active)
            {
                return;
            }
            InstantTime = active;
            void NotifyTimeScaleChanged()
            {
                TimeScaleChanged?.Invoke(TimeScale);
            }
            NotifyTimeScaleChanged();
        }

        const float INSTANT_TIMESCALE = 1000f;
    }
}
