/*
 * Holds one grid row, whose items are shown by column count and whose cells are highlighted by
 * 0-based index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
    public class UiPlayRowController : MonoBehaviour
    {
        [SerializeField] private GameObject[] _items;
        [SerializeField] private UiPlayCell[] _cells;

        private void Reset()
        {
            // Items are the children between the first and the last child, both of which are left
            // out.
            int length = transform.childCount - 2;
            _items = new GameObject[length];
            for (int i = 0; i < length; i++)
            {
                _items[i] = transform.GetChild(i + 1).gameObject;
            }

            _cells = GetComponentsInChildren<UiPlayCell>();
        }

        public void SetHighlight(int x, bool highlighted)
        {
            _cells[x].SetHighlight(highlighted);
        }

        public void SetColumns(int width)
        {
            for (int i = 0; i < _items.Length; i++)
            {
                // Items at index width and beyond are hidden.
                _items[i].SetActive(i < width);
            }
        }
    }
}
