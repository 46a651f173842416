/*
 * Lays out the RectTransform children of this object in one line, vertical or horizontal, or in
 * two staggered rows or columns. Each child is sized to cellSize, and its anchored position comes
 * from a running offset that starts at startPadding. Call one of the PlaceChildElements overloads
 * to apply the layout.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BasicGridLayout : MonoBehaviour
{
    public bool vertical = false;
    public bool twoElementsInRow = false;
    public Vector2 cellSize;
    public Vector2 spacing;
    public float startPadding = 15;

    float offset;

    public void PlaceChildElements()
    {
        PlaceChildElements(twoElementsInRow);
    }

    public void PlaceChildElements(bool twoElementsInRow)
    {
        if (vertical)
        {
            // Resets the container's cross-axis position to 0 and keeps its position along the
            // layout axis.
            GetComponent<RectTransform>().anchoredPosition = new Vector2(0, GetComponent<RectTransform>().anchoredPosition.y);
        }
        else
        {
            GetComponent<RectTransform>().anchoredPosition = new Vector2(GetComponent<RectTransform>().anchoredPosition.x, 0);
        }

        // Stores the argument, so the parameterless overload reuses the last mode.
        this.twoElementsInRow = twoElementsInRow;

        // Vertical layouts run downward from -(cellSize.y + startPadding), and horizontal ones run
        // rightward from startPadding.
        offset = vertical ? -cellSize.y - startPadding : startPadding;
        var limit = transform.childCount;

        var newPos = new Vector2();
        for (int i = 0; i < limit; i++)
        {
            var rt = transform.GetChild(i).GetComponent<RectTransform>();
            if (rt)
            {
                if (twoElementsInRow)
                {
                    if (vertical)
                    {
                        newPos.y = (i == 0 || i == 1) ? offset + cellSize.y / 2 : offset - cellSize.y - spacing.y;
                        var isELementAtRight = i % 2 == 0;
                        newPos.x = isELementAtRight ? cellSize.x / 2 + spacing.x / 2 : -cellSize.x / 2 - spacing.x / 2;
                    }
                    else
                    {
                        // Take cellSize (100,100), spacing (10,10) and padding 15. Children 0 and
                        // 1 both get x = 65. Child 0, at an even index, goes to y = +55 and child
                        // 1 to y = -55. Children 2 and 3 then get x = 175.
                        newPos.x = (i == 0 || i == 1) ? offset + cellSize.x / 2 : offset + cellSize.x + spacing.x;
                        var isELementAtRight = i % 2 == 0;
                        newPos.y = isELementAtRight ? cellSize.y / 2 + spacing.y / 2 : -cellSize.y / 2 - spacing.y / 2;
                    }
                }
                else
                {
                    rt.sizeDelta = cellSize;
                    if (vertical)
                    {
                        if (i == 0)
                        {
                            newPos.y = offset + cellSize.y / 2;
                        }
                        else
                        {
                            // Single-line vertical example with cellSize.y 100, spacing.y 10 and
                            // padding 15: the offset starts at -115, child 0 gets y = -65, child 1
                            // gets -175 and child 2 gets -285.
                            newPos.y = offset - cellSize.y - spacing.y;
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            newPos.x = offset + cellSize.x / 2;
                        }
                        else
                        {
                            newPos.x = offset + cellSize.x + spacing.x;
                        }
                    }
                }

                rt.sizeDelta = cellSize;
                rt.anchoredPosition = newPos;
                // The offset moves after every child in a single line, but only after odd indices
                // in two-row mode, so each pair shares one position along the axis.
                if ((twoElementsInRow && i % 2 != 0) || (!twoElementsInRow))
                {
                    offset = vertical ? newPos.y : newPos.x;
                }
            }
            else
            {
                // Children without a RectTransform are skipped and keep their slot index, so the
                // next child is placed as if this one existed.
                Debug.Log("rt not found");
            }
        }

        // Clearing the offset means every call lays out again from startPadding.
        offset = 0;
    }
}
