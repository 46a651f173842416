/*
 * Holds the state of one touch: its ID, world position, hit collider, the IInteractable it
 * grabbed, and flags for whether it is in use or moving a car. The ForceTouchEnd overloads release
 * a grabbed interactable and clear the link, so the record no longer points at it.
 */
using System;
using UnityEngine;

namespace CR
{
    /// <summary>
    /// Serializable lets Unity show and store these fields when the class is held in a component
    /// field.
    /// </summary>
    [Serializable]
    public class TouchInfoCR
    {

        public Interfaces.IInteractable interactableSelected;
        public Transform interactableTransform;

        public int touchID;

        public Vector3 touchPos;

        public Collider2D touchCol;

        public bool isUsingTouch;

        public bool isMovingCar;

        /// <summary>
        /// Only this constructor sets touchID to -1; the others leave unset fields at their
        /// defaults, so touchID is 0 and the position is zero.
        /// </summary>
        public TouchInfoCR()
        {
            interactableSelected = null;
            touchID = -1;
            touchPos = ELLEDEX.Constants.Vectors.Zero;
            touchCol = null;
            isUsingTouch = false;
        }

        public TouchInfoCR(int touchID)
        {
            this.touchID = touchID;
        }

        public TouchInfoCR(int touchID, Vector3 touchPos)
        {
            this.touchID = touchID;
            this.touchPos = touchPos;
        }

        public TouchInfoCR(int touchID, Vector3 touchPos, bool isUsingTouch)
        {
            this.touchID = touchID;
            this.touchPos = touchPos;
            this.isUsingTouch = isUsingTouch;
        }

        public TouchInfoCR(Interfaces.IInteractable interactable)
        {
            interactableSelected = interactable;
        }

        public TouchInfoCR(Interfaces.IInteractable interactable, int touchID)
        {
            interactableSelected = interactable;
            this.touchID = touchID;
        }

        public TouchInfoCR(Interfaces.IInteractable interactable, int touchID, Vector3 touchPos)
        {
            interactableSelected = interactable;
            this.touchID = touchID;
            this.touchPos = touchPos;
        }

        public TouchInfoCR(Interfaces.IInteractable interactable, int touchID, Vector3 touchPos, Collider2D touchCol, bool isUsingTouch)
        {
            interactableSelected = interactable;
            this.touchID = touchID;
            this.touchPos = touchPos;
            this.touchCol = touchCol;
            this.isUsingTouch = isUsingTouch;
        }

        /// <summary>
        /// Does nothing unless the touch is in use and holds an interactable; isUsingTouch is
        /// cleared before OnTouchEnded runs.
        /// </summary>
        public void ForceTouchEnd()
        {
            if (isUsingTouch && interactableSelected != null)
            {
                isUsingTouch = false;
                interactableSelected.OnTouchEnded();
                interactableSelected = null;
                touchCol = null;
            }
        }

        /// <summary>
        /// Performs the same release, but calls OnTouchEnded only when asked to and when
        /// CCTouchInfo still reports an entry for this interactable with both its interactable and
        /// its transform set.
        /// </summary>
        public void ForceTouchEnd(bool callOnTouchEnded)
        {
            if (isUsingTouch && interactableSelected != null)
            {
                isUsingTouch = false;
                if (callOnTouchEnded &&
                    interactableSelected != null &&
                    Interfaces.CCTouchInfo.GetCurrentInfo(interactableSelected) != null &&
                    Interfaces.CCTouchInfo.GetCurrentInfo(interactableSelected).interactableSelected != null &&
                    Interfaces.CCTouchInfo.GetCurrentInfo(interactableSelected).interactableTransform != null)
                {
                    interactableSelected.OnTouchEnded();
                }
                interactableSelected = null;
                touchCol = null;
            }
        }
    }
}
