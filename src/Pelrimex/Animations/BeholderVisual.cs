/*
 * Each frame, sets the beholder's up or down animation and flips its eye toward the player's aim
 * point, doing nothing until SetPlayerMovement supplies a target.
 */
using UnityEngine;

namespace Pelrimex.Animations {
	public class BeholderVisual : BaseEnemyVisual {
		[SerializeField] private SpriteRenderer _eye;
		private PlayerMovement _playerMovement; // To get where player is
		
		[SerializeField] private Animator _animator;

		private bool _isUp;
		
		public void SetPlayerMovement(PlayerMovement playerMovement) {
			_playerMovement = playerMovement;
		}

		private void Update() {
			if (_playerMovement == null)
				return;

			Vector2 aimPosition = _playerMovement.Aim;
			// Equal heights leave _isUp as it was, and the Animator bool is sent only when the
			// state changes.
			if (this.transform.position.y < aimPosition.y && !_isUp) {
				_isUp = true;
				_animator.SetBool("IsUp", _isUp);
			}
			else if (this.transform.position.y > aimPosition.y && _isUp) {
				_isUp = false;
				_animator.SetBool("IsUp", _isUp);
			}
			// Flip face to face left or right
			_eye.flipX = this.transform.position.x < aimPosition.x;
		}
	}
}
