/*
 * Scrolls a vertical ScrollRect to bring a chosen grid child into view. It waits until the end of
 * the frame so the layout has placed the children.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectEnsureVisible : MonoBehaviour
{
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private RectTransform _grid;

    public void ScrollToTarget(int target)
    {
        StartCoroutine(WaitForGrid(target));
    }

    private System.Collections.IEnumerator WaitForGrid(int index)
    {
        yield return new WaitForEndOfFrame();
        var child = (RectTransform)_grid.GetChild(index);
        // Child y is negative down the content. It is taken as a fraction of content height minus
        // 500, then inverted because 1 is the top. For example, y −250 with height 1500 gives 1 −
        // 0.25 = 0.75.
        var scrollAmount = 1 - Mathf.Clamp01(child.anchoredPosition.y * -1 / (_scrollRect.content.rect.height - 500));
        _scrollRect.normalizedPosition = new Vector2(0, scrollAmount);
    }
    
    /// <summary>
    /// Maps from's centre into an anchored position in to's space, going through screen space with
    /// a null camera.
    /// </summary>
    private Vector2 SwitchToRectTransform(
        RectTransform from,
        RectTransform to)
    {
        Vector2 localPoint;
        Vector2 fromPivotDerivedOffset = new Vector2(from.rect.width * 0.5f + from.rect.xMin, from.rect.height * 0.5f + from.rect.yMin);
        Vector2 screenP = RectTransformUtility.WorldToScreenPoint(null, from.position);
        screenP += fromPivotDerivedOffset;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, null, out localPoint);
        Vector2 pivotDerivedOffset = new Vector2(to.rect.width * 0.5f + to.rect.xMin, to.rect.height * 0.5f + to.rect.yMin);
        return to.anchoredPosition + localPoint - pivotDerivedOffset;
    }
}
