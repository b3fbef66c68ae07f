/*
 * Plays a gargoyle's fall: it turns to the requested side, plays a start-falling animation with a
 * screech, waits 0.375 scaled seconds, then drops at a fixed speed to endHeight. On reaching the
 * ground it plays the landing animation and sound and shows one wing again; otherwise it plays a
 * fly-away sound and hides itself.
 */
using System.Collections;
using System.Collections.Generic;
using Pelrimex.Data;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations {
	public class GargoyleVisual : UpDownEnemyVisual {
		[SerializeField] private int _freezeHash;
		
		[SerializeField] private int _startFallingHash;
		[SerializeField] private int _endFallingHash;

		[SerializeField] private GameObject _leftWing;
		[SerializeField] private GameObject _rightWing;

		public const float GargoyleBottomOffset = 0.5951158f; // 5 more pixels
		public const float GargoyleFallSpeed = 6f;
		
		/// <summary>
		/// Hashes are built from the object's name, so an object named X needs Animator states
		/// X_StartFalling, X_EndFalling and X_Dead, and LeftWing and RightWing children.
		/// </summary>
		protected void Reset() {
			base.Reset();
			_startFallingHash = Animator.StringToHash(this.gameObject.name + "_StartFalling");
			_endFallingHash = Animator.StringToHash(this.gameObject.name + "_EndFalling");
			_freezeHash = Animator.StringToHash(this.gameObject.name + "_Dead");
			_leftWing = transform.Find("LeftWing").gameObject;
			_rightWing = transform.Find("RightWing").gameObject;
		}

		public void GargoyleFreeze() {
			_animator.Play(_freezeHash, 0);
		}
		
		public IEnumerator<float> FallToGround(RuntimeData runtime, float endHeight, bool hitsGround, bool faceLeftAtEnd) {
			SpriteRenderer.flipX = faceLeftAtEnd;
			_animator.Play(_startFallingHash, 0);
			AudioManager.Play(SoundType.GargoyleScreech);
			yield return Timing.WaitUntilDone(
				Timing.RunCoroutine(AnimationConstants.WaitForSeconds(runtime, 0.375f, _animator)));
			
			float speed = GargoyleFallSpeed * runtime.TimeScale;
			// Fall speed follows TimeScale changes through this handler, which is detached once
			// the gargoyle reaches endHeight.
			void OnTimeScaleChange(float timescale) => speed = GargoyleFallSpeed * timescale;
			runtime.TimeScaleChanged += OnTimeScaleChange;

			Vector3 position = transform.position;
			while (position.y != endHeight) {
				transform.position = position;
				yield return float.NegativeInfinity;
				
				position.y = Mathf.MoveTowards(position.y, endHeight, speed * Time.deltaTime);
			}

			position = default;
			runtime.TimeScaleChanged -= OnTimeScaleChange;
			
			if (hitsGround) {
				_animator.Play(_endFallingHash, 0);
				AudioManager.Stop(SoundType.GargoyleScreech);
				AudioManager.Play(SoundType.GargoyleDeath);
				// Facing left shows the right wing again, facing right the left one.
				if (faceLeftAtEnd) {
					// We can set pieces back together now
					_rightWing.SetActive(true);
				}
				else {
					_leftWing.SetActive(true);
				}
			}
			else {
				AudioManager.Play(SoundType.GargoyleFlyAway);
				gameObject.SetActive(false);
			}
			
		}
		
	}
}
