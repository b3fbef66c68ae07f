/*
 * Builds one object pool per emitter prefab in Awake, keyed by the prefab's ParticleType, each
 * grouping its instances under its own child object. EmitParticles takes an emitter from the
 * matching pool and places it; the emitter releases itself when its particles stop. Initialize
 * should run before the first emission, because pooled emitters receive _runtimeData when they are
 * taken.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Pelrimex.Data;

namespace Pelrimex.Animations
{
	public class ParticleEmitterController : MonoBehaviour
	{
		// Enums
		public enum ParticleType
		{
			None,
			Bomb,
			Target,
			FaerieDust,
			Feathers,
			HairBall,
			Meat,
			Shield,
			SushiRoll,
			Vial,
		}

		// Serialize
		[SerializeField] private ParticleEmitter[] _prefabs = null;

		// Variables
		private Dictionary<ParticleType, ObjectPool<ParticleEmitter>> _objectPools = null;

		// Private
		private RuntimeData _runtimeData;


		// Private Methods
		private void Awake()
		{
			_objectPools = new Dictionary<ParticleType, ObjectPool<ParticleEmitter>>();
			for (int i = 0; i < _prefabs.Length; i++)
			{
				ParticleEmitter prefab = _prefabs[i];

				// Create empty object with members of same type as parent
				Transform parent = new GameObject(prefab.name + "Parent").transform;
				parent.parent = this.transform;

				// Create pool
				ObjectPool<ParticleEmitter> pool = null;
				// The pool variable is declared first so the create lambda can capture it and pass
				// the pool to each new instance.
				pool = new ObjectPool<ParticleEmitter>(() =>
				{
					// Create function
					ParticleEmitter instance = Instantiate(prefab, parent);
					instance.AfterCreate(pool);
					// New instances start inactive; the get action runs after creation and
					// activates them.
					instance.gameObject.SetActive(false);
					return instance;
				}, (ParticleEmitter instance) =>
				{
					// On get
					instance.gameObject.SetActive(true);
					// Runtime data is passed on every get, so each emission uses the value current
					// at that time.
					instance.AfterGet(_runtimeData);
				}, (ParticleEmitter instance) =>
				{
					// On release
					instance.gameObject.SetActive(false);
				}, (ParticleEmitter instance) =>
				{
					// On destroy
					Destroy(instance.gameObject);
				});

				// Add
				_objectPools.Add(prefab.ParticleType, pool);
			}
		}

		public void Initialize(RuntimeData runtimeData)
		{
			_runtimeData = runtimeData;
		}


		// Methods
		public IEnumerator<float> EmitParticles(ParticleType particleType, Vector2 pos)
		{
			// A type with no prefab, such as None when none is configured, logs an error and ends
			// without yielding anything.
			if (!_objectPools.ContainsKey(particleType))
			{
				Debug.LogError($"No pool for animation type {particleType} found.");
				yield break;
			}

			ParticleEmitter emitter = _objectPools[particleType].Get();
			// Assigning the Vector2 sets the emitter's z position to 0.
			emitter.transform.position = pos;
			// The emitter is already playing before this single yield.
			yield return float.NegativeInfinity;
		}
	}
}
