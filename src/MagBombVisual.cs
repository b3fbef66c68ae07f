/*
 * Turns a charge-bomb visual on by showing its sprites, playing the charge sound and starting both
 * particle systems, or off by hiding the sprites and stopping them.
 */
using UnityEngine;

public class MagBombVisual : MonoBehaviour {
    [SerializeField] private GameObject _spriteHolder;

    [SerializeField] private ParticleSystem _leftPs;
    [SerializeField] private ParticleSystem _rightPs;

    public void SetState(bool on) {
        _spriteHolder.gameObject.SetActive(on);

        if (on) {
            AudioManager.Play(SoundType.ChargeBombCharge);
            _leftPs.Play();
            _rightPs.Play();
            return;
        }

        _leftPs.Stop();
        _rightPs.Stop();
    }
}
