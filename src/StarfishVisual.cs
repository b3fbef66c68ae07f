/*
 * Plays a starfish's death animation, waits AnimationConstants.StarfishDeathTime through
 * AnimationConstants.WaitForSeconds, then deactivates the object. StarfishDeath is an MEC
 * coroutine and needs to be run through Timing.
 */
using System.Collections.Generic;
using Pelrimex.Animations;
using Pelrimex.Data;
using MEC;
using UnityEngine;

public class StarfishVisual : BaseEnemyVisual {
    [SerializeField] private Animator _animator;
    [SerializeField] private int _dieHash;

    protected new void Reset() {
        base.Reset();
        // The state name comes from the object's name, so renaming the object changes which state
        // plays. _animator is not set here.
        _dieHash = Animator.StringToHash(gameObject.name + "_Death");
        Debug.Log(gameObject.name + "_Death");
    }

    public IEnumerator<float> StarfishDeath(RuntimeData runtime) {
        Debug.Log("died");
        _animator.Play(_dieHash, 0);

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(runtime, AnimationConstants.StarfishDeathTime, _animator)));

        gameObject.SetActive(false);
    }
}
