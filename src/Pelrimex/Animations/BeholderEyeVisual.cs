/*
 * Points an eye sprite away from its base, starts its looping animation at a random phase and sets
 * the animator's hit flag on request.
 */
using UnityEngine;

namespace Pelrimex.Animations
{
    public class BeholderEyeVisual : BaseEnemyVisual
    {
        [SerializeField] private SpriteRenderer _eye;
        [SerializeField] private Animator _animator;
        [SerializeField] private int _beholderStalkIdleHash;

        private void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset, which fills
            // the state hash so it is serialized with the component.
            _beholderStalkIdleHash = Animator.StringToHash("BeholderStalkIdle");
        }

        public void SetBeholderBase(Transform beholderBase)
        {
            // The direction runs from a point 5 units above the base to the eye. Example: eye at
            // (2,0) and base at (0,0) give (2,5), so the eye tilts right and, with positive x, is
            // flipped.
            var dir = (Vector2) (transform.position - beholderBase.position + Vector3.up * 5);
            transform.up = dir;

            if (dir.x > 0)
            {
                _eye.flipX = true;
            }
        }

        private void Start()
        {
            // The random normalized start time gives each eye a different phase of the same idle
            // state.
            _animator.Play(_beholderStalkIdleHash, 0, UnityEngine.Random.Range(0, 1f));
        }

        public void SetHit()
        {
            _animator.SetBool("Hit", true);
        }
    }
}
