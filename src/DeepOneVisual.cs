/*
 * Plays a deep one's falling animation. A static counter shared by all instances plays the scream
 * for the first faller and stops it when the last one is disabled.
 */
using UnityEngine;

public class DeepOneVisual : Pelrimex.Animations.BaseEnemyVisual {
        
    [SerializeField] private int _fallingHash;
    [SerializeField] private Animator _animator;
    private static int _fallingCount;
    private bool _isFalling;

    protected new void Reset() {
        base.Reset();
        _fallingHash = Animator.StringToHash("DeepOne_Projectile");
        _animator = GetComponent<Animator>();
    }

    public void StartFalling() {
        if (_isFalling) return;
        _isFalling = true;
        _animator.Play(_fallingHash);
        // Post-increment tests the old count, so only the step from zero to one plays the sound.
        if (_fallingCount++ > 0) return;
        AudioManager.Play(SoundType.DeepOneScream);
    }
    
    private void OnDisable() {
        if (!_isFalling) return;
        _isFalling = false;
        if (--_fallingCount != 0) return;
        AudioManager.Stop(SoundType.DeepOneScream);
    }
}
