// Stand-in for UnityEngine's Object, Component, Behaviour, MonoBehaviour and ScriptableObject (Unity engine; not
// rebuilt here): names, Destroy at the end of the frame, Instantiate (CoreClone.cs), `==`/bool that treat destroyed
// objects as null, component lookup, `enabled` with OnEnable/OnDisable, and MonoBehaviour coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class Object
    {
        [NonSerialized] internal string _name = "";
        [NonSerialized] internal bool destroyed;

        // A component's name is its GameObject's name, as in Unity.
        public string name
        {
            get => this is Component c && c.gameObject is { } go ? go._name : _name;
            set { if (this is Component c && c.gameObject is { } go) go._name = value; else _name = value ?? ""; }
        }

        public static void Destroy(Object obj)
        {
            if (obj) Lifecycle.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Cloner.Instantiate(original, null, true, position, rotation);

        // Unity compares with the engine side: a destroyed object equals null, two live objects equal when they are one.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull && (a is null || b is null || ReferenceEquals(a, b));
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";
    }

    public partial class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    // Lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit) reach
    // every Behaviour, so stand-in components can use them too.
    public partial class Behaviour : Component
    {
        private bool _enabled = true;
        [NonSerialized] internal bool awoken, onEnableCalled, started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (value) Lifecycle.EnableBehaviour(this);
                else if (onEnableCalled) Lifecycle.DisableBehaviour(this);
            }
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }

    public partial class ScriptableObject : Object
    {
        // As Unity's serializer does, a new instance's serialized lists and arrays are empty, not null.
        public static T CreateInstance<T>() where T : ScriptableObject => Cloner.WithEmptyCollections((T)Activator.CreateInstance(typeof(T), true));
    }
}
