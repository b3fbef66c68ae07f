// Stand-in for the Firebase Unity SDK's FirebaseApp, Firebase.Extensions and Firebase.Analytics (Google Firebase;
// not rebuilt here): dependencies are always available, continuations run at once on the calling (main) thread,
// and analytics events are printed (`Firebase event: <name>`) while collection is enabled.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public partial class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Extensions
{
    public static partial class TaskExtension
    {
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            task.Wait();
            continuation(task);
            return Task.CompletedTask;
        }
    }
}

namespace Firebase.Analytics
{
    public static partial class FirebaseAnalytics
    {
        public const string EventAppOpen = "app_open";
        private static bool _enabled = true;

        public static void SetAnalyticsCollectionEnabled(bool enabled) => _enabled = enabled;

        public static void LogEvent(string name)
        {
            if (_enabled) Debug.Log($"Firebase event: {name}");
        }
    }
}
