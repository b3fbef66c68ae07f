/*
 * Moves a dragon along a path of columns while easing its heading, shows a timed laser down to a
 * height, and repeats a steam puff at random intervals. The steam keeps itself going: Start
 * subscribes to the steam's finish event and triggers the first run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pelrimex.Data;
using Pelrimex.Engine;
using MEC;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Pelrimex.Animations {
	public class DragonVisual : BaseEnemyVisual {
		private const float RockSpeed = 8;

		[SerializeField] private GameObject _laserPrefab;
		[SerializeField] private Transform _dropFromLocation;
		[SerializeField] private Animator _animator;
		
		[SerializeField] private AnimateOneShot _steam;
		[SerializeField] private float _steamMaxRotation;
		[SerializeField] private float _steamMaxDelay;

		public Vector3 DropFromLocation => _dropFromLocation.position;

		private void Start() {
			_steam.OnFinished += DoDragonSteam;
			DoDragonSteam();
		}

		public override IEnumerator<float> AnimateSequence(RuntimeData runtimeData, MovementSequence movement, float delay) {
			float time = 0f;
			while (time < delay + movement.ExtraDelay) {
				yield return float.NegativeInfinity;
				time += Time.deltaTime * runtimeData.TimeScale;
			}
			
			List<int> points = movement.XSequence;
			int count = points.Count;
			bool hasSetRotation = false;
			// Inserting the rounded current x at index 0 changes the caller's XSequence and turns
			// count targets into count segments; an x of 2.6 becomes 3.
			points.Insert(0, Mathf.FloorToInt(transform.position.x + 0.5f));
			float yStart = transform.position.y;
			float currentMultiplier = movement.SpeedMultiplier == 0 ? 1 : movement.SpeedMultiplier;
			// time runs from 0 to 1 over the whole path, so the full move takes one
			// TileMovementTime divided by the speed multiplier and TimeScale, with a multiplier of
			// 0 treated as 1.
			for (time = 0; time < 1; time += currentMultiplier * Time.deltaTime * runtimeData.TimeScale / AnimationConstants.TileMovementTime) {
				// With count 3 and time 0.5, index is 1 and segmentProgress 0.5, halfway from
				// points[1] to points[2]; breaking when index reaches count keeps points[index +
				// 1] in range.
				int index = Mathf.FloorToInt(time * count);
				if (index == count)
					break;
				
				float segmentProgress = time * count - index;
				float x = Mathf.Lerp(points[index], points[index + 1], segmentProgress);
				float y = Mathf.Lerp(yStart, movement.Y, time);

				transform.position = new Vector3(x, y);
				
				var desiredRotation = new Vector2(points[index + 1] - points[index], Mathf.FloorToInt(movement.Y - yStart));
				var currentRotation = (Vector2)transform.right;
				// Vector2.Lerp clamps its factor, so the heading reaches the target once progress
				// passes two thirds; the snap below runs at most once per call.
				if (segmentProgress < 0.75f) {
					transform.right = Vector2.Lerp(currentRotation, desiredRotation, segmentProgress * 1.5f);
				}
				else if (!hasSetRotation) {
					transform.right = desiredRotation;
					hasSetRotation = true;
				}
				
				yield return float.NegativeInfinity;
			}
			
			// Snaps to the last column and target height, since the loop stops short of time 1.
			transform.position = new Vector3(points[points.Count - 1], movement.Y);
		}

		public void SetDragonPart(int part) {
			_animator.SetInteger("Part", part);
		}

		public IEnumerator<float> DragonDropRock(RuntimeData runtime, float endHeight) {
			var laser = Instantiate(_laserPrefab, new Vector3(_dropFromLocation.position.x, endHeight, _dropFromLocation.position.z), Quaternion.identity);
			// The laser sits at endHeight and is stretched up to the dragon's current height.
			laser.GetComponent<SpriteRenderer>().size = new Vector2(1, transform.position.y - endHeight);

			yield return Timing.WaitUntilDone(
				Timing.RunCoroutine(
					AnimationConstants.WaitForSeconds(runtime, AnimationConstants.LaserTime, laser.GetComponent<Animator>())));
			Destroy(laser.gameObject);
		}

		private void DoDragonSteam() {
			StartCoroutine(DragonSteam());
		}

		private IEnumerator DragonSteam() {
			_steam.gameObject.SetActive(false);
			// This delay counts unscaled frame time, not TimeScale.
			float delay = Random.Range(.1f, _steamMaxDelay);
			for (float t = 0; t < delay; t += Time.deltaTime) {
				yield return float.NegativeInfinity;
			}
			
			_steam.transform.rotation = transform.rotation;
			// The puff is aimed within plus or minus _steamMaxRotation of 90 degrees from the
			// dragon's own rotation, then placed one unit along its new up.
			_steam.transform.Rotate(Vector3.forward, Random.Range(-_steamMaxRotation + 90, _steamMaxRotation + 90));
			_steam.transform.position = transform.position + _steam.transform.up;
			_steam.gameObject.SetActive(true);
			_steam.ForcePlay();
		}

		public void SetHit() {
			_animator.SetBool("Hit", true);
		}
	}
}
