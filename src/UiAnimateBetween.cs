/*
 * Slides a RectTransform between two anchor positions using a progress value that runs from 0 at
 * _zeroPos to 1 at _onePos. SetState either snaps to an end or sets a goal that Update chases each
 * frame. The chase is scaled by the RuntimeData passed to Initialize, which must be called before
 * any non-instant move.
 */
using Pelrimex.Data;
using UnityEngine;

public class UiAnimateBetween : MonoBehaviour
{
    [SerializeField] private RectTransform _target;
    [SerializeField] private RectTransform _zeroPos;
    [SerializeField] private RectTransform _onePos;
    [SerializeField] private float _speed;
    [SerializeField] private bool _disableTargetAtZero;
    [SerializeField] private SoundType _moveSound;

    private bool _animating;
    private float _t;
    private float _targetT;
    private RuntimeData _runtimeData;

    public bool Animating => _animating;

    public void Initialize(RuntimeData runtimeData)
    {
        _runtimeData = runtimeData;
    }

    public void SetState(bool toOne, bool instant = true)
    {
        _target.gameObject.SetActive(true);
        if (instant)
        {
            RectTransform position = toOne ? _onePos : _zeroPos;
            _target.anchoredPosition = position.anchoredPosition;
            _t = toOne ? 1 : 0;
            _animating = false;
            return;
        }

        // The sound plays only when starting from rest, so turning around mid-slide stays silent.
        if (!_animating && _moveSound != SoundType.None)
        {
            AudioManager.Play(_moveSound);
        }

        _animating = true;
        _targetT = toOne ? 1 : 0;
    }

    private void Update()
    {
        if (_animating)
        {
            UpdatePos();
        }
    }

    /// <summary>
    /// _speed is progress per second: with _speed 2 and TimeScale 1 a full slide takes 0.5 seconds,
    /// and a TimeScale of 0 freezes it.
    /// </summary>
    private void UpdatePos()
    {
        // Move _t towards target
        _t = Mathf.MoveTowards(_t, _targetT, Time.deltaTime * _speed * _runtimeData.TimeScale);

        // Animate!
        _target.anchoredPosition = Vector2.Lerp(_zeroPos.anchoredPosition, _onePos.anchoredPosition, _t);

        // If we move this frame, will we still be animating?
        _animating &= _t != _targetT;

        if (_disableTargetAtZero && !_animating && _t <= 0)
        {
            _target.gameObject.SetActive(false);
        }
    }
}
