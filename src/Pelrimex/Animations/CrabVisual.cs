/*
 * Drives a crab's step animation from the enemy's movement index and drops a rock prefab from one
 * of two points down to a given height, destroying it with a sound on impact.
 */
using System.Collections.Generic;
using Pelrimex.Data;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations {
	public class CrabVisual : BaseEnemyVisual {

		[SerializeField] private GameObject _eye;

		[SerializeField] private Animator _animator;
		
		private const float RockSpeed = 8;

		[SerializeField] private GameObject _rockPrefab;
		[SerializeField] private Transform[] _dropFromLocations;

		/// <summary>
		/// MovementIndex % 2 alternates between the first two drop points, so _dropFromLocations
		/// needs at least two entries; index 5 picks element 1.
		/// </summary>
		public Vector3 DropFromLocation => _dropFromLocations[Enemy.MovementIndex % 2].position;

		public void DestroyEye() {
			_eye.SetActive(false);
		}
		
		public IEnumerator<float> CrabDropRock(RuntimeData runtime, float endHeight) {
			GameObject rock = Instantiate(_rockPrefab, _dropFromLocations[Enemy.MovementIndex % 2].position,
				_dropFromLocations[Enemy.MovementIndex % 2].rotation);
			float speed = RockSpeed * runtime.TimeScale;
			// The rock's speed follows TimeScale changes while it falls; the handler is removed
			// after the rock is destroyed.
			void OnTimeScaleChange(float timescale) => speed = RockSpeed * timescale;
			runtime.TimeScaleChanged += OnTimeScaleChange;

			Vector3 position = rock.transform.position;
			while (position.y != endHeight) {
				rock.transform.position = position;
				yield return float.NegativeInfinity;
				
				position.y = Mathf.MoveTowards(position.y, endHeight, speed * Time.deltaTime);
			}

			position = default;
			
			Destroy(rock.gameObject);

			AudioManager.Play(SoundType.GargoyleDeath);
			runtime.TimeScaleChanged -= OnTimeScaleChange;
		}

		private void Update() {
			// Step cycles through 0 to 3, so a movement index of 6 gives step 2.
			_animator.SetInteger("Step", Enemy.MovementIndex % 4);
		}

	}
}
