// Stand-in for UnityEngine.SceneManagement (Unity engine; not rebuilt here): SceneManager, Scene and LoadSceneMode,
// over scenes that the program registers by build index (Engine.RegisterScene) and builds in code; plus
// UnityEngine's AsyncOperation, which finishes over frames.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // One loaded (or loading) scene: its root objects in order. `live` once built: lifecycle messages run in it.
    internal sealed class SceneData
    {
        public readonly int buildIndex;
        public readonly string name;
        public readonly List<GameObject> roots = new();
        public bool loaded, live;

        public SceneData(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }

        public void SetRootIndex(GameObject go, int index)
        {
            roots.Remove(go);
            roots.Insert(Math.Clamp(index, 0, roots.Count), go);
        }
    }

    internal static class Scenes
    {
        public static readonly Dictionary<int, (string name, Action build)> registered = new();
        public static readonly List<SceneData> loaded = new();          // in load order
        public static readonly SceneData prefabs = new(-1, "Prefabs");   // holds prefabs: never live
        public static readonly SceneData hidden = new(-1, "Hidden") { loaded = true, live = true };   // e.g. MEC's Timing Controller
        public static SceneData active, building;

        public static SceneData SceneForNewObject()
        {
            if (building != null) return building;
            if (active != null) return active;
            if (loaded.Count > 0) return loaded[0];
            var untitled = new SceneData(-1, "Untitled") { loaded = true, live = true };
            loaded.Add(untitled);
            return active = untitled;
        }

        public static IEnumerable<SceneData> LiveScenes()
        {
            foreach (var s in loaded.ToArray()) if (s.live) yield return s;
        }

        // Creates a scene's objects through its registered build method, then runs their Awake/OnEnable.
        public static SceneData Build(int buildIndex, SceneData scene = null)
        {
            if (!registered.TryGetValue(buildIndex, out var entry))
                throw new ArgumentException($"Scene with build index {buildIndex} is not registered");
            scene ??= new SceneData(buildIndex, entry.name);
            if (!loaded.Contains(scene)) loaded.Add(scene);
            var outer = building;
            building = scene;
            try { entry.build(); }
            finally { building = outer; }
            scene.loaded = scene.live = true;
            active ??= scene;
            foreach (var root in scene.roots.ToArray()) if (root.Live) Lifecycle.Activate(root);
            return scene;
        }

        // Destroys a scene's objects now (OnDisable, OnDestroy) and removes it from the loaded scenes.
        public static void Unload(SceneData scene)
        {
            foreach (var root in scene.roots.ToArray()) Lifecycle.DestroyNow(root);
            scene.loaded = scene.live = false;
            loaded.Remove(scene);
            if (active == scene) active = loaded.Count > 0 ? loaded[0] : null;
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        static readonly List<AsyncOperation> running = new();
        readonly int frames;
        int framesDone;
        Action onDone;
        internal object result;

        public bool isDone { get; private set; }
        public float progress { get; private set; }

        // An operation that finishes after `frames` frames; onDone runs at that point, before isDone turns true.
        internal AsyncOperation(int frames, Action onDone)
        {
            this.frames = Math.Max(1, frames);
            this.onDone = onDone;
            running.Add(this);
        }

        internal static AsyncOperation Completed()
        {
            var op = new AsyncOperation(1, null) { isDone = true, progress = 1 };
            running.Remove(op);
            return op;
        }

        internal static void TickAll()
        {
            foreach (var op in running.ToArray())
            {
                if (++op.framesDone < op.frames) { op.progress = (float)op.framesDone / op.frames; continue; }
                running.Remove(op);
                try { op.onDone?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                op.progress = 1;
                op.isDone = true;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.loaded;
    }

    public static partial class SceneManager
    {
        // Before any scene is loaded (e.g. in a BeforeSceneLoad method) the active scene is the one the player
        // starts with: the lowest registered build index, not loaded yet.
        public static Scene GetActiveScene()
        {
            if (Scenes.active != null) return new Scene(Scenes.active);
            int first = int.MaxValue;
            foreach (var i in Scenes.registered.Keys) first = Math.Min(first, i);
            return first == int.MaxValue ? default : new Scene(new SceneData(first, Scenes.registered[first].name));
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || !Scenes.loaded.Contains(scene.data)) return false;
            Scenes.active = scene.data;
            return true;
        }

        public static int sceneCount => Scenes.loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(Scenes.loaded[index]);

        // Builds the scene at once; Single first unloads every loaded scene and makes the new one active.
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in Scenes.loaded.ToArray()) Scenes.Unload(s);
            var scene = Scenes.Build(sceneBuildIndex);
            if (mode == LoadSceneMode.Single) Scenes.active = scene;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            var scene = Scenes.loaded.Find(s => s.buildIndex == sceneBuildIndex);
            return scene == null ? null : new AsyncOperation(2, () => Scenes.Unload(scene));
        }
    }
}
