/*
 * Keeps one spawned prefab per mine grid cell, keyed by its (x, y) position. UpdateMines rebuilds
 * every instance from the playfield's mine set. AnimatePlaceMine and AnimateExplodeMine do not act
 * at call time: they hand the same placement or removal to the sequencer as a delegate to run
 * later.
 */
using System.Collections.Generic;
using Pelrimex.Data;
using Pelrimex.Engine;
using UnityEngine;

namespace Pelrimex.Animations
{
	public class MineAnimationController : MonoBehaviour
	{
		// Variables
		private Dictionary<(int x, int y), GameObject> _instances = new Dictionary<(int, int), GameObject>();

		// Serialize
		[SerializeField] private AnimationSequencer _sequencer;
		[SerializeField] private GameObject _prefab;

		// Private
		private RuntimeData _runtimeData;


		// Public Method
		public void Initialize(RuntimeData runtimeData)
		{
			_runtimeData = runtimeData;
		}

		public void UpdateMines(Game game)
		{
			// Destroy all
			foreach (GameObject item in _instances.Values)
				Object.Destroy(item.gameObject);
			// The dictionary is emptied after destroying so the following PlaceMine calls can Add
			// positions again without duplicate-key errors.
			_instances.Clear();

			// Place all mines
			foreach ((int x, int y) pos in game.Playfield.Mines)
				PlaceMine(pos);
		}

		public void AnimatePlaceMine((int x, int y) minePos)
		{
			_sequencer.RegisterCoroutine(() =>
			{
				// PlaceMine runs only when the sequencer invokes this delegate, not when
				// AnimatePlaceMine is called.
				PlaceMine(minePos);
				return null;
			});
		}

		public void AnimateExplodeMine((int x, int y) minePos)
		{
			_sequencer.RegisterCoroutine(() =>
			{
				ExplodeMine(minePos);
				return null;
			});
		}


		// Private Methods
		private void PlaceMine((int x, int y) minePos)
		{
			AudioManager.Play(SoundType.PlaceMineSound);

			// Spawn
			GameObject instance = Instantiate(_prefab, transform);
			// Grid coordinates are used directly as world units, with z left at 0.
			instance.transform.position = new Vector3(minePos.x, minePos.y);
			// Add throws if an instance is already registered at this position, so each position
			// can be placed once until it is exploded or cleared.
			_instances.Add(minePos, instance);
		}

		private void ExplodeMine((int x, int y) pos)
		{
			// Exploding a position with no instance does nothing and plays no sound.
			if (_instances.TryGetValue(pos, out GameObject instance))
			{
				// Remove mine
				AudioManager.Play(SoundType.ExplodeMineSound);
				Object.Destroy(instance.gameObject);
				_instances.Remove(pos);
			}
		}
	}
}
