/*
 * Records level completions as Unity Gaming Services Analytics events. While the component is
 * enabled, its handler is attached to the static LevelCompleted delegate. Each invocation builds a
 * "levelCompleted" event with seven parameters and records it. Initialize starts data collection.
 */
using System;
using UnityEngine;
using Unity.Services.Analytics;
using Unity.Services.Core;

namespace Pelrimex {
    public class AnalyticsManager : MonoBehaviour {
        private class LevelCompletedEvent : Unity.Services.Analytics.Event {
            public LevelCompletedEvent() : base("levelCompleted") {
            }
            
            /// <summary>
            /// The write-only properties let the object initializer below fill the event's
            /// parameters by name.
            /// </summary>
            public int LevelNumber { set => SetParameter("levelNumber", value); }
            public int WorldNumber { set => SetParameter("worldNumber", value); }
            public int LevelStars { set => SetParameter("levelStars", value); }
            public bool LevelAlreadyCompleted { set => SetParameter("levelAlreadyCompleted", value); }
            public int LevelResets { set => SetParameter("levelResets", value); }
            public int LevelRounds { set => SetParameter("levelRounds", value); }
            public float LevelTotalTime { set => SetParameter("levelTotalTime", value); }
        }
        
        public static bool Consent { get; private set; }
        // (number, world, stars, alreadyCompleted, resets, rounds, time)
        public static Action<int, int, int, bool, int, int, float> LevelCompleted;

        private void OnEnable() {
            LevelCompleted += OnLevelCompleted;
        }

        private void OnDisable() {
            // Detaching on disable stops a disabled or destroyed manager from recording events.
            LevelCompleted -= OnLevelCompleted;
        }

        public void Initialize() {
            AnalyticsService.Instance.StartDataCollection();
        }

        private void OnLevelCompleted(int number, int world, int stars, bool alreadyCompleted, int resets, int rounds, float time) {
            AnalyticsService.Instance.RecordEvent(new LevelCompletedEvent {
                LevelNumber = number + 1,
                WorldNumber = world + 1,
                LevelStars = stars,
                LevelAlreadyCompleted = alreadyCompleted,
                LevelResets = resets,
                LevelRounds = rounds,
                LevelTotalTime = time
            });
        }
    }
}
