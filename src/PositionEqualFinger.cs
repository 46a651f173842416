/*
 * On every physics step, moves the object to touch number index while that touch exists and its
 * isUsingTouch flag is false. Otherwise, if placeOutsideIfNoTouch is set, it parks the object at
 * 1000, 1000, 1000.
 */
using UnityEngine;

public class PositionEqualFinger : MonoBehaviour
{
    public int index = 0;
    public bool placeOutsideIfNoTouch = true;
   
    // Update is called once per frame
    void FixedUpdate()
    {
        if (Singleton<TouchManager>.Instance.NumberOfTouches > index && Singleton<TouchManager>.Instance.currentTouches[index].isUsingTouch == false)
        {
            transform.position = Singleton<TouchManager>.Instance.currentTouches[index].touchPos;
        }
        else if(placeOutsideIfNoTouch)
        {
            transform.position = Vector3.one * 1000;
        }
    }
}
