/*
 * Sizes the play grid, highlights single cells and fits the orthographic camera and world
 * background to the grid. SetSize sets the aspect ratio, shows height + 1 rows with width columns
 * each, then calls UpdateCameraAndBg, which the zoom component also calls after layout changes.
 * Cell keys are (column, row), with 1-based columns.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
    public class UiPlayGridController : MonoBehaviour
    {
        [SerializeField] private AspectRatioFitter _aspectRatioFitter;
        [SerializeField] private UiPlayRowController[] _rows;
        [SerializeField] private Transform _worldBackground;
        public UiGenericSingleActive<(int x, int y)> ActiveCellController { get; private set; }

        private const float SpaceBeneath = 1.75f;
        const float SideSpace = 0f;
        const float TopSpace = 0f;

        private void Reset()
        {
            _aspectRatioFitter = GetComponent<AspectRatioFitter>();
            _rows = GetComponentsInChildren<UiPlayRowController>(true);
            // Reverses rows 1 to Length - 1 and leaves row 0 in place: with 5 rows, 1 swaps with 4
            // and 2 with 3.
            for (int i = 1; i < (_rows.Length + 1) / 2; i++)
            {
                int j = (_rows.Length - i);
                (_rows[i], _rows[j]) = (_rows[j], _rows[i]);
            }

            _worldBackground = GameObject.Find("WorldBackground").transform;
        }

        private void Awake()
        {
            ActiveCellController = new UiGenericSingleActive<(int x, int y)>(key =>
            {
                // Keys with the row out of range or a column below 1 are ignored; column x maps to
                // cell x - 1.
                if (key.y < 0 || key.y >= _rows.Length || key.x < 1) return;
                _rows[key.y].SetHighlight(key.x - 1, true);
            }, key =>
            {
                if (key.y < 0 || key.y >= _rows.Length || key.x < 1) return;
                _rows[key.y].SetHighlight(key.x - 1, false);
            });
        }

        private Vector2Int _cachedSize;

        public void SetSize(int width, int height)
        {
            _cachedSize = new Vector2Int(width, height);

            // For example, width 5 and height 8 give (5 + 1) / (8 + 0.5 + 1.75) ≈ 0.585.
            _aspectRatioFitter.aspectRatio = (width + 1 + SideSpace) /
                                            (height + 0.5f + TopSpace + SpaceBeneath);
            for (int i = 0; i < _rows.Length; i++)
            {
                _rows[i].gameObject.SetActive(i <= height);
                _rows[i].SetColumns(width);
            }

            UpdateCameraAndBg();
        }

        public void UpdateCameraAndBg(bool updateBgScale = false)
        {
            // Forces layout first so the rect sizes read below are current.
            Canvas.ForceUpdateCanvases();
            var cam = GlobalManager.Camera;

            // so camera always shows all columns from 0-width) +1 for extra on the right side
            const float xStart = 1;
            float aspectRatio = (float)Screen.width / Screen.height;

            RectTransform objectRect = (RectTransform)transform;
            float rowHeight = ((RectTransform)_rows[1].transform).rect.height;
            Vector2 screenCenter = new Vector2(Screen.width, Screen.height) / 2;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(objectRect, screenCenter,
                cam, out var screenCenterLocal);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(objectRect, new Vector2(0f, 0f), cam,
                out var screenCornerLocal);
            Vector2 halfScreenInRows = (screenCenterLocal - screenCornerLocal) / rowHeight;
            // The half-screen size is measured in rows, and the larger of half-height and
            // half-width divided by aspect becomes the orthographic size. For example, 10 by 6
            // rows at 16:9 gives max(5.63, 6) = 6.
            float camHeight = Mathf.Max(halfScreenInRows.x / aspectRatio, halfScreenInRows.y);
            cam.orthographicSize = camHeight;

            if (updateBgScale)
            {
                // The factor runs from 0.08 at camera height 9 to 0.06 at 18 and is clamped
                // outside that range, so height 9 gives scale 0.72 and 18 gives 1.08.
                _worldBackground.localScale = camHeight *
                                              Mathf.Lerp(0.08f, 0.06f, (camHeight - 9) / (18 - 9)) *
                                              Vector3.one;
            }

            // -0.5f so it's centered
            cam.transform.position = new Vector3(screenCenterLocal.x / rowHeight + _cachedSize.x / 2f - 0.5f + xStart,
                screenCenterLocal.y / rowHeight - 0.5f - SpaceBeneath + 1, -10);
            // + 1 because this divides by 2 to get the middle
            _worldBackground.position = new Vector3(_cachedSize.x / 2f - 0.5f + xStart, -0.67f);
        }
    }
}
