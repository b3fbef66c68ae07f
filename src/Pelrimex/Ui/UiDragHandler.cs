/*
 * Turns UI pointer and drag callbacks into events and tells taps apart from real drags for each
 * pointer id. Drag start times and positions, and press times, are kept in two dictionaries keyed
 * by pointer id, and entries are removed when their release is handled. A quick or nearly
 * motionless release counts as a tap, and any open drag is reported as discarded before the tap
 * fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pelrimex.Ui
{
  public class UiDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
  {
    public event Action<PointerEventData> OnBeginDragEvent;
    public event Action<PointerEventData> OnDragEvent;
    public event Action<PointerEventData> OnEndDragEvent;
    public event Action<PointerEventData> OnDiscardDragEvent;
    public event Action<PointerEventData> OnPointerDownEvent;
    public event Action<PointerEventData> OnPointerUpEvent;
    public event Action<PointerEventData> OnTapEvent;

    private Dictionary<int, (float, Vector2)> _drags = new Dictionary<int, (float, Vector2)>();
    private Dictionary<int, float> _clicks = new Dictionary<int, float>();

    public void OnBeginDrag(PointerEventData eventData)
    {
      // A second begin for a pointer that still has an open drag discards the old drag first.
      if (_drags.ContainsKey(eventData.pointerId))
      {
        OnDiscardDragEvent?.Invoke(eventData);
      }
      _drags[eventData.pointerId] = (Time.unscaledTime, eventData.position);
      eventData.Use();
      OnBeginDragEvent?.Invoke(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
      eventData.Use();
      OnDragEvent?.Invoke(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
      eventData.Use();
      AudioManager.Play(SoundType.Bubble);

      // Returns early when the entry is gone, for example when OnPointerUp already removed it. The
      // sound above still plays in that case.
      if (!_drags.ContainsKey(eventData.pointerId))
        return;

      var deltaTime = Time.unscaledTime - _drags[eventData.pointerId].Item1;
      var deltaPosition = eventData.position - _drags[eventData.pointerId].Item2;
      _drags.Remove(eventData.pointerId);

      // Counts as a tap if the drag lasted under 0.2 seconds or moved at most 3 pixels. A 0.5
      // second drag of (2, 2) has a squared length of 8, so it still taps.
      if (deltaTime < 0.2f || deltaPosition.sqrMagnitude <= 9)
      {
        OnDiscardDragEvent?.Invoke(eventData);
        OnTapEvent?.Invoke(eventData);
      }
      else
      {
        OnEndDragEvent?.Invoke(eventData);
      }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      eventData.Use();
      _clicks[eventData.pointerId] = Time.unscaledTime;
      OnPointerDownEvent?.Invoke(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      eventData.Use();
      if (!_clicks.ContainsKey(eventData.pointerId))
        return;

      float deltaTime = Time.unscaledTime - _clicks[eventData.pointerId];
      _clicks.Remove(eventData.pointerId);
      // A short press taps even if a drag had started, and that drag is removed so OnEndDrag finds
      // no entry for it.
      if (deltaTime < 0.2f || !_drags.ContainsKey(eventData.pointerId))
      {
        if (_drags.Remove(eventData.pointerId))
          OnDiscardDragEvent?.Invoke(eventData);

        OnTapEvent?.Invoke(eventData);
      }
      OnPointerUpEvent?.Invoke(eventData);
    }

    internal void ClearEvents()
    {
      OnBeginDragEvent = null;
      OnDragEvent = null;
      OnEndDragEvent = null;
      OnTapEvent = null;
    }
  }
}
