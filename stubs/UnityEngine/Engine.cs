// Stand-in for the Unity player loop (Unity engine; not rebuilt here): the driver that the Player and the tests call
// to register scenes and addressable content, make prefabs, run the BeforeSceneLoad methods, run frames and quit.
// Not a Unity API; it does what the Unity player does around the game's scripts.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.AddressableAssets;

namespace UnityEngine
{
    public static class Engine
    {
        internal static int FrameCount;
        static bool quit;

        // build() creates the scene's GameObjects; their Awake/OnEnable run once it returns.
        public static void RegisterScene(int buildIndex, string name, Action build) => Scenes.registered[buildIndex] = (name, build);

        // An addressable asset (e.g. a WorldDataA) that AssetReference(key).LoadAssetAsync hands back.
        public static void RegisterAsset(string key, object asset) => AssetReference.assets[key] = asset;

        // An addressable scene: AssetReference(key).LoadSceneAsync builds the scene registered under buildIndex.
        public static void RegisterSceneAsset(string key, int buildIndex) => AssetReference.sceneKeys[key] = buildIndex;

        // A root GameObject outside every scene: its lifecycle never runs. Objects parented under it are prefab
        // content too (parent them before adding components, or those components get Awake).
        public static GameObject CreatePrefab(string name) => new GameObject(name, Scenes.prefabs);

        // Runs the static methods marked [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)].
        public static void RunInitializeMethods(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { loadType: RuntimeInitializeLoadType.BeforeSceneLoad })
                    {
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
        }

        // One frame: async operations advance (scenes built by them wake up), Start for new behaviours, Update,
        // coroutines, MEC coroutines, LateUpdate, end-of-frame coroutines, then the frame's Destroy calls take effect.
        public static void Frame()
        {
            FrameCount++;
            Time.Advance();
            AsyncOperation.TickAll();
            Lifecycle.RunStarts();
            Lifecycle.RunUpdates(false);
            Coroutines.Run(false);
            MEC.Timing.RunAll();
            Lifecycle.RunUpdates(true);
            Coroutines.Run(true);
            Lifecycle.ProcessDestroys();
        }

        // Runs frames until that much unscaled time has passed (or the game asked to quit).
        public static void Wait(float unscaledSeconds)
        {
            int frames = (int)Math.Ceiling(unscaledSeconds / Time.FrameSeconds - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static bool QuitRequested { get; internal set; }

        // OnApplicationQuit on every live behaviour, then OnDisable/OnDestroy for every object, and PlayerPrefs saved.
        public static void Quit()
        {
            if (quit) return;
            quit = true;
            Lifecycle.Quit();
            PlayerPrefs.Write();
        }

        // Root GameObjects of every loaded scene, scenes in load order.
        public static IEnumerable<GameObject> RootObjects()
        {
            var list = new List<GameObject>();
            foreach (var s in Scenes.loaded) list.AddRange(s.roots);
            return list;
        }
    }
}
