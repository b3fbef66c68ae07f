/*
 * On Awake, checks Firebase's dependencies asynchronously. On success, the continuation runs on
 * the main thread: it stores the default app, enables analytics collection, sets Initialized and
 * logs an app-open event. On failure it logs the status, and App and Initialized stay unset.
 */
using Firebase;
using Firebase.Extensions;
using Firebase.Analytics;
using UnityEngine;

namespace Pelrimex {
    public class FirebaseManager : MonoBehaviour {
        public FirebaseApp App { get; private set; }

        /// <summary>
        /// Stays false until the dependency check succeeds, which happens some frames after Awake.
        /// </summary>
        public bool Initialized { get; private set; }

        private void Awake() {
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task => {
                var dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available) {
                    App = FirebaseApp.DefaultInstance;
                    FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);

                    Initialized = true;
                    
                    Debug.Log("Firebase Initialized.");

                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventAppOpen);
                } else {
                    Debug.LogError($"Could not resolve all Firebase dependencies: {dependencyStatus}");
                }
            });
        }
    }
}
