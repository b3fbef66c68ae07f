/*
 * Animates a burning fuse by moving an Image's fill amount and a head marker together from where
 * they are toward a target. Targets come either from the two ends (SetPositionEnd) or from preset
 * slots in Evens or Odds (SetPosition). The returned iterators do nothing until they are iterated,
 * so the starting fill and position are read only when the animation actually begins.
 */
using Pelrimex.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
  public class UiFuse : MonoBehaviour
  {
    [System.Serializable]
    public struct FusePosition
    {
      public float FillAmount;
      public RectTransform Position;
    }

    [SerializeField] Image _fuse;
    [SerializeField] RectTransform _fuseHead;
    [SerializeField] RectTransform _start;
    [SerializeField] RectTransform _end;
    [SerializeField] List<FusePosition> Evens;
    [SerializeField] List<FusePosition> Odds;
    [SerializeField] float _speed;

    public IEnumerator<float> SetPositionEnd(RuntimeData runtimeData, bool rightside)
    {
      int toFill = rightside ? 0 : 1;
      var toPos = rightside ? _end.anchoredPosition : _start.anchoredPosition;
      return AnimatePosition(runtimeData, toFill, toPos);
    }
    public IEnumerator<float> SetPosition(RuntimeData runtimeData, int index, int count)
    {
      var positions = count % 2 == 0 ? Evens : Odds;

      // Centers a run of count slots within the list. With five Odds entries and a count of 3,
      // index 0 maps to slot 1.
      index += (positions.Count - count) / 2;

      float toFill = positions[index].FillAmount;
      Vector2 toPos = positions[index].Position.anchoredPosition;
      return AnimatePosition(runtimeData, toFill, toPos);
    }

    IEnumerator<float> AnimatePosition(RuntimeData runtimeData, float toFill, Vector2 toPos)
    {
      var originalFill = _fuse.fillAmount;
      var originalPos = _fuseHead.anchoredPosition;

      float speed = _speed * runtimeData.TimeScale;
      // Keeps the speed tied to the runtime time scale if it changes mid-animation. The handler is
      // removed once the loop finishes.
      void updateSpeed(float timescale)
      {
        speed = _speed * timescale;
      }
      AudioManager.Play(SoundType.FuseBurn);
      runtimeData.TimeScaleChanged += updateSpeed;
      float i = 0;
      while (i < 1)
      {
        _fuse.fillAmount = Mathf.Lerp(originalFill, toFill, i);
        _fuseHead.anchoredPosition = Vector2.Lerp(originalPos, toPos, i);
        yield return float.NegativeInfinity;
        // Progress rises by speed per second, so the move takes 1 / speed seconds; a speed of 2
        // takes 0.5 seconds.
        i += Time.deltaTime * speed;
      }
      runtimeData.TimeScaleChanged -= updateSpeed;
      _fuse.fillAmount = toFill;
      _fuseHead.anchoredPosition = toPos;
      yield break;
    }
    public void SetBurning(bool burning)
    {
      _fuseHead.gameObject.SetActive(burning);
      AudioManager.Stop(SoundType.FuseBurn);
    }

    public void JumpToStart()
    {
      _fuse.fillAmount = 1;
      _fuseHead.anchoredPosition = _start.anchoredPosition;
    }
  }
}
