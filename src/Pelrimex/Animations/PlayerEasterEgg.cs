/*
 * Chooses the player's animator controller at startup from a saved skin index: 0 selects the base
 * controller, and any higher index n selects override n-1.
 */
using UnityEngine;

namespace Pelrimex.Animations
{
	public class PlayerEasterEgg : MonoBehaviour
	{
		// Serialize
		[SerializeField] private RuntimeAnimatorController _baseController;
		/// <summary>
		/// With three overrides, saved ids 0 to 3 are accepted and 4 logs an error.
		/// </summary>
		[SerializeField] private AnimatorOverrideController[] _animatorOverrideControllers;
		[SerializeField] private Animator _animator;


		// Private Methods
		private void Awake()
		{
			// Get saved id
			int id = PlayerPrefs.GetInt("playerSkin", 0);

			// Set
			if (id <= _animatorOverrideControllers.Length)
				_animator.runtimeAnimatorController = id == 0 ? _baseController : _animatorOverrideControllers[id - 1];
			else
				Debug.LogError("Player skin is not valid!");
		}
	}
}
