/*
 * Drops a rock from one fixed point down to a given height at a speed that follows TimeScale
 * changes, with a screech on release and a hit sound when the rock is destroyed on arrival.
 */
using System.Collections.Generic;
using Pelrimex.Data;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations {
	public class RocVisual : BaseEnemyVisual {
		private const float RockSpeed = 8;

		[SerializeField] private GameObject _rockPrefab;
		[SerializeField] private Transform _dropFromLocation;

		public Vector3 DropFromLocation => _dropFromLocation.position;

		public IEnumerator<float> RocDropRock(RuntimeData runtime, float endHeight) {
			AudioManager.Play(SoundType.RocScreech);
			GameObject rock = Instantiate(_rockPrefab, _dropFromLocation.position,
				_dropFromLocation.rotation);
			float speed = RockSpeed * runtime.TimeScale;
			void OnTimeScaleChange(float timescale) => speed = RockSpeed * timescale;
			runtime.TimeScaleChanged += OnTimeScaleChange;

			Vector3 position = rock.transform.position;
			while (position.y != endHeight) {
				rock.transform.position = position;
				// The position is written before each one-frame wait, so the rock first shows at
				// its spawn point, and MoveTowards lands exactly on endHeight to end the loop.
				yield return Timing.WaitForOneFrame;
				
				position.y = Mathf.MoveTowards(position.y, endHeight, speed * Time.deltaTime);
			}

			position = default;
			
			Destroy(rock.gameObject);
			AudioManager.Play(SoundType.GargoyleDeath);
			
			runtime.TimeScaleChanged -= OnTimeScaleChange;
		}
		
	}
}
