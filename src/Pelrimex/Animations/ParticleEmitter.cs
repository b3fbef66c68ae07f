/*
 * Pooled wrapper around a child particle system that returns itself to its pool once the system
 * stops. AfterCreate must give it the owning pool before any AfterGet; AfterGet subscribes to time
 * scale changes and restarts playback, and the stop callback unsubscribes and releases.
 */
using Pelrimex.Data;
using UnityEngine;
using UnityEngine.Pool;

namespace Pelrimex.Animations
{
	public class ParticleEmitter : MonoBehaviour
	{
		// Serialize
		[field: SerializeField] public ParticleEmitterController.ParticleType ParticleType { get; private set; }
		[SerializeField] private ParticleSystem _particles;

		// Variables
		private ObjectPool<ParticleEmitter> _pool;

		// Private
		private RuntimeData _runtimeData;


		private void Reset()
		{
			// Searches inactive children too, so the system is found even on a disabled child.
			_particles = GetComponentInChildren<ParticleSystem>(true);
		}


		// Methods
		public void AfterCreate(ObjectPool<ParticleEmitter> pool)
		{
			_pool = pool;
		}

		public void AfterGet(RuntimeData runtimeData)
		{
			_runtimeData = runtimeData;
			_runtimeData.TimeScaleChanged += TimeScaleChanged;

			// Play
			_particles.Clear();
			_particles.Play();
		}

		/// <summary>
		/// Unity calls this only when the particle system's stop action is set to Callback.
		/// </summary>
		private void OnParticleSystemStopped()
		{
			_runtimeData.TimeScaleChanged -= TimeScaleChanged;
			_pool.Release(this);
		}

		private void TimeScaleChanged(float timeScale)
		{
		}
	}
}
