/*
 * Holds canvas-blocking references. ColliderIsAllowed returns false as soon as any listed
 * CanvasGroup's object is active in the hierarchy, and returns true when the list is empty.
 */
using UnityEngine;

public class CanvasSceneInfo : MonoBehaviour
{
    public ParentsOperations calculator;
    public Collider2D[] collidersToBlock;
    public CanvasGroup[] canvasThatBlock;

    public bool ColliderIsAllowed()
    {
        for (int i = 0; i < canvasThatBlock.Length; i++)
        {
            if (canvasThatBlock[i].gameObject.activeInHierarchy)
                return false;
        }
        return true;
    }
}
