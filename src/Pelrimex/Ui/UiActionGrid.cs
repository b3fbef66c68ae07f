using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pelrimex.Engine;

namespace Pelrimex.Ui
{
	public class UiActionGrid : MonoBehaviour
	{
		[System.Serializable]
		private struct Row
		{
			public UiActionSlot[] Slots;

			public Row(UiActionSlot[] slots)
			{
				Slots = slots;
			}
		}


		[SerializeField] private Row[] _slots = null;
		[SerializeField] private RectTransform _rect = null;
		[SerializeField] private Vector2 _slotSize;
		[SerializeField] private Vector2 _spacing;

		private int[] _columns = null;
		private RectTransform[] _firstRects = null;
		private List<UiActionSlot> _slotsIndexed = null;


		/// <summary>
		/// Each child becomes a row. Slot size is taken from the first slot of the first row, and
		/// one layout spacing is used for both axes.
		/// </summary>
		private void Reset()
		{
			_slots = new Row[transform.childCount];
			for (int i = 0; i < transform.childCount; i++)
			{
				_slots[i] = new Row(transform.GetChild(i).GetComponentsInChildren<UiActionSlot>());
			}
			_rect = GetComponent<RectTransform>();

			_slotSize = ((RectTransform)transform.GetChild(0).GetChild(0)).rect.size;
			HorizontalLayoutGroup layoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
			_spacing = new Vector2(layoutGroup.spacing, layoutGroup.spacing);
		}

		public void SetWidths(int[] widths)
		{
			_firstRects = new RectTransform[_slots.Length];
			_columns    = new int[_slots.Length];
			_slotsIndexed = new List<UiActionSlot>();

			for (int i = 0; i < _slots.Length; i++)
			{
				// Rows beyond the given widths get width 0 and are hidden.
				int width = i < widths.Length ? widths[i] : 0;
				for (int j = 0; j < _slots[i].Slots.Length; j++)
				{
					if (j < width)
					{
						_slots[i].Slots[j].gameObject.SetActive(true);
						// Row-major order, matching the flat index that GetIndexAtPos returns.
						_slotsIndexed.Add(_slots[i].Slots[j]);
					}
					else _slots[i].Slots[j].gameObject.SetActive(false);
				}
				if (i < _slots.Length)
				{
					// The first slot is kept as the row origin even when it is hidden, so every
					// row needs at least one slot.
					_firstRects[i] = (RectTransform)_slots[i].Slots[0].transform;
					_columns[i] = width;
				}

				// Child i must be the row in _slots[i], as Reset builds them.
				transform.GetChild(i).gameObject.SetActive(width != 0);
			}
		}

		public int GetIndexAtPos(Vector2 mousePosition)
		{
			// Returns -1 before SetWidths runs or when the first row's first slot is inactive.
			if (_firstRects == null || _firstRects.Length == 0 || !_firstRects[0].gameObject.activeSelf) return -1;

			// Determine pos of first object relative to actionpanel
			// Assumes everything has proper sorting order (e.g. buttons don't shift under the grid),
			// but otherwise does not use any physics (so you can e.g. drag items over lines)
			Vector3 firstPosWorld = _firstRects[0].TransformPoint(_firstRects[0].rect.min);
			Vector2 firstPosRel = _rect.InverseTransformPoint(firstPosWorld); // Keep Z at zero, don't use InverseTransformVector

			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				_rect, mousePosition, GlobalManager.Camera, out Vector2 mousePosRel);

			// Normalize to first box, using Y-values of first column for Y-position
			mousePosRel -= firstPosRel - _spacing / 2;
			if (mousePosRel.y < 0) return -1;

			// Rows count up from half a spacing below the first slot, so each slot owns the half
			// spacing around it. With a size of 100 and spacing of 10, a y of 230 gives 230/110,
			// which is row 2.
			int row = (int)(mousePosRel / (_spacing + _slotSize)).y;

			if (row >= _firstRects.Length || row >= _columns.Length) return -1;

			// Each row's first slot can sit at its own x, so the origin is taken again for this
			// row.
			firstPosWorld = _firstRects[row].TransformPoint(_firstRects[row].rect.min);
			firstPosRel = _rect.InverseTransformPoint(firstPosWorld);

			// The point is mapped again because the previous value was already shifted in place.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				_rect, mousePosition, GlobalManager.Camera, out mousePosRel);

			mousePosRel -= firstPosRel - _spacing / 2;
			if (mousePosRel.x < 0) return -1;


			int column = (int)(mousePosRel / (_spacing + _slotSize)).x;
			if (column >= _columns[row]) return -1;

			int index = column;
			// Add the widths of the earlier rows. With widths {3,2}, row 1 column 1 gives 4.
			for (int i = 0; i < row; i++)
				index += _columns[i];
			
			return index;
		}

		public UiActionSlot this[int index] => _slotsIndexed[index];
		public int Count => _slotsIndexed.Count;
	}
}
