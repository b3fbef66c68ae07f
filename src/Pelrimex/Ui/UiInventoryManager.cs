/*
 * Drives the two inventory grids of the puzzle screen. One is an active row of action slots and
 * the other is a drawer, and each mirrors an Inventory whose Actions entries pair an item flag
 * with an optional ActionInfo. SetInventory binds the inventories, lock sets and drag handlers.
 * Taps and drags then move pieces through Swap, which changes the inventories and redraws both
 * affected slots from them. One drag at a time is tracked through _dragging, _heldPiece and the
 * floating _heldSlot copy. PlaymodeChanged closes the drawer and strips input when play starts,
 * reopens it and reapplies lock visuals when play stops, and tutorial mode limits swaps to equal
 * indices.
 */
using System.Collections.Generic;
using Pelrimex.Data;
using Pelrimex.Engine;
using MEC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
    public class UiInventoryManager : MonoBehaviour
    {
        [SerializeField]
        private UiAnimateBetween _drawer;
        [SerializeField]
        private UiActionGrid _activeActions;
        [SerializeField]
        private UiActionGrid _drawerActions;
        [SerializeField]
        private UiDragHandler _drawerGridGrab;
        [SerializeField]
        private UiDragHandler _actionGridDrag;
        [SerializeField]
        private SpriteData _spriteData;
        [SerializeField]
        private RectTransform _heldParent;
        [SerializeField]
        private UiActionSlot _heldSlot;
        [SerializeField]
        private UiEnemyInfoBar _enemyInfoBar;
        [SerializeField]
        private GameObject _enemyInfoObject;
        [SerializeField]
        private GameObject _inventoryObject;
        [SerializeField]
        private GameObject _buttonTutorial;

        /// <summary>
        /// _activeInventory and _drawerInventory hold the live contents; _referenceInventory is
        /// only read, to find which drawer slot a piece belongs in when it leaves the active row.
        /// </summary>
        private Inventory _activeInventory;
        private Inventory _drawerInventory;
        private Inventory _referenceInventory;
        /// <summary>
        /// Indices of slots that can't be picked up or tapped; the active set also blocks drops
        /// onto those slots.
        /// </summary>
        private HashSet<int> _activeLocked;
        private HashSet<int> _drawerLocked;
        /// <summary>
        /// Read by UiManager.Play to allow or refuse a run; written by MarkFirstInInventory and
        /// raised for non-tutorial levels at the end of SetInventory.
        /// </summary>
        public bool CanPressPlay { get; private set; }

        /// <summary>
        /// Source of the current drag: Item1 is true when the piece came from the drawer grid, and
        /// Item2 is its slot index in that grid.
        /// </summary>
        private (bool, int) _heldPiece;
        /// <summary>
        /// Offset from the pointer to the picked slot in _heldParent's local space, kept so the
        /// floating copy does not jump to centre on the pointer.
        /// </summary>
        private Vector2 _heldOffset;
        /// <summary>
        /// True from an accepted begin-drag until end, discard or play start; taps are ignored
        /// while it is set.
        /// </summary>
        private bool _dragging;
        private bool _inTutorial;

        /// <summary>
        /// Opening reapplies lock visuals from the stored sets, so SetInventory must have run
        /// first; closing leaves the visuals as they are.
        /// </summary>
        public void SetDrawerState(bool open)
        {
            _drawer.SetState(open);
            if (open)
            {
                SetLocked(_activeActions, _activeLocked);
                SetLocked(_drawerActions, _drawerLocked);
            }
        }

        public IEnumerator<float> PlaymodeChanged(RuntimeData runtimeData, bool playing)
        {
            // The drawer closes when play starts and opens when it stops, and the coroutine yields
            // until that animation has finished before touching anything else.
            _drawer.Initialize(runtimeData);
            _drawer.SetState(!playing, false);
            while (_drawer.Animating)
            {
                yield return float.NegativeInfinity;
            }

            // In the tutorial, starting play clears every mark and disables Play through
            // disableAll, while stopping puts the mark back on the first drawer piece.
            if (_inTutorial)
            {
                MarkFirstInInventory(playing);
            }

            // Stopping ends here after refreshing lock visuals.
            if (!playing)
            {
                SetLocked(_activeActions, _activeLocked);
                SetLocked(_drawerActions, _drawerLocked);
                yield break;
            }

            _inventoryObject.SetActive(true);
            _enemyInfoObject.SetActive(false);

            // During play the grids take no drag input; SetInventory is where handlers get added
            // again.
            _actionGridDrag.ClearEvents();
            _drawerGridGrab.ClearEvents();

            // A drag still in progress is cancelled the same way OnDiscardDrag does it: the
            // floating copy is hidden and the source slot loses its highlight.
            if (_dragging)
            {
                var grid = _heldPiece.Item1 ? _drawerActions : _activeActions;
                var actionSlot = grid[_heldPiece.Item2];
                _dragging = false;
                _heldSlot.gameObject.SetActive(false);
                actionSlot.SetHighlight(false);
            }
        }

        /// <summary>
        /// Locks are matched by grid position, so slot i shows as locked exactly when i is in the
        /// set.
        /// </summary>
        private void SetLocked(UiActionGrid actions, HashSet<int> locked)
        {
            for (var i = 0; i < actions.Count; i++)
            {
                actions[i].SetLocked(locked.Contains(i));
            }
        }

        /// <summary>
        /// A null enemy switches back to the inventory panel; this method never shows both panels
        /// at once.
        /// </summary>
        public void SetEnemyInfo(EnemyInfoData? enemy)
        {
            if (enemy == null)
            {
                _inventoryObject.SetActive(true);
                _enemyInfoObject.SetActive(false);
                return;
            }

            _enemyInfoBar.SetEnemy(enemy);
            _inventoryObject.SetActive(false);
            _enemyInfoObject.SetActive(true);
        }

        public void SetInventory(
            bool tutorial,
            Inventory activeInventory,
            Inventory drawerInventory,
            Inventory referenceInventory,
            HashSet<int>? activeLocked,
            HashSet<int>? drawerLocked,
            int[] drawerWidths)
        {
            _inTutorial = tutorial;
            _activeInventory = activeInventory;
            _drawerInventory = drawerInventory;
            _referenceInventory = referenceInventory;
            // A null lock set means nothing is locked, so later lookups need no null check.
            _activeLocked = activeLocked ?? new HashSet<int>();
            _drawerLocked = drawerLocked ?? new HashSet<int>();

            // The active grid is a single row as wide as the inventory's Size, while the drawer's
            // row widths come from the caller.
            _activeActions.SetWidths(new[] { activeInventory.Size });
            _drawerActions.SetWidths(drawerWidths);

            // Each slot is reset before being drawn; grid slots past Actions.Length are left as
            // they were.
            for (var i = 0; i < activeInventory.Actions.Length; i++)
            {
                var (item, actionInfo) = activeInventory.Actions[i];
                var actionSlot = _activeActions[i];
                actionSlot.ResetContent();
                SetSlot(item, actionInfo, actionSlot);
            }

            for (var i = 0; i < drawerInventory.Actions.Length; i++)
            {
                var (item, actionInfo) = drawerInventory.Actions[i];
                var actionSlot = _drawerActions[i];
                actionSlot.ResetContent();
                SetSlot(item, actionInfo, actionSlot);
            }

            // Both grids share OnDrag, OnEndDrag and OnDiscardDrag; only begin-drag is bound to a
            // specific grid, inventory and lock set.
            RegisterDrag(_actionGridDrag, _activeActions, activeInventory, _activeLocked);
            RegisterDrag(_drawerGridGrab, _drawerActions, drawerInventory, _drawerLocked);

            _actionGridDrag.OnTapEvent += OnSequenceTapped;
            _drawerGridGrab.OnTapEvent += OnDrawerTapped;

            // Outside the tutorial, MarkFirstInInventory(true) clears every mark and leaves
            // CanPressPlay false, and the next line then sets it true; inside the tutorial, Play
            // is allowed only if the drawer has no piece to mark.
            MarkFirstInInventory(!_inTutorial);
            CanPressPlay |= !_inTutorial;
        }

        /// <summary>
        /// Highlights only the slot at the given index, so -1 or any out-of-range value clears
        /// every highlight.
        /// </summary>
        public void SetActiveIndex(int slot)
        {
            for (var i = 0; i < _activeActions.Count; i++)
            {
                var actionSlot = _activeActions[i];
                actionSlot.SetActivated(i == slot);
            }
        }

        /// <summary>
        /// Lifts the item in one active slot until its height would reach 0.5. At TimeScale 1 and
        /// 60 fps, each frame adds about 0.083, so the loop sets positions 0 to about 0.417 over
        /// six frames and stops without setting 0.5 itself.
        /// </summary>
        public IEnumerator<float> RaiseLoop(RuntimeData runtimeData, int slot)
        {
            const float MAX_HEIGHT = 0.5f;
            const float RAISE_SPEED = 5f;
            var current = 0f;
            while (current < MAX_HEIGHT)
            {
                _activeActions[slot].SetItemPosition(Vector2.up * current);
                yield return Timing.WaitForSeconds(0);
                current += Time.deltaTime * runtimeData.TimeScale * RAISE_SPEED;
            }
        }

        /// <summary>
        /// The image is cleared at once, and the poof animation is handed back for the caller to
        /// run.
        /// </summary>
        public IEnumerator<float> HideItem(RuntimeData runtimeData, int slot)
        {
            _activeActions[slot].SetImage(null, null);
            return _activeActions[slot].PoofAnimation(runtimeData);
        }

        /// <summary>
        /// A tap on an active slot sends its piece to the first empty drawer slot that matches it
        /// in the reference inventory. Nothing happens while dragging, on a locked or empty slot,
        /// or when no slot matches.
        /// </summary>
        private void OnSequenceTapped(PointerEventData ped)
        {
            if (_dragging)
                return;

            var gridIndex = _activeActions.GetIndexAtPos(ped.position);
            if (gridIndex < 0 || gridIndex >= _activeInventory.Actions.Length || _activeLocked.Contains(gridIndex))
                return;

            var actionInfo = _activeInventory.Actions[gridIndex];
            var matchingSlot = _drawerInventory.FirstMatchingEmptySlot(_referenceInventory, actionInfo);
            if (actionInfo.Item2 == null || matchingSlot < 0)
                return;

            var seqSlot = _activeActions[gridIndex];
            var drawerSlot = _drawerActions[matchingSlot];
            Swap(gridIndex, matchingSlot, seqSlot, drawerSlot, _activeInventory, _drawerInventory);
        }

        /// <summary>
        /// A tap on a drawer piece moves it into the first empty, unlocked active slot, with the
        /// same dragging, lock and empty checks as a sequence tap.
        /// </summary>
        private void OnDrawerTapped(PointerEventData ped)
        {
            if (_dragging)
                return;

            var gridIndex = _drawerActions.GetIndexAtPos(ped.position);
            if (gridIndex < 0 || gridIndex >= _drawerInventory.Actions.Length || _drawerLocked.Contains(gridIndex))
                return;

            var actionInfo = _drawerInventory.Actions[gridIndex];
            var matchingSlot = _activeInventory.FirstEmptySlot(_activeLocked);
            if (actionInfo.Item2 == null || matchingSlot < 0)
                return;

            var drawerSlot = _drawerActions[gridIndex];
            var seqSlot = _activeActions[matchingSlot];
            Swap(gridIndex, matchingSlot, drawerSlot, seqSlot, _drawerInventory, _activeInventory);
        }

        /// <summary>
        /// Pieces with the item flag set are drawn without a background sprite, and a null info
        /// empties the slot; the highlight is cleared in every case.
        /// </summary>
        private void SetSlot(bool item, ActionInfo? info, UiActionSlot slot)
        {
            slot.SetHighlight(false);
            if (info == null)
            {
                slot.SetImage(null, null);
                return;
            }

            var sprite = _spriteData.GetSprite(info);
            var bgSprite = item ? null : _spriteData.GetBg(info);
            slot.SetImage(sprite, bgSprite);
        }

        /// <summary>
        /// ClearEvents runs before subscribing, and the begin-drag lambda captures this grid,
        /// inventory and lock set.
        /// </summary>
        private void RegisterDrag(UiDragHandler drag, UiActionGrid grid, Inventory inventory, HashSet<int> lockedSlots)
        {
            drag.ClearEvents();
            drag.OnBeginDragEvent += ped =>
            {
                if (_dragging)
                    return;

                // The grab sound plays before the checks below, so it sounds even when the grab is
                // then rejected.
                global::AudioManager.Play(SoundType.SIDEBAR_GRAB);

                var gridIndex = grid.GetIndexAtPos(ped.position);
                if (gridIndex < 0 || gridIndex >= inventory.Actions.Length)
                    return;
                if (lockedSlots.Contains(gridIndex))
                    return;

                var actionInfo = inventory.Actions[gridIndex];
                if (actionInfo.Item2 == null)
                    return;

                _dragging = true;
                var actionSlot = grid[gridIndex];
                actionSlot.SetHighlight(true);
                // Comparing against _drawerActions is how the source grid is remembered, and
                // OnEndDrag and OnDiscardDrag map it back the same way.
                _heldPiece = (grid == _drawerActions, gridIndex);
                _heldSlot.gameObject.SetActive(true);
                SetSlot(actionInfo.Item1, actionInfo.Item2, _heldSlot);
                // Example: with the slot at (100, 0) and the pointer at (110, 5) in _heldParent
                // space, the offset becomes (-10, -5), so OnDrag starts the copy exactly over the
                // slot.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_heldParent, ped.position,
                    ped.pressEventCamera, out _heldOffset);
                _heldOffset = (Vector2)_heldParent.InverseTransformPoint(actionSlot.transform.position) -
                              _heldOffset;
            };
            drag.OnDragEvent += OnDrag;
            drag.OnEndDragEvent += OnEndDrag;
            drag.OnDiscardDragEvent += OnDiscardDrag;
        }

        private void OnDrag(PointerEventData ped)
        {
            if (!_dragging)
                return;

            var rt = (RectTransform) _heldSlot.transform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_heldParent, ped.position,
                ped.pressEventCamera, out var localPointerPosition);
            rt.anchoredPosition = localPointerPosition + _heldOffset;
        }

        /// <summary>
        /// Cancels without moving anything: the copy is hidden and the source highlight removed.
        /// </summary>
        private void OnDiscardDrag(PointerEventData ped)
        {
            if (!_dragging)
                return;
            _dragging = false;
            _heldSlot.gameObject.SetActive(false);
            var grid = _heldPiece.Item1 ? _drawerActions : _activeActions;
            var actionSlot = grid[_heldPiece.Item2];
            actionSlot.SetHighlight(false);
        }

        private void OnEndDrag(PointerEventData ped)
        {
            if (!_dragging)
                return;

            _dragging = false;
            _heldSlot.gameObject.SetActive(false);

            // The drop target is found from where the floating copy sits, not from the pointer, so
            // it includes the offset set at grab time.
            var screenPos =
                RectTransformUtility.WorldToScreenPoint(ped.pressEventCamera, _heldSlot.transform.position);

            var targetIndex = _activeActions.GetIndexAtPos(screenPos);
            var swapToDrawer = false;

            var oldGrid = _heldPiece.Item1 ? _drawerActions : _activeActions;
            var actionSlot = oldGrid[_heldPiece.Item2];
            actionSlot.SetHighlight(false);

            // When the drop is not over the active row, a drawer piece stays where it was. An
            // active piece goes to the drawer slot under it only if that slot is empty and its
            // reference entry has the same item flag and info. Otherwise it goes to the first
            // matching empty drawer slot, or nowhere if there is none.
            if (targetIndex < 0)
            {
                if (_heldPiece.Item1)
                {
                    return;
                }

                var originalPiece = _activeInventory.Actions[_heldPiece.Item2];
                targetIndex = _drawerActions.GetIndexAtPos(screenPos);
                if (targetIndex == -1 || _drawerInventory.Actions[targetIndex].Item2 != null ||
                    _referenceInventory.Actions[targetIndex].Item2 != originalPiece.Item2 ||
                    _referenceInventory.Actions[targetIndex].Item1 !=
                    originalPiece.Item1)
                {
                    targetIndex = _drawerInventory.FirstMatchingEmptySlot(_referenceInventory, originalPiece);
                    if (targetIndex == -1)
                    {
                        return;
                    }
                }

                swapToDrawer = true;
            }

            // Only active-row targets are checked against locks. Dropping onto an active slot
            // swaps with whatever is there, including a move within the active row itself.
            var newGrid = swapToDrawer ? _drawerActions : _activeActions;
            var otherSlot = newGrid[targetIndex];
            var targetLockedSet = swapToDrawer ? _drawerLocked : _activeLocked;
            if (!swapToDrawer && targetLockedSet.Contains(targetIndex))
            {
                return;
            }

            var oldInventory = _heldPiece.Item1 ? _drawerInventory : _activeInventory;
            var newInventory = swapToDrawer ? _drawerInventory : _activeInventory;
            Swap(_heldPiece.Item2, targetIndex, actionSlot, otherSlot, oldInventory, newInventory);
        }

        /// <summary>
        /// In the tutorial only moves between equal indices go through, for example drawer slot 2
        /// to active slot 2, so taps or drops onto any other index are ignored. After the
        /// inventories are swapped, both slot views are redrawn from the inventory data, and in the
        /// tutorial the mark moves to the new first drawer piece.
        /// </summary>
        private void Swap(int oldIndex, int newIndex, UiActionSlot oldSlot, UiActionSlot newSlot,
            Inventory oldInventory, Inventory newInventory)
        {
            if (_inTutorial && oldIndex != newIndex)
            {
                return;
            }

            global::AudioManager.Play(SoundType.SIDEBAR_GRAB);
            Inventory.Swap(oldInventory, newInventory, oldIndex, newIndex);
            var (item1, info1) = oldInventory.Actions[oldIndex];
            var (item2, info2) = newInventory.Actions[newIndex];
            SetSlot(item1, info1, oldSlot);
            SetSlot(item2, info2, newSlot);
            if (_inTutorial)
                MarkFirstInInventory(false);
        }

        /// <summary>
        /// Puts the tutorial mark on the first filled drawer slot only. The tutorial button and
        /// CanPressPlay are turned on only when no slot gets marked, which happens when disableAll
        /// is false and the drawer is empty.
        /// </summary>
        private void MarkFirstInInventory(bool disableAll = false)
        {
            var canMark = !disableAll;
            for (var i = 0; i < _drawerInventory.Size; i++)
            {
                if (canMark && _drawerInventory.Actions[i].Item2 != null)
                {
                    _drawerActions[i].SetTutorial(true);
                    canMark = false;
                }
                else
                {
                    _drawerActions[i].SetTutorial(false);
                }
            }

            // canMark is still true here only if no slot took the mark.
            _buttonTutorial.SetActive(canMark);
            CanPressPlay = canMark;
        }
    }
}
