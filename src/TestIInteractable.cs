/*
 * Test implementation of IInteractable that logs touch begin and end and, while being touched,
 * moves the object to the touch position. Each handler logs and returns early when IsInteractable
 * is false.
 */
using UnityEngine;
using EvraLio.Interfaces;

public class TestIInteractable : MonoBehaviour,IInteractable
{
    bool isInteractable = true;

    public bool IsInteractable
    {
        get
        {
            return isInteractable;
        }

        set
        {
            isInteractable = value;
        }
    }

    public void OnTouchBegan()
    {
        if(!IsInteractable)
        {
            Debug.Log("not interactable on touch began");
            return;
        }

        Debug.Log("Touch Began");
    }

    public void OnTouchEnded()
    {
        if (!IsInteractable)
        {
            Debug.Log("not interactable on touch ended");
            return;
        }

        Debug.Log("Touch Ended");
    }

    public void OnTouchFixedUpdate()
    {
        if (!IsInteractable)
        {
            Debug.Log("not interactable on touch update");
            return;
        }

        // With multitouch allowed, the position comes from CCTouchInfo for this transform;
        // otherwise it is the TouchManager's single active touch.
        if (Singleton<TouchManager>.Instance.allowMultitouch)
            transform.position = CCTouchInfo.GetCurrentTouchPosition(transform, false);
        else
            transform.position = Singleton<TouchManager>.Instance.ActiveTouchPos;
    }
}
