/*
 * Drops a tear sprite straight down as an MEC coroutine, plays a hit animation and sound when it
 * lands, then hides the object, after a one-second scaled pause when breaksCart is set.
 */
using System.Collections.Generic;
using Pelrimex.Data;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations {
	public class BeholderTearVisual : BaseEnemyVisual {

		[SerializeField] private float _fallSpeed;
		
		[SerializeField] private int _fallHash;
		[SerializeField] private int _hitHash;
		
		[SerializeField] private Animator _animator;

		
		/// <summary>
		/// Reset runs when the component is added or reset in the editor; it caches the two state
		/// hashes and the Animator on the same object.
		/// </summary>
		private void Reset() {
			_fallHash = Animator.StringToHash("BeholderTearFall");
			_hitHash = Animator.StringToHash("BeholderTearHit");
			_animator = GetComponent<Animator>();
		}
		
		public IEnumerator<float> BeholderTearFall(RuntimeData runtime, float endHeight, bool breaksCart) {
			_animator.Play(_fallHash);
			
			float speed = _fallSpeed * runtime.TimeScale;
			// The local handler keeps the fall speed in step with TimeScale changes mid-fall, and
			// is detached once the tear lands.
			void OnTimeScaleChange(float timescale) => speed = _fallSpeed * timescale;
			runtime.TimeScaleChanged += OnTimeScaleChange;
			Vector3 position = transform.position;
			// MoveTowards lands exactly on endHeight, so this equality test does end the loop; the
			// position is written before each frame wait, so the first frame shows the start
			// point.
			while (position.y != endHeight) {
				transform.position = position;
				yield return float.NegativeInfinity;
				
				position.y = Mathf.MoveTowards(position.y, endHeight, speed * Time.deltaTime);
			}

			position = default;
			
			_animator.Play(_hitHash);
			AudioManager.Play(SoundType.GargoyleDeath);
			runtime.TimeScaleChanged -= OnTimeScaleChange;
			
			if (breaksCart) 
				yield return Timing.WaitForSeconds(1f / runtime.TimeScale);

			gameObject.SetActive(false);
		}
		
	}
}
