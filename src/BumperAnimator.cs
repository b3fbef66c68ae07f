/*
 * Drives a bumper's Animator. Idle sets the deactivated flag, and Bumped plays a sound, jumps to
 * the bumped state and runs AnimationConstants.IterateT with the animator as an MEC coroutine.
 */
using Pelrimex.Data;
using MEC;
using UnityEngine;

#pragma warning disable 0219

public class BumperAnimator : MonoBehaviour {
    [SerializeField] private int _bumpedHash;
    [SerializeField] private int _deactivatedHash;
    [SerializeField] private Animator _animator;

    /// <summary>
    /// Unity calls Reset when the component is added or reset, so the serialized hashes match the
    /// parameter and state names.
    /// </summary>
    private void Reset() {
        _animator = GetComponent<Animator>();
        _bumpedHash = Animator.StringToHash("Bumped");
        _deactivatedHash = Animator.StringToHash("Deactivated");
    }


    public void Idle(bool deactivated) {
        _animator.SetBool(_deactivatedHash, deactivated);
    }

    public void Bumped(RuntimeData data) {
        AudioManager.Play(SoundType.BumperBumped);
        _animator.Play(_bumpedHash);
        Timing.RunCoroutine(Pelrimex.Animations.AnimationConstants.IterateT(data, 1f, 0.8333333f, null, _animator));
    }
}
