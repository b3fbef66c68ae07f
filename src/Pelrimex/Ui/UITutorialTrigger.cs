/*
 * Points the tutorial spotlight at this object. Once the dim exists and no override is active, it
 * maps the object's world position to a 0 to 1 point inside the dim rect and requests scale 1.
 */
using System.Collections;
using UnityEngine;

namespace Pelrimex.Ui
{
    public class UITutorialTrigger : MonoBehaviour
    {
        private Vector2 _cachePos;

        private void OnEnable()
        {
            StartCoroutine(WaitForInstance());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            if (UITutorialDim.Instance == null) return;
            // Pauses only if the dim still targets this trigger's point, so a trigger replaced by
            // another does not hide the newer spotlight.
            if (UITutorialDim.Instance.LastScreenPos == _cachePos)
                UITutorialDim.Instance.Pause();
        }

        private IEnumerator WaitForInstance()
        {
            while (UITutorialDim.Instance == null)
            {
                yield return new WaitForEndOfFrame();
            }

            //make the game wait for one frame
            yield return new WaitForEndOfFrame();

            while (UITutorialDim.Instance.Override)
            {
                //make the game wait for one frame
                yield return new WaitForEndOfFrame();
            }

            Vector2 screenPos = GlobalManager.Camera.WorldToScreenPoint(transform.position);

            //fixing loss in dim cast
            Vector2 sizeRatio = new Vector2(UITutorialDim.CanvasRect.rect.width / Screen.width,
                UITutorialDim.CanvasRect.rect.height / Screen.height);
            //correcting position after slight size change
            Vector2 correctness =
                new Vector2(UITutorialDim.DimRect.rect.width - UITutorialDim.CanvasRect.rect.width,
                    UITutorialDim.DimRect.rect.height - UITutorialDim.CanvasRect.rect.height) * .5f;

            // Screen pixels are scaled to canvas units, shifted by half the size difference
            // between the dim and canvas rects and by the dim rect's minimum corner, then
            // normalized so the dim rect's corners become (0,0) and (1,1).
            _cachePos = Rect.PointToNormalized(UITutorialDim.DimRect.rect, screenPos * sizeRatio + correctness +
                                                                           UITutorialDim.DimRect.rect.min);
            UITutorialDim.Instance.SetPositionAndScale(_cachePos, 1);
        }
    }
}
