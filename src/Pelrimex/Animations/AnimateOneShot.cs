/*
 * A pooled one-shot animation whose animator speed follows the runtime time scale. The pool owner
 * calls AfterCreate once, then AfterGet on each reuse to subscribe and restart. FinishedAnimating
 * raises OnFinished, unsubscribes and returns the object to the pool.
 */
using System;
using Pelrimex.Data;
using UnityEngine;
using UnityEngine.Pool;

namespace Pelrimex.Animations {
    public class AnimateOneShot : MonoBehaviour {
        [field: SerializeField] public AnimateOneShotController.AnimationType AnimationType { get; private set; }
        [SerializeField] private Animator _animator;
        
        /// <summary>
        /// Only the setter is public; the callback runs through CanQueue.
        /// </summary>
        public Action OnCanQueue { private get; set; }
        public Action OnFinished { get; set; }
        
        private ObjectPool<AnimateOneShot> _pool;
        private RuntimeData _runtimeData;
        
        
        void Reset() {
            _animator = GetComponentInChildren<Animator>(true);
        }

        public void AfterCreate(ObjectPool<AnimateOneShot> pool) {
            _pool = pool;
        }

        public void AfterGet(RuntimeData runtimeData) {
            _runtimeData = runtimeData;
            _runtimeData.TimeScaleChanged += TimeScaleChanged;
            _animator.speed = runtimeData.TimeScale;
            _animator.SetTrigger("restart");
        }

        public void ForcePlay() {
            _animator.SetTrigger("restart");
        }

        public void CanQueue() { OnCanQueue?.Invoke(); }

        public void FinishedAnimating() {
            OnFinished?.Invoke();
            // Without a pool or runtime data, only OnFinished is raised and the object is not
            // released here.
            if (_runtimeData == null || _pool == null) return;
            // Unsubscribing before release stops a pooled instance reacting to later time scale
            // changes and keeps handlers from piling up across reuses.
            _runtimeData.TimeScaleChanged -= TimeScaleChanged;
            _pool.Release(this);
        }

        private void TimeScaleChanged(float timeScale) {
            _animator.speed = timeScale;
        }
    }
}
