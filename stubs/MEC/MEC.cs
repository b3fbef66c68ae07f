// Stand-in for More Effective Coroutines (MEC, a Unity asset; not rebuilt here): Timing runs IEnumerator<float>
// coroutines once a frame in its Update segment. A yielded float is the time (Time.time) to resume at, so
// WaitForOneFrame (negative infinity) resumes next frame; WaitUntilDone pauses the caller until a coroutine or an
// AsyncOperation is done. A coroutine runs at once up to its first yield. The static members use the first Timing
// that woke up, or one made on a hidden "Timing Controller" object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    // Names one running coroutine; default names none.
    public partial struct CoroutineHandle
    {
        internal readonly int id;
        internal CoroutineHandle(int id) { this.id = id; }
    }

    public partial class Timing : MonoBehaviour
    {
        public const float WaitForOneFrame = float.NegativeInfinity;

        sealed class Routine
        {
            public int id, lastFrame;
            public Timing owner;
            public IEnumerator<float> body;
            public float resumeAt;
            public int waitFor;              // a coroutine id to wait for, or 0
            public AsyncOperation waitOperation;
            public bool done;
        }

        static Timing instance;
        static readonly List<Timing> instances = new();
        static readonly Dictionary<int, Routine> byId = new();
        static int nextId = 1;
        static Routine current;
        [NonSerialized] readonly List<Routine> routines = new();

        static Timing Instance
        {
            get
            {
                if (!instance) instance = new GameObject("Timing Controller", Scenes.hidden).AddComponent<Timing>();
                return instance;
            }
        }

        private void Awake()
        {
            if (!instance) instance = this;
        }

        private void OnDestroy()
        {
            if (instance == (object)this) instance = null;
            foreach (var r in routines.ToArray()) Finish(r);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine) =>
            coroutine == null ? default : Instance.RunCoroutineOnInstance(coroutine);

        public CoroutineHandle RunCoroutineOnInstance(IEnumerator<float> coroutine)
        {
            if (coroutine == null) return default;
            if (!instances.Contains(this)) instances.Add(this);
            var r = new Routine { id = nextId++, owner = this, body = coroutine };
            routines.Add(r);
            byId[r.id] = r;
            Step(r);
            return new CoroutineHandle(r.id);
        }

        public static void KillCoroutines()
        {
            if (instance) foreach (var r in instance.routines.ToArray()) Finish(r);
        }

        public static void KillCoroutines(CoroutineHandle handle)
        {
            if (byId.TryGetValue(handle.id, out var r)) Finish(r);
        }

        public static bool IsValidAndRunning(CoroutineHandle handle) =>
            byId.TryGetValue(handle.id, out var r) && !r.done && r.owner;

        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            if (current == null || !IsValidAndRunning(otherCoroutine)) return 0;
            current.waitFor = otherCoroutine.id;
            return float.NaN;
        }

        public static float WaitUntilDone(AsyncOperation operation)
        {
            if (current == null || operation == null || operation.isDone) return 0;
            current.waitOperation = operation;
            return float.NaN;
        }

        public static float WaitForSeconds(float waitTime) => Time.time + waitTime;

        static void Step(Routine r)
        {
            var outer = current;
            current = r;
            r.waitFor = 0;
            r.waitOperation = null;
            r.lastFrame = Engine.FrameCount;
            bool more;
            try { more = r.body.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            finally { current = outer; }
            if (!more) Finish(r);
            else r.resumeAt = r.body.Current;
        }

        static void Finish(Routine r)
        {
            r.done = true;
            r.owner.routines.Remove(r);
            byId.Remove(r.id);
        }

        static bool Ready(Routine r)
        {
            if (r.done || r.lastFrame == Engine.FrameCount) return false;
            if (r.waitFor != 0) return !IsValidAndRunning(new CoroutineHandle(r.waitFor));
            if (r.waitOperation != null) return r.waitOperation.isDone;
            return float.IsNaN(r.resumeAt) || Time.time >= r.resumeAt;
        }

        // The frame's MEC Update segment, for every enabled Timing (a destroyed one's coroutines are gone).
        internal static void RunAll()
        {
            foreach (var t in instances.ToArray())
            {
                if (!t)
                {
                    foreach (var r in t.routines.ToArray()) Finish(r);
                    instances.Remove(t);
                    continue;
                }
                if (!t.onEnableCalled) continue;
                foreach (var r in t.routines.ToArray())
                    if (Ready(r)) Step(r);
            }
        }
    }

    public static class CoroutineExtensions
    {
        // Ends the coroutine once the object is destroyed or inactive.
        public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
        {
            while (gameObject && gameObject.activeInHierarchy && coroutine.MoveNext())
                yield return coroutine.Current;
        }
    }
}
