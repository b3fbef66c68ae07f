/*
 * Plays pooled one-shot effects by animation type. Awake builds one object pool per serialized
 * prefab, keyed by that prefab's AnimationType. Initialize supplies the RuntimeData that each
 * instance receives whenever it is taken from a pool, so it should be called before any effect is
 * played. Each PlayOneShot overload is a coroutine that takes an instance, places it, and keeps
 * yielding until the instance reports through OnCanQueue that it has finished.
 */
using System;
using System.Collections.Generic;
using Pelrimex.Data;
using UnityEngine;
using UnityEngine.Pool;

namespace Pelrimex.Animations
{
    /// <summary>
    /// Owns the pools, and owns the parent objects that group their instances under this transform.
    /// </summary>
    public class AnimateOneShotController : MonoBehaviour
    {
        public enum AnimationType
        {
            None = 0,
            Explosion_Bomb = 1,
            DustRing_White = 2,
            DustSmall = 3,
            DustLarge = 4,
            BigSplash = 5,
            ChillTouch = 6,
            BumperHit = 7,
            Explosion_Direction = 8,
            Ting = 9,
            DropCloud = 10,
        }

        [SerializeField]
        private AnimateOneShot[] _prefabs;

        /// <summary>
        /// Filled once in Awake; a type with no entry means no prefab was assigned for it.
        /// </summary>
        private Dictionary<AnimationType, ObjectPool<AnimateOneShot>> _objectPools;
        private RuntimeData _runtimeData;

        private void Awake()
        {
            _objectPools = new();

            // Dictionary.Add throws if two prefabs share the same AnimationType, so each type may
            // appear only once in the array.
            foreach (var prefab in _prefabs)
            {
                var parent = new GameObject($"{prefab.name}Parent").transform;
                parent.parent = transform;
                // The variable is declared and set to null first so the createFunc lambda can
                // capture it. The lambda only runs after the pool is assigned, so every created
                // instance receives the real pool.
                ObjectPool<AnimateOneShot> pool = null;
                pool = new ObjectPool<AnimateOneShot>(
                    createFunc: () =>
                    {
                        // Instances start inactive. They are only shown by actionOnGet, so extra
                        // instances the pool creates stay hidden.
                        var instance = Instantiate(prefab, parent);
                        instance.AfterCreate(pool);
                        instance.gameObject.SetActive(false);
                        return instance;
                    },
                    actionOnGet: (instance) =>
                    {
                        instance.gameObject.SetActive(true);
                        // Passes whatever Initialize stored; before Initialize runs this is null.
                        instance.AfterGet(_runtimeData);
                    },
                    actionOnRelease: (instance) => instance.gameObject.SetActive(false),
                    actionOnDestroy: (instance) => Destroy(instance.gameObject)
                );
                _objectPools.Add(prefab.AnimationType, pool);
            }
        }

        public void Initialize(RuntimeData runtimeData)
        {
            _runtimeData = runtimeData;
        }

        /// <summary>
        /// An unknown type logs an error and ends the coroutine at once without yielding a value.
        /// Otherwise the coroutine runs until the instance calls OnCanQueue.
        /// </summary>
        public IEnumerator<float> PlayOneShot(AnimationType animationType, Vector2 pos)
        {
            if (!_objectPools.ContainsKey(animationType))
            {
                Debug.LogError($"No pool for animation type {animationType} found.");
                yield break;
            }

            var instance = _objectPools[animationType].Get();

            instance.transform.position = pos;

            var completed = false;

            // Replaces any callback left on a reused instance, so only the newest caller is
            // signalled.
            instance.OnCanQueue = () => completed = true;

            while (!completed)
            {
                // Negative infinity is yielded as the per-step wait value while polling the flag.
                yield return Single.NegativeInfinity;
            }
        }

        public IEnumerator<float> PlayOneShot(AnimationType animationType, Vector2 pos, float rotation)
        {
            if (!_objectPools.ContainsKey(animationType))
            {
                Debug.LogError($"No pool for animation type {animationType} found.");
                yield break;
            }

            var instance = _objectPools[animationType].Get();

            instance.transform.position = pos;
            // The rotation is in degrees around the Z axis, which suits a 2D scene.
            instance.transform.rotation = Quaternion.Euler(0, 0, rotation);
            var completed = false;

            instance.OnCanQueue = () => completed = true;

            while (!completed)
            {
                yield return Single.NegativeInfinity;
            }
        }
    }
}
