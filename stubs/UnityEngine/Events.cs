// Stand-in for UnityEngine.Events' UnityAction and UnityEvent (Unity engine; not rebuilt here). Listeners added
// in code (AddListener) live only on this instance. Persistent listeners, the ones a scene or prefab file holds,
// are a serialized list of (target, method name) that Instantiate copies with the target remapped; they are called
// by reflection, first, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract partial class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        // Removes the listeners added in code; persistent ones stay, as in Unity.
        public abstract void RemoveAllListeners();

        // For the Player's scene code: a listener as a scene file would hold it.
        public void AddPersistentListener(Object target, string methodName)
        {
            if (Find(target, methodName, null) == null && Find(target, methodName, ArgType) == null)
                throw new ArgumentException($"{target.GetType().Name} has no method {methodName} for this event");
            _persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        internal virtual Type ArgType => null;

        protected void InvokePersistent(object arg)
        {
            foreach (PersistentCall call in _persistentCalls.ToArray())
            {
                if (call.target == null) continue;
                MethodInfo m = ArgType != null ? Find(call.target, call.methodName, ArgType) : null;
                if (m != null) m.Invoke(call.target, new[] { arg });
                else Find(call.target, call.methodName, null)?.Invoke(call.target, null);
            }
        }

        // An instance method by name taking no argument (argType null) or one argument argType can be passed to.
        static MethodInfo Find(object target, string name, Type argType)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && (argType == null
                        ? mi.GetParameters().Length == 0
                        : mi.GetParameters().Length == 1 && mi.GetParameters()[0].ParameterType.IsAssignableFrom(argType)));
                if (m != null) return m;
            }
            return null;
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => (_calls ??= new List<UnityAction>()).Add(call);
        public override void RemoveAllListeners() => _calls?.Clear();

        public void Invoke()
        {
            InvokePersistent(null);
            if (_calls != null) foreach (UnityAction call in _calls.ToArray()) call();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();

        internal override Type ArgType => typeof(T0);

        public void AddListener(UnityAction<T0> call) => (_calls ??= new List<UnityAction<T0>>()).Add(call);
        public override void RemoveAllListeners() => _calls?.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            if (_calls != null) foreach (UnityAction<T0> call in _calls.ToArray()) call(arg0);
        }
    }
}
