/*
 * Loops a ScrollRect's content: a child that leaves the view on one side is moved past the child at
 * the other end, so the list scrolls without end. InitScroller hands the scroller to the arrows that
 * scroll it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UIScrollLooper : MonoBehaviour
{
    public ScrollRect scrollRect;

    bool scrollEnabled = true;

    void Awake()
    {
        if (scrollRect == null)
            scrollRect = GetComponent<ScrollRect>();
    }

    public void InitScroller(ArrowsCanvas arrows)
    {
        // Awake is called here so scrollRect is filled even when InitScroller runs before Unity's
        // own Awake.
        Awake();

        if (arrows != null)
            arrows.SetArrowsToScrollMenu(this);
    }

    public bool isScrollEnabled()
    {
        return scrollEnabled;
    }

    public void EnableScroll(bool enable)
    {
        // The flag halts the looping in LateUpdate, while the disabled ScrollRect stops taking
        // drags.
        scrollEnabled = enable;
        scrollRect.enabled = enable;
    }

    void LateUpdate()
    {
        RectTransform content = scrollRect.content;
        if (!scrollEnabled || content == null || content.childCount < 2)
            return;

        // Only one axis loops; with both directions on, horizontal wins.
        int axis = scrollRect.horizontal ? 0 : 1;
        RectTransform view = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)transform;
        // The checks below treat each child's position as its centre, with half its size on either
        // side.
        float viewMin = view.TransformPoint(view.rect.min)[axis];
        float viewMax = view.TransformPoint(view.rect.max)[axis];

        Transform first = content.GetChild(0);
        Transform last = content.GetChild(content.childCount - 1);
        float step = Size(last, axis);

        // Example: viewMax 400 and the last child at 500, 100 wide, give 450 > 400, so it is
        // wholly past the edge; with viewMin 100 and the first child at 120, 80 wide, the last
        // child moves to 120 − 40 − 50 = 30.
        if (last.position[axis] - step / 2 > viewMax && first.position[axis] > viewMin)
        {
            Vector3 pos = last.position;
            pos[axis] = first.position[axis] - Size(first, axis) / 2 - step / 2;
            last.position = pos;
            last.SetAsFirstSibling();
        }
        else if (first.position[axis] + Size(first, axis) / 2 < viewMin && last.position[axis] < viewMax)
        {
            Vector3 pos = first.position;
            pos[axis] = last.position[axis] + step / 2 + Size(first, axis) / 2;
            first.position = pos;
            first.SetAsLastSibling();
        }
    }

    static float Size(Transform child, int axis)
    {
        RectTransform rect = child as RectTransform;
        // A child with no RectTransform counts as zero size.
        return rect == null ? 0f : rect.rect.size[axis] * rect.lossyScale[axis];
    }
}
