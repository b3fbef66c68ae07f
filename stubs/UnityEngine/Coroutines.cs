// Stand-in for UnityEngine's coroutines (Unity engine; not rebuilt here): YieldInstruction, Coroutine,
// WaitForSeconds (scaled time), WaitForEndOfFrame, and the scheduler behind MonoBehaviour.StartCoroutine: a routine
// runs at once up to its first yield, then after the frame's Updates (null, WaitForSeconds, a Coroutine, an
// AsyncOperation, a nested IEnumerator) or at the end of the frame (WaitForEndOfFrame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new();
        internal bool done, endOfFrame;
        internal int yieldFrame;
        internal float resumeTime = float.NegativeInfinity;
        internal Coroutine waitCoroutine;
        internal AsyncOperation waitOperation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> all = new();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            all.Add(c);
            Step(c);
            return c;
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in all.ToArray()) if (c.owner == (object)owner) Stop(c);
        }

        static void Stop(Coroutine c)
        {
            c.done = true;
            all.Remove(c);
        }

        // Runs the routine until it yields something to wait for, or ends.
        static void Step(Coroutine c)
        {
            c.endOfFrame = false;
            c.waitCoroutine = null;
            c.waitOperation = null;
            c.resumeTime = float.NegativeInfinity;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(c); return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Stop(c); return; }
                    continue;
                }
                c.yieldFrame = Engine.FrameCount;
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSeconds w: c.resumeTime = Time.time + w.seconds; break;
                    case WaitForEndOfFrame: c.endOfFrame = true; break;
                    case Coroutine other: c.waitCoroutine = other; break;
                    case AsyncOperation op: c.waitOperation = op; break;
                }
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.done || c.endOfFrame != endOfFrame) return false;
            if (endOfFrame) return true;
            if (c.waitCoroutine != null) return c.waitCoroutine.done;
            if (c.waitOperation != null) return c.waitOperation.isDone;
            return c.yieldFrame < Engine.FrameCount && Time.time >= c.resumeTime;
        }

        // The frame's coroutine phase (after Update) or its end-of-frame phase.
        public static void Run(bool endOfFrame)
        {
            foreach (var c in all.ToArray())
                if (Ready(c, endOfFrame)) Step(c);
        }

        // A deactivated or destroyed object's coroutines end.
        public static void StopObject(GameObject go)
        {
            foreach (var c in all.ToArray()) if (c.owner.gameObject == (object)go) Stop(c);
        }
    }
}
