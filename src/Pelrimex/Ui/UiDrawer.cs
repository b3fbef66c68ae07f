/*
 * Slides a drawer vertically between a closed anchor (_zeroPosTransform) and an open anchor
 * (_outPosTransform), either by dragging or by smoothing toward a target. Drag handlers feed
 * OnDragStart, OnDrag and OnDragEnd, and a tap toggles the drawer. Each of these sets _state to
 * Transitioning, and Update then smooth-damps toward the anchor chosen by _moveTowardsOpen until
 * it arrives and reports Open or Closed. While _dragging is set, the pointer owns the position and
 * smoothing is skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pelrimex.Ui
{
  public class UiDrawer : MonoBehaviour
  {
    [SerializeField] private RectTransform _drawer;
    [SerializeField] private RectTransform _zeroPosTransform;
    [SerializeField] private RectTransform _outPosTransform;
    [SerializeField] private RectTransform _drawerParent;
    [SerializeField] private RectTransform _rotateButton;
    [SerializeField] private UiDragHandler[] _uiDragHandlers;

    private bool _moveTowardsOpen;
    private bool _dragging;
    DrawerState _state;
    Vector2 _velocity;
    Vector2 _startDragOffset;
    List<(float, Vector2)> _draggedPositions = new List<(float, Vector2)>();

    public event Action<DrawerState> OnDrawerStateChanged;

    public DrawerState State => _state;

    public bool Locked { get; private set; } = false;

    public enum DrawerState
    {
      Open,
      Transitioning,
      Closed,
    }

    private void Awake()
    {
      // Starts out moving toward closed, so the drawer settles at the closed anchor in its first
      // frames.
      _state = DrawerState.Transitioning;
      _moveTowardsOpen = false;

      foreach (var ui in _uiDragHandlers)
      {
        ui.OnBeginDragEvent += OnDragStart;
        ui.OnDragEvent += OnDrag;
        ui.OnEndDragEvent += OnDragEnd;
        ui.OnTapEvent += (ped) => ForceToggle();
      }
    }
    void Update()
    {
      if (_state != DrawerState.Transitioning)
        return;

      UpdateTransition();

      // Progress is 0 at the closed anchor and 1 at the open one. With closed y 0, open y 100 and
      // the drawer at 25, progress is 1 - (-75 / -100) = 0.25, which turns the button 45 degrees.
      float progress = 1 - (_drawer.anchoredPosition.y - _outPosTransform.anchoredPosition.y) / (_zeroPosTransform.anchoredPosition.y - _outPosTransform.anchoredPosition.y);
      _rotateButton.rotation = Quaternion.Euler(0, 0, progress * 180);
    }

    public void SetLock(bool locked)
    {
      Locked = locked;
      _dragging = false;
      _moveTowardsOpen = false;
      // A lock sends the drawer back toward the closed anchor, and disabled handlers stop any
      // further drags or taps.
      _state = DrawerState.Transitioning;
      foreach (var ui in _uiDragHandlers)
      {
        ui.enabled = !locked;
      }
    }

    void UpdateTransition()
    {
      if (_dragging) return;

      Vector2 toPos = _moveTowardsOpen ? _outPosTransform.anchoredPosition : _zeroPosTransform.anchoredPosition;

      // _velocity may still hold the speed set at the end of a drag, so a flick carries its
      // momentum into the smoothing.
      Vector2 position = Vector2.SmoothDamp(_drawer.anchoredPosition, toPos, ref _velocity, 0.1f);

      position.y = Mathf.Clamp(position.y, _zeroPosTransform.anchoredPosition.y, _outPosTransform.anchoredPosition.y);
      // Snaps to the target once within about 1.4 units, so the exact equality check below can end
      // the transition.
      if ((position - toPos).sqrMagnitude < 2)
      {
        position = toPos;
      }
      _drawer.anchoredPosition = position;

      if (toPos.y == position.y)
      {
        _state = _moveTowardsOpen ? DrawerState.Open : DrawerState.Closed;
        OnDrawerStateChanged?.Invoke(_state);
      }
    }

    Vector2 MouseToAnchoredPos(Vector2 position)
    {
      AudioManager.Play(SoundType.Toy);
      Vector2 result;

      RectTransformUtility.ScreenPointToLocalPointInRectangle(_drawerParent, position, GlobalManager.Camera, out result);
      // x is zeroed because the drawer only moves vertically. Every call, including each drag
      // event, also plays the Toy sound.
      result.x = 0;
      return result;
    }

    public void ForceToggle()
    {
      if (Locked)
        return;

      _state = DrawerState.Transitioning;
      _moveTowardsOpen = !_moveTowardsOpen;
      OnDrawerStateChanged?.Invoke(_state);
    }

    public void TransitionToState(bool open)
    {
      if (Locked)
        return;

      // Returns when the drawer already rests in the requested state, while a transition in
      // progress is retargeted instead.
      if ((_state == DrawerState.Open && open) || (_state == DrawerState.Closed && !open))
        return;
      _state = DrawerState.Transitioning;
      _moveTowardsOpen = open;
      OnDrawerStateChanged?.Invoke(_state);
    }

    private void OnDragStart(PointerEventData ped)
    {
      // Keeps the offset of the grab point so the drawer does not jump under the pointer.
      _startDragOffset = _drawer.anchoredPosition - MouseToAnchoredPos(ped.position);
      _dragging = true;
      _state = DrawerState.Transitioning;
      _draggedPositions.Clear();
      OnDrag(ped);
      OnDrawerStateChanged?.Invoke(_state);
    }
    private void OnDrag(PointerEventData ped)
    {
      Vector2 position = MouseToAnchoredPos(ped.position) + _startDragOffset;
      position.y = Mathf.Clamp(position.y, _zeroPosTransform.anchoredPosition.y, _outPosTransform.anchoredPosition.y);
      _draggedPositions.Add((Time.time, position));
      _drawer.anchoredPosition = position;
    }

    private void OnDragEnd(PointerEventData ped)
    {
      Vector2 newPos = MouseToAnchoredPos(ped.position) + _startDragOffset;
      float time = Time.time;
      Vector2 velocity = Vector2.zero;

      // Uses the first recorded sample from the last 0.04 seconds. If no sample is that recent,
      // the velocity stays zero.
      foreach (var t in _draggedPositions)
      {
        if (time - t.Item1 <= 0.04f)
        {
          velocity = (newPos - t.Item2);
          break;
        }
      }

      _velocity = (velocity / 0.04f);

      // Under 20 units of recent motion, the nearer anchor wins; otherwise the direction of motion
      // decides, with upward motion opening. For example, 30 units up in the last 0.04 seconds
      // gives a y velocity of 750, so the drawer opens.
      if (velocity.sqrMagnitude < ((20 * 20)))
      {
        var distanceZero = Vector2.SqrMagnitude(_drawer.anchoredPosition - _zeroPosTransform.anchoredPosition);
        var distanceOpen = Vector2.SqrMagnitude(_drawer.anchoredPosition - _outPosTransform.anchoredPosition);
        _moveTowardsOpen = distanceOpen < distanceZero;
      }
      else
      {
        _moveTowardsOpen = _velocity.y >= 0;
      }

      var directionString = _moveTowardsOpen ? "open" : "closed";
      Debug.Log($"Dragging ended with moving towards {directionString} with velocity {_velocity}");
      _dragging = false;
    }
  }
}
