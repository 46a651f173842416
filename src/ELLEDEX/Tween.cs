/*
 * Wraps LeanTween so that every tween launched here goes through Launch. Launch records the tween
 * in a static dictionary keyed by GameObject and cancels earlier tweens of the same type on that
 * object. It also chains an onComplete that removes the record before running the caller's
 * callback. The cancel and query methods read that same dictionary. Records leave a list when
 * their onComplete runs or a cancel path removes them. Every call here passes removeGameObject
 * false, so GameObject keys stay until ClearDictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX
{
    public static class Tween
    {
        /// <summary>
        /// Per-object lists of launched tweens; a list can become empty and still stay in the
        /// dictionary.
        /// </summary>
        static Dictionary<GameObject, List<LTDescr>> GameObjectTweens = new Dictionary<GameObject, List<LTDescr>>();


        public static LTDescr LaunchScale(GameObject gameObject, float scaleMultiplier, float time, Action onCompleteCallback = null)
        {
            // The target is relative to the current local scale: (2, 2, 2) with a multiplier of
            // 1.5 tweens to (3, 3, 3).
            return LaunchScale(gameObject, gameObject.transform.localScale * scaleMultiplier, time, onCompleteCallback);
        }

        public static LTDescr LaunchScale(GameObject gameObject, Vector3 targetScale, float time, Action onCompleteCallback = null)
        {

            return Launch(LeanTween.scale(gameObject, targetScale, time), onCompleteCallback);
        }

        public static LTDescr LaunchRotationZ(GameObject gameObject, float targetRotation, float time, Action onCompleteCallback = null)
        {
            return Launch(LeanTween.rotateAround(gameObject, Vector3.forward, targetRotation, time), onCompleteCallback);
        }

        public static LTDescr LaunchMove(GameObject gameObject, Vector3 worldPosition, float time, Action onCompleteCallback = null)
        {
            return Launch(LeanTween.move(gameObject, worldPosition, time), onCompleteCallback);
        }

        public static LTDescr LaunchMove(RectTransform rectTransform, Vector3 targetPosition, float time, Action onCompleteCallback = null)
        {
            return Launch(LeanTween.move(rectTransform, targetPosition, time), onCompleteCallback);
        }

        public static LTDescr LaunchMoveLocal(GameObject gameObject, Vector3 worldPosition, float time, Action onCompleteCallback = null)
        {
            return Launch(LeanTween.moveLocal(gameObject, worldPosition, time), onCompleteCallback);
        }

        public static LTDescr LaunchAlpha(GameObject gameObject, float targetAlpha, float time, Action onCompleteCallback = null)
        {
            return Launch(LeanTween.alpha(gameObject, targetAlpha, time), onCompleteCallback);
        }

        public static LTDescr LaunchAlpha(CanvasGroup canvasGroup, float targetAlpha, float time, Action onCompleteCallback = null)
        {
            return Launch(LeanTween.alphaCanvas(canvasGroup, targetAlpha, time), onCompleteCallback);
        }

        public static LTDescr LaunchValue(GameObject gameObject, float startValue, float endValue, float time, Action onCompleteCallback = null)
        {
            return Launch(LeanTween.value(gameObject, startValue, endValue, time), onCompleteCallback);
        }

        public static LTDescr Launch(LTDescr descr, Action onCompleteCallback = null)
        {
            descr.toggle = false;
            // The dictionary key comes from the tween's own transform rather than from a
            // parameter.
            GameObject go = descr.trans.gameObject;

            if (GameObjectTweens.ContainsKey(go))
            {
                int i = GameObjectTweens[go].Count - 1;

                // Walks backwards so that removing an entry does not shift entries still to be
                // visited.
                for (int indexTween = i; indexTween >= 0; indexTween--)
                {

                    if (GameObjectTweens[go][indexTween].type == descr.type)
                    {
                        LTDescr oldTween = GameObjectTweens[go][indexTween];
                        oldTween.toggle = false;
                        // When the new launch has a callback, the old tween is cancelled with its
                        // onComplete run, which removes it from this list and fires its own caller
                        // callback. With no new callback the old one is cancelled without running
                        // onComplete.
                        if (onCompleteCallback != null)
                        {
                            LeanTween.cancel(oldTween.id, true);
                        }
                        else
                        {
                            LeanTween.cancel(oldTween.id, false);
                        }

                        // The old onComplete may already have removed the entry and shortened the
                        // list, so the index is rechecked; Remove only acts if the same descriptor
                        // is still present.
                        if (GameObjectTweens[go] != null && GameObjectTweens[go].Count > indexTween && GameObjectTweens[go][indexTween] != null)
                        {
                            GameObjectTweens[go].Remove(oldTween);
                        }

                    }
                }
                // The new tween is added after the same-type ones are cancelled, so it replaces
                // any earlier tween of that type on the object.
                GameObjectTweens[go].Add(descr);
            }
            else
            {
                GameObjectTweens.Add(go, new List<LTDescr>());
                GameObjectTweens[go].Add(descr);
            }


            // The removal runs first and the caller's callback, if any, runs after it.
            Action listCallback = () => { RemoveFromList(go, descr); };
            listCallback += onCompleteCallback;

            if (listCallback != null)
            {
                descr.setOnComplete(listCallback);
            }

            descr.toggle = true;
            return descr;
        }

        /// <summary>
        /// Launches a scale tween with the given ease and delay but records it under tweenAction,
        /// without a completion callback. Any earlier tween of that action type on the object is
        /// therefore cancelled without running its onComplete.
        /// </summary>
        public static LTDescr OnCompleteLaunchTween(GameObject go, Vector3 to, float time, TweenAction tweenAction, LeanTweenType easeType, float delay = 0)
        {
            LTDescr tween = LeanTween.scale(go, to, time)
            .setEase(easeType)
            .setDelay(delay);
            // Changes the recorded type before Launch, so the same-type cancel in Launch is done
            // against tweenAction.
            tween.toggle = false;
            tween.type = tweenAction;
            return Launch(tween);
        }

        /// <summary>
        /// Same as the Vector3 overload, but tweens only the x scale to the given value.
        /// </summary>
        public static LTDescr OnCompleteLaunchTween(GameObject go, float to, float time, TweenAction tweenAction, LeanTweenType easeType, float delay = 0)
        {
            LTDescr tween = LeanTween.scaleX(go, to, time)
            .setEase(easeType)
            .setDelay(delay);
            tween.toggle = false;
            tween.type = tweenAction;
            return Launch(tween);
        }

        public static bool CancelTweensInGameObject(GameObject gameObject, bool callOnComplete = true)
        {
            if (GameObjectTweens.ContainsKey(gameObject))
            {
                // An object whose list has been emptied reports false, like an object that was
                // never tweened.
                if (GameObjectTweens[gameObject].Count <= 0)
                {
                    return false;
                }

                int i = GameObjectTweens[gameObject].Count - 1;

                for (int indexTween = i; indexTween >= 0; indexTween--)
                {
                    LTDescr actualTween = GameObjectTweens[gameObject][indexTween];
                    // With callOnComplete true the tween's own onComplete already removes it,
                    // hence the Contains check before removing it again.
                    LeanTween.cancel(actualTween.uniqueId, callOnComplete);
                    if (GameObjectTweens[gameObject].Contains(actualTween))
                    {
                        RemoveFromList(gameObject, actualTween);
                    }

                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the most recently added tween of the matching type is cancelled. The optional
        /// callback is appended to its onComplete, and cancelling with onComplete on runs that
        /// chain. The list entry is therefore removed by the removal step Launch installed, not
        /// here.
        /// </summary>
        public static bool CancelTween(GameObject gameObject, TweenAction actionType, System.Action callbackAction = null)
        {
            if (GameObjectTweens.Count <= 0)
            {
                return false;
            }

            if (GameObjectTweens.ContainsKey(gameObject))
            {
                int i = GameObjectTweens[gameObject].Count - 1;

                for (int indexTween = i; indexTween >= 0; indexTween--)
                {
                    if (GameObjectTweens[gameObject][indexTween].type == actionType)
                    {
                        if (callbackAction != null)
                        {
                            GameObjectTweens[gameObject][indexTween]._optional.onComplete += callbackAction;
                        }

                        LeanTween.cancel(GameObjectTweens[gameObject][indexTween].id, true);

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it alter what every method here
        /// sees.
        /// </summary>
        public static Dictionary<GameObject, List<LTDescr>> TweensDictionary()
        {
            return GameObjectTweens;
        }

        // Get the tweens of the specified gameobject or null if none found
        public static List<LTDescr> TweensOfGameObject(GameObject go)
        {
            if (GameObjectTweens.ContainsKey(go))
            {
                return GameObjectTweens[go];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Matches by id and by default cancels with onComplete off, so the removal step does not
        /// run and the entry is removed explicitly; RemoveFromList tolerates an entry already gone.
        /// </summary>
        public static bool CancelTween(GameObject gameObject, int id, bool callOnComplete = false)
        {
            if (GameObjectTweens.Count <= 0)
            {
                return false;
            }

            if (GameObjectTweens.ContainsKey(gameObject))
            {
                int i = GameObjectTweens[gameObject].Count - 1;

                for (int indexTween = i; indexTween >= 0; indexTween--)
                {
                    if (GameObjectTweens[gameObject][indexTween].id == id)
                    {
                        LTDescr actualTween = GameObjectTweens[gameObject][indexTween];
                        LeanTween.cancel(actualTween.id, callOnComplete);
                        RemoveFromList(gameObject, actualTween);

                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// True while a record of that type is still listed; records leave the list only through
        /// onComplete or the cancel methods.
        /// </summary>
        public static bool HasTweenOfType(GameObject gameObject, TweenAction actionType)
        {
            if (GameObjectTweens.Count <= 0)
            {
                return false;
            }

            if (GameObjectTweens.ContainsKey(gameObject))
            {
                int i = GameObjectTweens[gameObject].Count - 1;

                for (int indexTween = i; indexTween >= 0; indexTween--)
                {
                    if (GameObjectTweens[gameObject][indexTween].type == actionType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }




        /// <summary>
        /// Removes the descriptor if present; the key itself is dropped only when removeGameObject
        /// is true and the list is then empty.
        /// </summary>
        static void RemoveFromList(GameObject go, LTDescr tween, bool removeGameObject = false)
        {
            if (GameObjectTweens.ContainsKey(go))
            {
                if (GameObjectTweens[go].Contains(tween))
                {
                    GameObjectTweens[go].Remove(tween);
                }
                if (removeGameObject && GameObjectTweens[go].Count <= 0)
                {
                    GameObjectTweens.Remove(go);
                }
            }


        }

        public static void ClearDictionary()
        {
            // Forgets every record without cancelling any running tween; their later onComplete
            // removal finds no key and does nothing.
            GameObjectTweens.Clear();
        }

        public static int NumberOfActiveTweens()
        {
            // Counts GameObject keys, including those with empty lists, not individual tweens.
            return GameObjectTweens.Count;
        }

    }
}
