/*
 * Extension methods on Transform and IInteractable that find touches in the TouchManagerCR
 * singleton's currentTouches list and bind them to interactable components. The lookup methods
 * scan the list for the first entry whose interactableSelected equals the interactable and return
 * its ID, position or the whole entry. They fall back to -1, null or Constants.Vectors.Zero when
 * there is no manager or no match, and several of them also fall back when multitouch is off. The
 * assign methods pick an entry by distance, touch ID or screen side, then set
 * interactableSelected, interactableTransform and isUsingTouch and usually call OnTouchBegan. A
 * lookup only finds an interactable after one of these assign calls has bound it, and
 * ForceTouchEnd and AssignTouchToNewInteractable act only on an entry that is already bound.
 */
using UnityEngine;
using CR.Managers;
using ELLEDEX;

namespace CR.Interfaces {
    /// <summary>
    /// Similar to Touch.cs from Unity, this is a static class to handle gesture touch events for objects in general
    /// </summary>

    public static class CCTouchInfo {
        /// <summary>
        /// Returns the attached interactable to send events 
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static IInteractable GetInteractable(this Transform transform) {
            // Looks on this object first, then up through its parents, then down through its
            // children. The first interactable found wins.
            IInteractable i = transform.GetComponent<IInteractable>();
            if (i == null) {
                i = transform.GetComponentInParent<IInteractable>();
            }
            if (i == null) {
                i = transform.GetComponentInChildren<IInteractable>();
            }
            return i;
        }

        /// <summary>
        /// Tries to retrieve the ID assigned for the interactable
        /// </summary>
        /// <param name="interactable"></param>
        /// <returns></returns>

        public static int GetCurrentMultiTouchID(this IInteractable interactable) {
            if (TouchManagerCR.Instance != null) {
                // In single-touch mode this returns -1 even while the interactable is being
                // touched, so callers cannot tell "not touched" apart from "multitouch off".
                if (!TouchManagerCR.Instance.allowMultitouch) {
                    return -1;
                }
                // Returns the first match. If the same interactable is bound to two entries, the
                // lower index wins.
                for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                    if (TouchManagerCR.Instance.currentTouches[i].interactableSelected != null && TouchManagerCR.Instance.currentTouches[i].interactableSelected.Equals(interactable)) {
                        return TouchManagerCR.Instance.currentTouches[i].touchID;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the current touch info for multitouch
        /// </summary>
        /// <param name="interactable"></param>
        /// <returns></returns>
        public static TouchInfoCR GetCurrentInfo(this IInteractable interactable) {
            if (TouchManagerCR.Instance != null) {
                // Single-touch mode gives null here, even though the manager may still be tracking
                // an active touch.
                if (!TouchManagerCR.Instance.allowMultitouch) {
                    return null;
                }
                for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                    if (TouchManagerCR.Instance.currentTouches[i].interactableSelected != null && TouchManagerCR.Instance.currentTouches[i].interactableSelected.Equals(interactable)) {
                        return TouchManagerCR.Instance.currentTouches[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the current position for all touches
        /// </summary>
        /// <param name="interactable"></param>
        /// <returns></returns>
        public static Vector3 GetCurrentTouchPosition(this IInteractable interactable) {
            // A null interactable or a missing manager skips straight to the logged zero fallback.
            if ((TouchManagerCR.Instance != null) && interactable != null) {
                if (TouchManagerCR.Instance.allowMultitouch) {
                    for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                        if (TouchManagerCR.Instance.currentTouches[i].interactableSelected != null && TouchManagerCR.Instance.currentTouches[i].interactableSelected.Equals(interactable)) {
                            return TouchManagerCR.Instance.currentTouches[i].touchPos;
                        }
                    }
                } else {
                    // With multitouch off, the manager's single active position is returned
                    // whether or not this interactable is the one being touched.
                    return TouchManagerCR.Instance.ActiveTouchPos;
                }
            }

            Debug.Log("Couldn't retrieve position. Returning Vector3.Zero");
            return Constants.Vectors.Zero;
        }

        /// <summary>
        /// An algorithm to assign a current touch to an interactable
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>

        public static TouchInfoCR AssignTouchAccordingToDistance(this Transform transform, Vector3 positionToCheck, float distanceToCheck) {
            if (TouchManagerCR.Instance == null) { return null; }

            // Only this transform is searched for the interactable, unlike GetInteractable, which
            // also checks parents and children.
            IInteractable selectedInteractable = transform.GetComponent<IInteractable>();
            if (selectedInteractable == null) { return null; }

            TouchInfoCR touchInfo = null;
            // There is no break, so the last free touch inside the radius wins, not the nearest
            // one. Example: distanceToCheck 1 and localScale.x -2 give a threshold of 2. Free
            // touches at distances 1.5 (index 0) and 0.5 (index 1) both qualify, and index 1 is
            // chosen.
            for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                if (!TouchManagerCR.Instance.currentTouches[i].isUsingTouch) {
                    // The comparison is strict, so a touch exactly at the threshold distance is
                    // rejected. Mathf.Abs keeps the radius positive when the object is mirrored
                    // with a negative x scale.
                    if (Vector3.Distance(TouchManagerCR.Instance.currentTouches[i].touchPos, positionToCheck) < Mathf.Abs(distanceToCheck * transform.localScale.x)) {
                        touchInfo = TouchManagerCR.Instance.currentTouches[i];
                    }
                }
            }

            // On a match this overload always calls OnTouchBegan and, unlike the next one, has no
            // flag to skip it.
            if (touchInfo != null) {
                touchInfo.interactableSelected = selectedInteractable;
                // The cast is valid because the interactable came from GetComponent.
                touchInfo.interactableTransform = (selectedInteractable as Component).transform;
                touchInfo.isUsingTouch = true;
                touchInfo.interactableSelected.OnTouchBegan();
            }

            return touchInfo;
        }

        /// <summary>
        /// An algorithm to assign any next free touch info to an interactable
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>

        public static TouchInfoCR AssignTouchAccordingToDistance(this Transform transform, float distanceToCheck, bool autocallOnTouchBegan = true, bool useTouchThatMovesCar = false) {
            // An empty touch list returns null before the interactable is even looked up.
            if (TouchManagerCR.Instance == null || TouchManagerCR.Instance.currentTouches.Count <= 0) { return null; }

            IInteractable selectedInteractable = transform.GetComponent<IInteractable>();
            if (selectedInteractable == null) { return null; }

            TouchInfoCR touchInfo = null;
            int index = -1;
            for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                // Entries whose position equals Constants.Vectors.Zero are skipped. That is the
                // same value the position getters return when they fail.
                if (!TouchManagerCR.Instance.currentTouches[i].isUsingTouch && TouchManagerCR.Instance.currentTouches[i].touchPos != Constants.Vectors.Zero) {
                    // Distance is measured from this transform's position rather than from a given
                    // point.
                    if (Vector3.Distance(TouchManagerCR.Instance.currentTouches[i].touchPos, transform.position) < Mathf.Abs(distanceToCheck * transform.localScale.x)) {
                        // This reduces to useTouchThatMovesCar || !isMovingCar. With the default
                        // false, touches flagged isMovingCar are never taken. The break makes the
                        // first qualifying index win.
                        if (useTouchThatMovesCar || (!useTouchThatMovesCar && !TouchManagerCR.Instance.currentTouches[i].isMovingCar)) {
                            touchInfo = TouchManagerCR.Instance.currentTouches[i];
                            index = i;
                            break;
                        }
                    }
                }
            }

            if (touchInfo != null) {
                touchInfo.interactableSelected = selectedInteractable;
                touchInfo.interactableTransform = (selectedInteractable as Component).transform;
                touchInfo.isUsingTouch = true;
                // Passing false lets the caller bind the touch now and send OnTouchBegan later
                // itself.
                if (autocallOnTouchBegan) {
                    touchInfo.interactableSelected.OnTouchBegan();
                }
                // The chosen entry is stored back at the index where it was found.
                TouchManagerCR.Instance.currentTouches[index] = touchInfo;
            }

            return touchInfo;
        }

        /// <summary>
        /// Matches by touch ID without checking isUsingTouch, so an entry already bound elsewhere
        /// is rebound here and its previous interactable gets no end call. Without a break, the
        /// last entry with that ID wins.
        /// </summary>
        public static TouchInfoCR AssignTouchToInteractableByID(this Transform transform, int touchID) {
            if (TouchManagerCR.Instance == null) { return null; }

            IInteractable selectedInteractable = transform.GetComponent<IInteractable>();
            if (selectedInteractable == null) { return null; }

            TouchInfoCR touchInfo = null;
            for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                if (TouchManagerCR.Instance.currentTouches[i].touchID.Equals(touchID)) {
                    touchInfo = TouchManagerCR.Instance.currentTouches[i];
                }
            }

            if (touchInfo != null) {
                touchInfo.interactableSelected = selectedInteractable;
                touchInfo.interactableTransform = (selectedInteractable as Component).transform;
                touchInfo.isUsingTouch = true;
                touchInfo.interactableSelected.OnTouchBegan();
            }

            return touchInfo;
        }
        /// <summary>
        /// Tries to retrieve the ID assigned for the interactable
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>

        public static int GetCurrentTouchID(this Transform transform) {
            IInteractable selectedInteractable = transform.GetComponent<IInteractable>();
            if ((TouchManagerCR.Instance != null) && selectedInteractable != null) {
                if (!TouchManagerCR.Instance.allowMultitouch) {
                    // With multitouch off, the manager's single touch ID is returned without
                    // checking that this object holds it.
                    return TouchManagerCR.Instance.CurrentSingleTouchID;
                }
                for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                    if (TouchManagerCR.Instance.currentTouches[i].interactableSelected != null && TouchManagerCR.Instance.currentTouches[i].interactableSelected.Equals(selectedInteractable)) {
                        return TouchManagerCR.Instance.currentTouches[i].touchID;
                    }
                }
            }
            // This is logged both when the object has no interactable or there is no manager, and
            // when no entry is bound to it.
            Debug.Log("Object is not selected. Returning -1");
            return -1;
        }

        /// <summary>
        /// Returns the current position for all touches
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>

        public static Vector3 GetCurrentTouchPosition(this Transform transform, bool inScreenPosition = false) {
            // inScreenPosition converts the stored world position through Camera.main, so a camera
            // tagged MainCamera must exist when that flag is true.
            IInteractable selectedInteractable = transform.GetComponent<IInteractable>();
            if ((TouchManagerCR.Instance != null) && selectedInteractable != null) {
                if (TouchManagerCR.Instance.allowMultitouch) {
                    for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                        if (TouchManagerCR.Instance.currentTouches[i].interactableSelected != null && TouchManagerCR.Instance.currentTouches[i].interactableSelected.Equals(selectedInteractable)) {
                            if (!inScreenPosition) {
                                return TouchManagerCR.Instance.currentTouches[i].touchPos;
                            } else {
                                return Camera.main.WorldToScreenPoint(TouchManagerCR.Instance.currentTouches[i].touchPos);
                            }
                        }
                    }
                } else {
                    if (!inScreenPosition) {
                        return TouchManagerCR.Instance.ActiveTouchPos;
                    } else {
                        return Camera.main.WorldToScreenPoint(TouchManagerCR.Instance.ActiveTouchPos);
                    }
                }
            }
            Debug.Log("Couldn't retrieve position. Returning Vector3.Zero");
            return Constants.Vectors.Zero;
        }

        /// <summary>
        /// Tries to retrieve the touch info assigned for the interactable
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static TouchInfoCR GetCurrentTouchInfo(this Transform transform) {
            // Behaves like GetCurrentInfo but resolves the interactable from this transform via
            // GetComponent only.
            IInteractable selectedInteractable = transform.GetComponent<IInteractable>();
            if (selectedInteractable == null) {
                return null;
            }

            if (TouchManagerCR.Instance != null) {
                if (!TouchManagerCR.Instance.allowMultitouch) {
                    return null;
                }
                for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                    if (TouchManagerCR.Instance.currentTouches[i].interactableSelected != null && TouchManagerCR.Instance.currentTouches[i].interactableSelected.Equals(selectedInteractable)) {
                        return TouchManagerCR.Instance.currentTouches[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Attempts to finish an ongoing touch event, optionally sending the OnTouchEnd information
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static bool ForceTouchEnd(this Transform transform, bool callOnTouchEnd = true) {
            IInteractable selectedInteractable = transform.GetComponent<IInteractable>();
            if (selectedInteractable == null) {
                return false;
            }

            if (TouchManagerCR.Instance != null) {
                // In single-touch mode nothing is ended and false is returned.
                if (!TouchManagerCR.Instance.allowMultitouch) {
                    return false;
                }
                for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                    if (TouchManagerCR.Instance.currentTouches[i].interactableSelected != null && TouchManagerCR.Instance.currentTouches[i].interactableSelected.Equals(selectedInteractable)) {
                        // Only the first bound entry is ended. The result is true as soon as the
                        // end call is made, whatever the entry does with it.
                        TouchManagerCR.Instance.currentTouches[i].ForceTouchEnd(callOnTouchEnd);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to reassign the touch to another interactable
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static TouchInfoCR AssignTouchToNewInteractable(this Transform transform, IInteractable newInteractable, bool forceEndFirst = false) {
            IInteractable oldInteractable = transform.GetComponent<IInteractable>();
            if (oldInteractable == null) {
                return null;
            }

            // Goes through GetCurrentInfo, so this returns null when multitouch is off.
            TouchInfoCR touchInfo = CCTouchInfo.GetCurrentInfo(oldInteractable);
            if (touchInfo == null) {
                return null;
            }

            // The entry is always ended here. forceEndFirst is passed as the same argument that
            // ForceTouchEnd forwards as callOnTouchEnd, so it only decides whether the old
            // interactable is notified.
            touchInfo.ForceTouchEnd(forceEndFirst);
            touchInfo.interactableSelected = newInteractable;
            // newInteractable must be a non-null Component. Otherwise the cast gives null and
            // reading transform throws.
            touchInfo.interactableTransform = (newInteractable as Component).transform;
            // Set again after the end call so that the entry counts as in use for its new owner.
            touchInfo.isUsingTouch = true;
            newInteractable.OnTouchBegan();
            return touchInfo;
        }

        /// <summary>
        /// Picks the first free touch on one side of a vertical screen line. Example:
        /// screenProportion 0.5 and pixelWidth 1080 give a line at 540. With isBiggerThanNumber
        /// true a touch at x 700 qualifies; with false only x below 540 qualifies.
        /// </summary>
        public static TouchInfoCR AssignTouchComparingTouchToScreenPosition(this Transform transform, float screenProportion, bool isBiggerThanNumber, bool callOnBegan = true) {
            if (TouchManagerCR.Instance == null) { return null; }

            IInteractable selectedInteractable = transform.GetComponent<IInteractable>();
            if (selectedInteractable == null) { return null; }

            TouchInfoCR touchInfo = null;
            int index = -1;

            for (int i = 0; i < TouchManagerCR.Instance.currentTouches.Count; i++) {
                // The screen x is computed for every entry, before the free and zero checks, so
                // Camera.main is needed even when no entry is usable.
                float screenPositionOfTouch = Camera.main.WorldToScreenPoint(TouchManagerCR.Instance.currentTouches[i].touchPos).x;

                // Entries that are already in use, or still at Constants.Vectors.Zero, are passed
                // over.
                if (!TouchManagerCR.Instance.currentTouches[i].isUsingTouch && TouchManagerCR.Instance.currentTouches[i].touchPos != Constants.Vectors.Zero) {
                    if ((isBiggerThanNumber) ? screenPositionOfTouch >= Camera.main.pixelWidth * screenProportion : screenPositionOfTouch < Camera.main.pixelWidth * screenProportion) {
                        touchInfo = TouchManagerCR.Instance.currentTouches[i];
                        index = i;
                        break;
                    }
                }
            }

            if (touchInfo != null) {
                // As in the other assign methods, interactableTransform is set to the new
                // interactable's transform.
                touchInfo.interactableSelected = selectedInteractable;
                touchInfo.interactableTransform = (selectedInteractable as Component).transform;
                touchInfo.isUsingTouch = true;
                if (callOnBegan) {
                    touchInfo.interactableSelected.OnTouchBegan();
                }
                // The chosen entry is written back at its original index.
                TouchManagerCR.Instance.currentTouches[index] = touchInfo;
            }

            return touchInfo;
        }
    }
}
