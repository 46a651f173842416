/*
 * Extension methods that connect the touch list held by TouchManager.Instance to IInteractable
 * components. The lookup methods scan currentTouches in list order and match the first entry whose
 * interactableSelected equals the interactable. They return that touch's ID, position or
 * TouchInfo, or -1, Vector3.zero or null when nothing matches, and most of them give up in
 * single-touch mode. The assign methods pick a free touch by distance, ID or screen side, then
 * write interactableSelected, usually interactableTransform, and isUsingTouch onto that shared
 * TouchInfo, which later lookups and other assign calls read. Apart from GetInteractable, every
 * method finds the interactable with GetComponent on the given transform only.
 */
using UnityEngine;

namespace EvraLio.Interfaces {
    /// <summary>
    /// Holds no state of its own; every call reads the current touch list from
    /// TouchManager.Instance, so results change from frame to frame as touches come and go.
    /// </summary>
    public static class CCTouchInfo {

        /// <summary>Retrieves IInteractable if gameobject has it</summary>
        /// <param name = "transform">transform to search for IInteractable (gets called from it)</param>
        /// <returns>Gets the interactable if gameobject has it. Else it returns null</returns>
        public static IInteractable GetInteractable(this Transform transform) {
            // Search order is the object itself, then its ancestors, then its descendants; the
            // first non-null result wins, and null comes back only if none of the three has an
            // IInteractable.
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            if(intersectedInteractable == null) {
                intersectedInteractable = transform.GetComponentInParent<IInteractable>();
            }

            if(intersectedInteractable == null) {
                intersectedInteractable = transform.GetComponentInChildren<IInteractable>();
            }

            return intersectedInteractable;
        }

        /// <summary>Gets current selected touch ID from the TouchManager if the Interactable has a touch</summary>
        /// <param name = "interactable">interactable to search for the touch ID</param>
        /// <returns>Returns current selected touch ID from the TouchManager any time of the interaction. Returns -1 if the object doesn't have a touch or if the TouchManager doesn't exists</returns>
        public static int GetCurrentMultiTouchID(this IInteractable interactable) {
            // Without a TouchManager the loop is skipped and the method falls through to the
            // logged -1.
            if(TouchManager.Instance != null) {
                // In single-touch mode this returns -1 even for a touched object, unlike
                // GetCurrentTouchID on a transform, which returns CurrentSingleTouchID.
                if(!TouchManager.Instance.allowMultitouch) {return -1;}
                for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {
                    // Touches with no selection are skipped before Equals is called on them, and
                    // the first match in list order wins.
                    if(TouchManager.Instance.currentTouches[i].interactableSelected != null && TouchManager.Instance.currentTouches[i].interactableSelected.Equals(interactable)) {
                        return TouchManager.Instance.currentTouches[i].touchID;
                    }
                }
            }

            // The message is printed only when a DebugManager exists and its logDebugMessages flag
            // is set.
            if(DebugManager.Instance != null && DebugManager.Instance.logDebugMessages) {
                Debug.Log("Object is not selected. Returning -1");
            }
            return -1;
        }

        /// <summary>Gets current touch info</summary>
        /// <param name = "interactable">interactable to search for the TouchInfo</param>
        /// <returns>Retrurns the TouchInfo of the interactable intersected</returns>
        public static TouchInfo GetCurrentInfo(this IInteractable interactable) {
            if(TouchManager.Instance != null) {
                // Single-touch mode always yields null here, which also makes
                // AssignTouchToNewInteractable return null in that mode.
                if(!TouchManager.Instance.allowMultitouch) {return null;}
                for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {
                    if(TouchManager.Instance.currentTouches[i].interactableSelected != null && TouchManager.Instance.currentTouches[i].interactableSelected.Equals(interactable)) {
                        return TouchManager.Instance.currentTouches[i];
                    }
                }
            }

            return null;
        }

        /// <summary>Gets the current touch position of an interactable</summary>
        /// <param name = "interactable">object to search touch from</param>
        /// <returns>Current touch position, a vector2 in plane z = 0</returns>
        public static Vector3 GetCurrentTouchPosition(this IInteractable interactable) {
            if(TouchManager.Instance != null) {
                // A null interactable skips straight to the logged Vector3.zero.
                if(interactable != null) {
                    if(TouchManager.Instance.allowMultitouch) {
                        for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {
                            if(TouchManager.Instance.currentTouches[i].interactableSelected != null && TouchManager.Instance.currentTouches[i].interactableSelected.Equals(interactable)) {
                                return TouchManager.Instance.currentTouches[i].touchPos;
                            }
                        }
                    } else {
                        // In single-touch mode the active position comes back for any non-null
                        // interactable, whether or not it is the one being touched.
                        return TouchManager.Instance.ActiveTouchPos;
                    }

                }
            }
            Debug.Log("Couldn't retrieve position. Returning Vector3.Zero");
            // Vector3.zero doubles as the not-found value, so a caller cannot tell it apart from a
            // touch really at the origin; the assign methods below likewise treat a touchPos of
            // zero as not usable.
            return Vector3.zero;
        }

        /// <summary>Assigns a Touch according to distance</summary>
        /// <param name = "transform">transform of GameObject to search IInteractable; IInteractable compnent. The object gets "locked" to a specified Touch with the distance check</param>
        /// <param name = "positionToCheck">usually the hit.point of Raycast</param>
        /// <param name = "distanceToCheck">distance to check, usually is greater than value 1.0f</param>
        /// <returns>TouchInfo value that includes touch position and IInteractable</returns>
        public static TouchInfo AssignTouchAccordingToDistance(this Transform transform, Vector3 positionToCheck, float distanceToCheck) {
            if(TouchManager.Instance == null) {return null;}
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            // Only a component on this exact object counts, not one on a parent or child as
            // GetInteractable would find.
            if(intersectedInteractable == null) {return null;}

            TouchInfo currentTouch = null;
            for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {
                // Touches already claimed by an interactable are never taken over by this
                // overload.
                if(!TouchManager.Instance.currentTouches[i].isUsingTouch) {
                    // The radius scales with the object's x scale and is made positive by
                    // Mathf.Abs: distanceToCheck 1.5 on an object with localScale.x of -2 gives 3
                    // units, so a touch 2.5 units from positionToCheck qualifies. The loop does
                    // not break, so when several touches qualify the last one in the list is kept.
                    if(Vector3.Distance(TouchManager.Instance.currentTouches[i].touchPos, positionToCheck) < Mathf.Abs(distanceToCheck * transform.localScale.x)) {
                        currentTouch = TouchManager.Instance.currentTouches[i];
                    }
                }
            }
            // Claiming the touch sets isUsingTouch so later assign calls skip it, and this
            // overload always calls OnTouchBegan.
            if(currentTouch != null) {
                currentTouch.interactableSelected = intersectedInteractable;
                // The cast holds because the interactable came from GetComponent and is therefore
                // a Component.
                currentTouch.interactableTransform = ((Component)intersectedInteractable).transform;
                currentTouch.isUsingTouch = true;

                currentTouch.interactableSelected.OnTouchBegan();
            }

            return currentTouch;
        }

        /// <summary>
        /// Assigns a Touch according to distance by searching the closest available touch to the intersectedInteractable
        /// </summary>
        /// <param name="transform">transform of GameObject to search IInteractable</param>
        /// <param name="distanceToCheck">distance to check, usually is greater than value 1.0f</param>
        /// <param name="autocallOnTouchBegan">Mainly for sliders.. to avoid assignment issues.. it calls OnTouchBegan if needed.</param>
        /// <param name="useTouchThatMovesCar">Ignore the touch that is moving the car</param>
        /// <returns>Returns a Touch according to distance by searching the closest available touch to the intersectedInteractable. Returns null is no touch were found/TouchManager doesn't exists,etc</returns>
        public static TouchInfo AssignTouchAccordingToDistance(this Transform transform, float distanceToCheck, bool autocallOnTouchBegan = true, bool useTouchThatMovesCar = false) {

            // An empty touch list returns null at once, before any component lookup.
            if(TouchManager.Instance == null || TouchManager.Instance.currentTouches.Count <= 0) {return null;}
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            if(intersectedInteractable == null) {return null;}

            TouchInfo currentTouch = null;
            int index = -1;
            float closestDistance = float.MaxValue;
            for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {
                // A touch is a candidate only if it is unclaimed and its position is not
                // Vector3.zero.
                if(!TouchManager.Instance.currentTouches[i].isUsingTouch && TouchManager.Instance.currentTouches[i].touchPos != Vector3.zero) {

                    // Distance is measured to the object's own position rather than to a hit
                    // point, with the same scaled radius as the other overload. Here the nearest
                    // in-range touch is taken.
                    float distance = Vector3.Distance(TouchManager.Instance.currentTouches[i].touchPos, transform.position);
                    if(distance < Mathf.Abs(distanceToCheck * transform.localScale.x) && distance < closestDistance) {
                        //found a touch that can be assigned to the button
                        if(!useTouchThatMovesCar && TouchManager.Instance.currentTouches[i].isMovingCar) {
                            // With useTouchThatMovesCar false, a touch that is steering the car is
                            // passed over and the search goes on to the next touch.
                            continue;
                        }

                        //if its using the car touch and useTouchThatMovesCar is true, found the touch to be used by the object
                        if(useTouchThatMovesCar) {
                            // With useTouchThatMovesCar true, any free in-range touch is accepted,
                            // whether it moves the car or not.
                            currentTouch = TouchManager.Instance.currentTouches[i];
                            index = i;
                            closestDistance = distance;
                        } else if(!TouchManager.Instance.currentTouches[i].isMovingCar) {
                            //if its not using the touch is moving car, found the touch to be used by the object 
                            currentTouch = TouchManager.Instance.currentTouches[i];
                            index = i;
                            closestDistance = distance;
                        }
                    }
                }
            }
            if(currentTouch != null) {
                currentTouch.interactableSelected = intersectedInteractable;
                currentTouch.interactableTransform = ((Component)intersectedInteractable).transform;
                currentTouch.isUsingTouch = true;
                // When autocallOnTouchBegan is false the touch is still claimed, but the caller
                // has to call OnTouchBegan itself.
                if(autocallOnTouchBegan) {
                    currentTouch.interactableSelected.OnTouchBegan();
                }
                TouchManager.Instance.currentTouches[index] = currentTouch;
            }

            return currentTouch;
        }

        /// <summary>
        /// Assigns the touch to the interactable with the specified touchID
        /// </summary>
        /// <param name="transform">transform of GameObject to search IInteractable</param>
        /// <param name="touchID">Unique ID of the touch</param>
        /// <returns>Return TouchInfo of the intersectedInteractable. If returned null, doens't have it assigned</returns>
        public static TouchInfo AssignTouchToInteractableByID(this Transform transform, int touchID) {
            if(TouchManager.Instance == null) {return null;}
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            if(intersectedInteractable == null) {return null;}

            TouchInfo currentTouch = null;
            for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {
                // Matching is by ID alone: isUsingTouch is not checked, so a touch already held by
                // another interactable is reassigned to this one. Without a break, the last entry
                // with that ID wins.
                if(TouchManager.Instance.currentTouches[i].touchID.Equals(touchID)) {
                    currentTouch = TouchManager.Instance.currentTouches[i];
                }
            }
            if(currentTouch != null) {
                currentTouch.interactableSelected = intersectedInteractable;
                currentTouch.interactableTransform = ((Component)intersectedInteractable).transform;
                currentTouch.isUsingTouch = true;

                // OnTouchBegan runs on every successful assignment, including when the touch
                // already belonged to this same interactable.
                currentTouch.interactableSelected.OnTouchBegan();
            }

            return currentTouch;
        }

        /// <summary>
        /// Gets current selected touch ID from the TouchManager if the Interactable has a touch
        /// </summary>
        /// <param name="transform">transform of GameObject to search IInteractable</param>
        /// <returns>Returns current selected touch ID from the TouchManager any time of the interaction. Returns -1 if the object doesn't have a touch or if the TouchManager doesn't exists</returns>
        public static int GetCurrentTouchID(this Transform transform) {
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            // Both the manager and an IInteractable on this object are needed; otherwise the
            // result is the logged -1.
            if(TouchManager.Instance != null && intersectedInteractable != null) {
                // In single-touch mode the manager's current ID is returned for any object with an
                // IInteractable, touched or not.
                if(!TouchManager.Instance.allowMultitouch) {return TouchManager.Instance.CurrentSingleTouchID;}
                for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {

                    if(TouchManager.Instance.currentTouches[i].interactableSelected != null && TouchManager.Instance.currentTouches[i].interactableSelected.Equals(intersectedInteractable)) {
                        return TouchManager.Instance.currentTouches[i].touchID;
                    }
                }
            }
            // This log is unconditional, unlike the DebugManager-gated one in
            // GetCurrentMultiTouchID.
            Debug.Log("Object is not selected. Returning -1");
            return -1;
        }

        /// <summary>
        /// Gets current touch position.
        /// </summary>
        /// <param name="transform">transform of GameObject to search IInteractable</param>
        /// <param name="inScreenPosition">Return positions in screen</param>
        /// <returns>Retrieves the current touch position (in world or in screen). Returns Vector3.zero if touch doesn't exists or manager doesn't exists/etc</returns>
        public static Vector3 GetCurrentTouchPosition(this Transform transform, bool inScreenPosition = false) {
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            if(TouchManager.Instance != null && intersectedInteractable != null) {
                if(TouchManager.Instance.allowMultitouch) {
                    for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {

                        if(TouchManager.Instance.currentTouches[i].interactableSelected != null && TouchManager.Instance.currentTouches[i].interactableSelected.Equals(intersectedInteractable)) {
                            if(!inScreenPosition) {
                                return TouchManager.Instance.currentTouches[i].touchPos;
                            } else {
                                // WorldToScreenPoint gives pixel x and y, with z as the distance
                                // from the camera; Camera.main must exist as a camera tagged
                                // MainCamera, or this line throws.
                                return Camera.main.WorldToScreenPoint(TouchManager.Instance.currentTouches[i].touchPos);
                            }
                        }
                    }
                } else {
                    if(!inScreenPosition) {
                        // Single-touch mode ignores which object is asking and returns the active
                        // position.
                        return TouchManager.Instance.ActiveTouchPos;
                    } else {
                        return Camera.main.WorldToScreenPoint(TouchManager.Instance.ActiveTouchPos);
                    }
                }

            }
            Debug.Log("Couldn't retrieve position. Returning Vector3.Zero");
            return Vector3.zero;
        }

        /// <summary>
        /// Gets the current touch info.
        /// </summary>
        /// <param name="transform">transform of GameObject to search IInteractable, and search inside the currentTouches in the TouchManager</param>
        /// <returns>Returns the current touch info. The TouchInfo contains information regarding touchID, touchPosition, startTouchPosition, and more. Returns null if touch is not found or if TouchManager doesn't exists/etc</returns>
        public static TouchInfo GetCurrentTouchInfo(this Transform transform) {
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            if(intersectedInteractable == null) {return null;}

            if(TouchManager.Instance != null) {
                // Like GetCurrentInfo, this gives null in single-touch mode even when the object
                // is being touched.
                if(!TouchManager.Instance.allowMultitouch) {return null;}
                for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {

                    if(TouchManager.Instance.currentTouches[i].interactableSelected != null && TouchManager.Instance.currentTouches[i].interactableSelected.Equals(intersectedInteractable)) {
                        return TouchManager.Instance.currentTouches[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Forces the touch end of the transform touch.
        /// </summary>
        /// <param name="transform">transform of GameObject to search IInteractable</param>
        /// <returns>If TouchManager doesn't exists or touch couldn't be found, it returns false</returns>
        public static bool ForceTouchEnd(this Transform transform) {
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            if(intersectedInteractable == null) {return false;}

            //is multitouch
            if(TouchManager.Instance != null) {
                // In single-touch mode nothing is ended and false is returned.
                if(!TouchManager.Instance.allowMultitouch) {return false;}
                for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {

                    if(TouchManager.Instance.currentTouches[i].interactableSelected != null && TouchManager.Instance.currentTouches[i].interactableSelected.Equals(intersectedInteractable)) {
                        // Only the first touch held by this interactable is ended, and the method
                        // returns right after it.
                        TouchManager.Instance.currentTouches[i].ForceTouchEnd();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Assigns the touch to new interactable.
        /// </summary>
        /// <param name="transform">transform of GameObject to search IInteractable current interactable</param>
        /// <param name="newInteractable">new interactable object to be assigned to the touch</param>
        /// <param name="forceEndFirst">put to true if you want to call OnTouchEnded of the TouchInfo found</param>
        /// <returns>returns TouchInfo of the previous interactable. Returns null if TouchManager doesn't exists, or the old interaactable didn't have a touchInfo assigned, etc</returns>
        public static TouchInfo AssignTouchToNewInteractable(this Transform transform, IInteractable newInteractable, bool forceEndFirst = false) {
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            if(intersectedInteractable == null) {return null;}
            // Because GetCurrentInfo returns null in single-touch mode, reassignment only works
            // with multitouch on.
            TouchInfo touch = CCTouchInfo.GetCurrentInfo(intersectedInteractable);
            if(touch == null) {
                return null;
            }
            // The old assignment is ended before the fields are overwritten, and the same
            // TouchInfo object is then reused for newInteractable.
            touch.ForceTouchEnd(forceEndFirst);

            //assign to the new one
            touch.interactableSelected = newInteractable;
            // newInteractable must be a non-null Component, or the cast or the transform access
            // throws after the old touch has already been ended.
            touch.interactableTransform = ((Component)newInteractable).transform;
            touch.isUsingTouch = true;
            newInteractable.OnTouchBegan();

            // The returned TouchInfo is the same object as before, now pointing at
            // newInteractable.
            return touch;
        }

        /// <summary>
        /// Assigns the touch comparing touch to screen position. This method is useful when you want to paint with the mouse or pan in the game
        /// </summary>
        /// <param name="transform">transform of GameObject to search IInteractable and use it. This transform CANNOT BE the structure for scaling. It must exist only for raycasting touch or for instantiations at a specific location</param>
        /// <param name="screenProportion">amount of screen proportion the TouchInfo is going to be compared with (0.0f - 1.0f), which is the bare minimum and maximum</param>
        /// <param name="isBiggerThanNumber">Is the condition bigger than? checks for else if its smaller</param>
        /// <param name="callOnBegan">used to call OnTouchBegan, and create a specific script with it, useful for draw lines in the z position.. paint buildings.. etc</param>
        /// <returns>returns TouchInfo if it matches the conditions. Returns null in any other case (no TouchManager, touch not find, etc)</returns>
        public static TouchInfo AssignTouchComparingTouchToScreenPosition(this Transform transform, float screenProportion, bool isBiggerThanNumber, bool callOnBegan = true) {
            if(TouchManager.Instance == null) {return null;}
            IInteractable intersectedInteractable = transform.GetComponent<IInteractable>();
            if(intersectedInteractable == null) {return null;}

            TouchInfo currentTouch = null;
            int index = -1;
            for(var i = 0; i < TouchManager.Instance.currentTouches.Count; i++) {

                // The x pixel coordinate is computed for every touch, claimed or not, before the
                // filter below.
                float screenPosX = Camera.main.WorldToScreenPoint(TouchManager.Instance.currentTouches[i].touchPos).x;
                if(!TouchManager.Instance.currentTouches[i].isUsingTouch && TouchManager.Instance.currentTouches[i].touchPos != Vector3.zero) {

                    // The split point is a fraction of the camera's pixel width. With pixelWidth
                    // 1920 and screenProportion 0.5 the threshold is 960: isBiggerThanNumber true
                    // takes a touch at x 960 or more, and false takes one below 960. The first
                    // match ends the search, and car-moving touches are not excluded.
                    if(isBiggerThanNumber ? screenPosX >= Camera.main.pixelWidth * screenProportion : screenPosX < Camera.main.pixelWidth * screenProportion) {
                        currentTouch = TouchManager.Instance.currentTouches[i];
                        index = i;
                        break;
                    }
                }
            }
            if(currentTouch != null) {
                currentTouch.interactableSelected = intersectedInteractable;
                currentTouch.interactableTransform = ((Component)intersectedInteractable).transform;
                currentTouch.isUsingTouch = true;
                if(callOnBegan) {
                    currentTouch.interactableSelected.OnTouchBegan();
                }

                TouchManager.Instance.currentTouches[index] = currentTouch;
            }

            return currentTouch;
        }
    } // class CCTouchInfo
} // namespace
