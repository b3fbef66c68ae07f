// Stand-in for UnityEngine.Pool's ObjectPool<T> (Unity engine; not rebuilt here): a stack of released
// instances, handed out again by Get before new ones are created.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public partial class ObjectPool<T> where T : class
    {
        private readonly Stack<T> _free = new Stack<T>();
        private readonly Func<T> _create;
        private readonly Action<T> _onGet, _onRelease, _onDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            _onGet = actionOnGet;
            _onRelease = actionOnRelease;
            _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        public T Get()
        {
            T element = _free.Count > 0 ? _free.Pop() : _create();
            _onGet?.Invoke(element);
            return element;
        }

        // Released past maxSize, the element is destroyed instead of kept.
        public void Release(T element)
        {
            if (_collectionCheck && _free.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _onRelease?.Invoke(element);
            if (_free.Count < _maxSize) _free.Push(element);
            else _onDestroy?.Invoke(element);
        }
    }
}
