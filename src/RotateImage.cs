/*
 * Rotates this transform about its local Z axis, either snapping with SetTo or stepping each frame
 * in RotateTo, while _degrees holds the angle between calls.
 */
using System.Collections.Generic;
using Pelrimex.Data;
using UnityEngine;

public class RotateImage : MonoBehaviour
{
    [SerializeField] private float _speed;

    private float _degrees;

    public IEnumerator<float> RotateTo(RuntimeData runtimeData, float target)
    {
        AudioManager.Play(SoundType.RotateHandle);
        // MoveTowardsAngle lands exactly on the target once it is within one step, so this exact
        // comparison ends the loop.
        while (_degrees != target)
        {
            yield return float.NegativeInfinity;

            _degrees = Mathf.MoveTowardsAngle(_degrees, target, _speed * Time.deltaTime * runtimeData.TimeScale);
            transform.localRotation = Quaternion.Euler(0f, 0f, _degrees);
        }
    }

    public void SetTo(float target)
    {
        _degrees = target;
        transform.localRotation = Quaternion.Euler(0f, 0f, _degrees);
    }
}
