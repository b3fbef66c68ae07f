// Stand-in for the Unity engine's script lifecycle (Unity engine; not rebuilt here): the messages Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy and OnApplicationQuit, found by name on a behaviour's class
// (public or private, parameterless), sent in Unity's order as objects are built, activated, enabled, updated and
// destroyed. Destroy takes effect at the end of the frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }

        static readonly Dictionary<Type, Messages> cache = new();
        static readonly List<Behaviour> behaviours = new();       // awoken and not destroyed, in Awake order
        static readonly List<Behaviour> pendingStart = new();
        static readonly List<Object> pendingDestroy = new();

        static Messages For(Type type)
        {
            if (cache.TryGetValue(type, out var m)) return m;
            m = new Messages();
            foreach (var f in typeof(Messages).GetFields())
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                {
                    var mi = t.GetMethod(f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (mi != null) { f.SetValue(m, mi); break; }
                }
            return cache[type] = m;
        }

        // Sends a message; an exception is logged and the game goes on, as in Unity.
        static void Send(Behaviour b, MethodInfo method)
        {
            if (method == null) return;
            try { method.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        public static void AwakeAndEnable(Behaviour b)
        {
            var m = For(b.GetType());
            if (!b.awoken)
            {
                b.awoken = true;
                behaviours.Add(b);
                Send(b, m.Awake);
            }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.Live)
            {
                b.onEnableCalled = true;
                if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
                Send(b, m.OnEnable);
            }
        }

        public static void EnableBehaviour(Behaviour b)
        {
            if (b.gameObject != null && b.gameObject.Live) AwakeAndEnable(b);
        }

        public static void DisableBehaviour(Behaviour b)
        {
            b.onEnableCalled = false;
            Send(b, For(b.GetType()).OnDisable);
        }

        // The object became live (active in a built scene): Awake and OnEnable for it and its active children.
        public static void Activate(GameObject root)
        {
            foreach (var go in GameObject.Hierarchy(root, true))
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour b && !b.destroyed && go.Live) AwakeAndEnable(b);
        }

        // The object stopped being live: OnDisable for it and its children that were active, and their coroutines end.
        public static void Deactivate(GameObject root)
        {
            foreach (var go in GameObject.Hierarchy(root, false))
            {
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour { onEnableCalled: true } b) DisableBehaviour(b);
                Coroutines.StopObject(go);
            }
        }

        public static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        // The end-of-frame step: objects passed to Destroy go now (and whatever their OnDestroy destroys).
        public static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        public static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>(GameObject.Hierarchy(go, false));
                    foreach (var o in all)
                    {
                        foreach (var c in o.components.ToArray())
                            if (c is Behaviour { onEnableCalled: true } b) DisableBehaviour(b);
                        Coroutines.StopObject(o);
                    }
                    foreach (var o in all)
                        foreach (var c in o.components.ToArray())
                            if (c is Behaviour { awoken: true } b) { Send(b, For(b.GetType()).OnDestroy); Forget(b); }
                    var t = go.transform;
                    if (t._parent != null) t._parent._children.Remove(t);
                    else go.scene?.roots.Remove(go);
                    foreach (var o in all)
                    {
                        o.destroyed = true;
                        foreach (var c in o.components) c.destroyed = true;
                    }
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component comp:
                    if (comp is Behaviour cb)
                    {
                        if (cb.onEnableCalled) DisableBehaviour(cb);
                        if (cb is MonoBehaviour mb) Coroutines.StopAll(mb);
                        if (cb.awoken) { Send(cb, For(cb.GetType()).OnDestroy); Forget(cb); }
                    }
                    comp.gameObject?.components.Remove(comp);
                    comp.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Forget(Behaviour b)
        {
            behaviours.Remove(b);
            pendingStart.Remove(b);
        }

        // Frame phase: Start for every enabled behaviour that has not started yet (also those enabled by a Start).
        public static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var b in batch)
                {
                    if (b.started || b.destroyed || !b.onEnableCalled) continue;
                    b.started = true;
                    Send(b, For(b.GetType()).Start);
                }
            }
        }

        public static void RunUpdates(bool late)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!b.started || !b.onEnableCalled || b.destroyed) continue;
                var m = For(b.GetType());
                Send(b, late ? m.LateUpdate : m.Update);
            }
        }

        // At quit: OnApplicationQuit on every live behaviour, then every scene's objects are disabled and destroyed.
        public static void Quit()
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.gameObject.Live) Send(b, For(b.GetType()).OnApplicationQuit);
            var scenes = new List<SceneData>(Scenes.loaded) { Scenes.hidden };
            foreach (var s in scenes)
                foreach (var root in s.roots.ToArray()) DestroyNow(root);
            pendingDestroy.Clear();
        }
    }
}
