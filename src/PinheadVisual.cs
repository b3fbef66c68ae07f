/*
 * Plays a pinhead's falling animation. A static counter shared by all instances starts the pinhead
 * sound on the first faller and stops it once none are falling.
 */
using UnityEngine;

public class PinheadVisual : Pelrimex.Animations.BaseEnemyVisual {
        
    [SerializeField] private int _fallingHash;
    [SerializeField] private Animator _animator;
    private static int _fallingCount;
    private bool _isFalling;

    protected new void Reset() {
        base.Reset();
        _fallingHash = Animator.StringToHash("Pinhead_Projectile");
        _animator = GetComponent<Animator>();
    }

    public void StartFalling() {
        if (_isFalling) return;
        _isFalling = true;
        _animator.Play(_fallingHash);
        if (_fallingCount++ > 0) return;
        AudioManager.Play(SoundType.Pinhead);
    }
    
    private void OnDisable() {
        if (!_isFalling) return;
        _isFalling = false;
        // Instances disabled without having fallen leave the count alone; the last faller to be
        // disabled stops the sound.
        if (--_fallingCount != 0) return;
        AudioManager.Stop(SoundType.Pinhead);
    }
}
