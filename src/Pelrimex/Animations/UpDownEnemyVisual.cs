/*
 * Plays up or down movement states whose hashes come from the object's name, so an object named X
 * needs Animator states X_Up and X_Down.
 */
using UnityEngine;

namespace Pelrimex.Animations {
	
	public class UpDownEnemyVisual : BaseEnemyVisual {
		[SerializeField] private int _moveUpHash;
		[SerializeField] private int _moveDownHash;
		
		[SerializeField] protected Animator _animator;
		
		protected void Reset() {
			base.Reset();
			_moveUpHash = Animator.StringToHash(this.gameObject.name + "_Up");
			_moveDownHash = Animator.StringToHash(this.gameObject.name + "_Down");
			_animator = GetComponent<Animator>();
		}

		public override void FaceUpDown(bool up) {
			_animator.Play(up ? _moveUpHash : _moveDownHash);
		}
	}
}
