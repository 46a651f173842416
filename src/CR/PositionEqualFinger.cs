/*
 * Each fixed step moves this object onto the touch at slot index in TouchManagerCR, or parks it
 * far away when there is none.
 */
using UnityEngine;

using CR.Managers;

namespace CR
{
    public class PositionEqualFinger : MonoBehaviour
    {
        public int index;

        public bool placeOutsideIfNoTouch = true;

        void FixedUpdate()
        {
            // Follows only a touch that exists and whose isUsingTouch flag is false.
            if(Singleton<TouchManagerCR>.Instance.NumberOfTouches > index && !Singleton<TouchManagerCR>.Instance.currentTouches[index].isUsingTouch)
            transform.position = Singleton<TouchManagerCR>.Instance.currentTouches[index].touchPos;
            else if (placeOutsideIfNoTouch)
            {
                transform.position = ELLEDEX.Constants.Vectors.One * 1000;
            }
        }
    }
}
