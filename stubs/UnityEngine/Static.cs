// Stand-in for UnityEngine's static classes Time, Debug, Application and PlayerPrefs and the RuntimePlatform enum
// (Unity engine; not rebuilt here): a fixed 1/60 s frame scaled by timeScale; log lines on standard output;
// the platform, version, data path, OpenURL and Quit; PlayerPrefs kept in a JSON file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class Time
    {
        internal const float FrameSeconds = 1f / 60;

        public static float timeScale { get; } = 1;
        public static float deltaTime { get; private set; } = FrameSeconds;
        public static float unscaledDeltaTime { get; private set; } = FrameSeconds;
        static double scaledTotal, unscaledTotal;   // summed in double so long runs do not drift
        public static float time => (float)scaledTotal;
        public static float unscaledTime => (float)unscaledTotal;

        internal static void Advance()
        {
            deltaTime = FrameSeconds * timeScale;
            unscaledDeltaTime = FrameSeconds;
            scaledTotal += (double)timeScale / 60;
            unscaledTotal += 1.0 / 60;
        }
    }

    // One line each on standard output; an exception's stack trace goes to standard error.
    public static partial class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception.Message);
            Console.Error.WriteLine(exception);
        }

        static string Text(object message) => message?.ToString() ?? "Null";
    }

    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public static partial class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        // The program's version, as the player's build settings would give it.
        public static string version
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                var info = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return info?.Split('+')[0] ?? assembly?.GetName().Version?.ToString() ?? "";
            }
        }

        public static string persistentDataPath =>
            Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", ".config", "unity3d", "Pelrimex");

        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        public static void Quit() => Engine.QuitRequested = true;
    }

    // Kept in persistentDataPath/prefs.json, read on first use, written on every Set and at quit.
    public static partial class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new();
            public Dictionary<string, float> Floats { get; set; } = new();
        }

        static Store store;
        static string storePath;

        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Store Prefs
        {
            get
            {
                if (store != null && storePath == FilePath) return store;
                storePath = FilePath;
                store = File.Exists(storePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(storePath)) ?? new Store() : new Store();
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) { Prefs.Ints[key] = value; Write(); }
        public static float GetFloat(string key, float defaultValue = 0) => Prefs.Floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetFloat(string key, float value) { Prefs.Floats[key] = value; Write(); }

        internal static void Write()
        {
            if (store == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(storePath));
            File.WriteAllText(storePath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
