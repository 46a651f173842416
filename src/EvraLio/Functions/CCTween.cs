/*
 * Keeps a static registry, GameObjectTweens, that maps each animated GameObject to the LeanTween
 * descriptors started through Launch, so tweens can be replaced, cancelled or looked up per
 * object. Launch disables the new tween and cancels any tracked tween of the same TweenAction type
 * on that object. It then records the new tween, installs an onComplete that removes it again, and
 * re-enables it. The cancel methods go through LeanTween.cancel and RemoveFromList, which deletes
 * a GameObject's key once its list is empty. Tweens started without Launch are not tracked.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace EvraLio.Functions {
	public static class CCTween
	{
		/// <summary>
		/// Launch tween and adds it to the dictionary of GameObjectTweens
		/// </summary>
		/// <param name="descr">Including setOnComplete method member and other physical methods of LTDescr</param>
		/// <param name="onCompleteCallback">Add your own callback function that calls when the tween is complete.</param>
		/// <returns>Returns the object tween you created</returns>
		public static LTDescr Launch(LTDescr descr, Action onCompleteCallback = null) {

			DebugManager.LogCustom(logTweenMessages, "entered launch tween");

			//stop animation while adding to the list and prevent animating before adding it to tween it
			descr.toggle = false;
			// The tween's target GameObject is the dictionary key, so every tracked tween on one
			// object shares a list.
			GameObject tweenGO = descr.trans.gameObject;

			if(GameObjectTweens.ContainsKey(tweenGO)) {

				DebugManager.LogCustom(logTweenMessages,"GameObject aready in dictionary");

				// This action is used only on the replaced tween, and only when
				// onCompleteCallback is given.
				Action DynamicRemoveFromListOnComplete = () => {
					RemoveFromList(tweenGO, descr);
				};

				for(var i = GameObjectTweens[tweenGO].Count - 1; i >= 0; i--) {
					// Replacement is decided by TweenAction type alone: a new tween of one type
					// cancels the tracked tween of that type on the same object but leaves tweens
					// of other types running.
					if(GameObjectTweens[tweenGO][i].type == descr.type) {

						GameObjectTweens[tweenGO][i].toggle = false;

						// With a caller callback, the old tween's onComplete is replaced and then
						// run by the cancel; without one, the old tween is cancelled without
						// running its onComplete.
						if(onCompleteCallback != null) {
							GameObjectTweens[tweenGO][i].setOnComplete(DynamicRemoveFromListOnComplete);
							LeanTween.cancel(GameObjectTweens[tweenGO][i].id, true);
						} else {
							LeanTween.cancel(GameObjectTweens[tweenGO][i].id);
						}
						GameObjectTweens[tweenGO].Remove(GameObjectTweens[tweenGO][i]);
					}
				}

				DebugManager.LogCustom(logTweenMessages, "adding new tween to gameObject of dictionary");
				GameObjectTweens[tweenGO].Add(descr);
			} else {

				DebugManager.LogCustom(logTweenMessages, "GameObject not in dictionary, adding it to dictionary");

				DebugManager.LogCustom(logTweenMessages, "adding new tween to gameObject of dictionary");

				GameObjectTweens.Add(tweenGO, new List<LTDescr>());
				GameObjectTweens[tweenGO].Add(descr);
			}


			// Every tracked tween removes itself from the registry when it completes; the caller's
			// callback runs after that removal because it was combined second.
			Action RemoveFromListOnComplete = () => {
				RemoveFromList(tweenGO, descr);
			};

			RemoveFromListOnComplete += onCompleteCallback;
			if(RemoveFromListOnComplete != null) {
				DebugManager.LogCustom(logTweenMessages, "adding onComplete callback for new tween");
				// setOnComplete replaces any onComplete already set on descr, so callbacks meant
				// to run must go through onCompleteCallback.
				descr.setOnComplete(RemoveFromListOnComplete);
			}

			// The tween is re-enabled only after it is in the list, so its completion finds it
			// there to remove.
			descr.toggle = true;

			DebugManager.LogCustom(logTweenMessages, "animating tween");

			return descr;
		}
			
		/// <summary>
		/// Launches a tween in a custom way, and animates the object in the scale x and y directions.
		/// </summary>
		/// <param name="go">Game object.</param>
		/// <param name="to">To.</param>
		/// <param name="time">Time.</param>
		/// <param name="tweenAction">Tween action, useful for changing the LTDescr type of a tween.</param>
		/// <param name="easeType">Ease type to be used</param>
		/// <param name="delay">Delay of the animation start</param>
		public static LTDescr OnCompleteLaunchTween(GameObject go, Vector3 to, float time, TweenAction tweenAction, LeanTweenType easeType, float delay = 0f) {
			// The type is overwritten before Launch, so Launch and later CancelTween and
			// HasTweenOfType calls on this object match on tweenAction.
			LTDescr descr = LeanTween.scale(go, to, time).setEase(easeType).setDelay(delay);
			descr.toggle = false;
			descr.type = tweenAction;
			descr = Launch(descr);

			return descr;
		}

		/// <summary>
		/// Launches a tween in a custom way, and animates the object in the x direction. If you want to scale it y, you need to set it manually
		/// </summary>
		public static LTDescr OnCompleteLaunchTween(GameObject go, float to, float time, TweenAction tweenAction, LeanTweenType easeType, float delay = 0f) {
			// Same as the Vector3 overload, but LeanTween.scaleX tweens only x, so y and z keep
			// their current values.
			LTDescr descr = LeanTween.scaleX(go, to, time).setEase(easeType).setDelay(delay);
			descr.toggle = false;
			descr.type = tweenAction;
			descr = Launch(descr);

			return descr;
		}

		/// <summary>
		/// Cancels all tweens inside a gameObject, by gettting the list of LTDescr of the specified gameObject key, and creating a loop of cancels
		/// </summary>
		/// <param name="gameObject">Tween animated gameObject</param>
		/// <param name="callOnComplete">Chooses whether or not to call the onComplete action of the tween</param>
		public static bool CancelTweensInGameObject(GameObject gameObject, bool callOnComplete = true) {

			if(GameObjectTweens.ContainsKey(gameObject)) {
				Debug.Log("contains key");
				if(GameObjectTweens[gameObject].Count <= 0) {
					Debug.Log("no tweens inside");
					return false;
				} 

				// The list is copied because RemoveFromList changes the stored list and may delete
				// the key during the loop. When callOnComplete is true, the cancel already runs
				// the removal installed by Launch, so the explicit RemoveFromList finds nothing
				// left; when it is false, the explicit call does the removal.
				List<LTDescr> tweens = new List<LTDescr>(GameObjectTweens[gameObject]);
				for(var i = 0; i < tweens.Count; i++) {
					Debug.Log("cancelling tween: " + i);
					Debug.Log("id: " + tweens[i].id);
					LeanTween.cancel(tweens[i].id, callOnComplete);
					RemoveFromList(gameObject, tweens[i]);
				}

				return true;
			} 
			else { 
				return false;
			}
		}

		/// <summary>
		/// Cancel a tween of type actionType in an specific gameobject. The callback is called as OnComplete callback
		/// </summary>
		/// <param name="gameObject">GameObject to search tweens and then cancel its type</param>
		/// <param name="actionType">LTDescr type</param>
		/// <param name="callbackAction">if not null, adds an OnComplete callback from tween called</param>
		public static bool CancelTween(this GameObject gameObject, TweenAction actionType, Action callbackAction = null) {


			DebugManager.LogCustom(logTweenMessages, "called cancel");

			// An empty registry answers false without a key lookup.
			if(GameObjectTweens.Count <= 0) {
				return false;
			}

			if(GameObjectTweens.ContainsKey(gameObject)) {
				for(var i = 0; i < GameObjectTweens[gameObject].Count; i++) {
					// Only the first tracked tween of that type is cancelled.
					if(GameObjectTweens[gameObject][i].type == actionType) {
						if(callbackAction != null) {
							// The extra action is chained after the existing onComplete, so it
							// runs after the removal installed by Launch.
							GameObjectTweens[gameObject][i]._optional.onComplete += callbackAction;
						}
						// onComplete is always run here, so the tween leaves the registry through
						// its own removal callback rather than an explicit RemoveFromList.
						LeanTween.cancel(GameObjectTweens[gameObject][i].id, true);

						return true;
					}
				}

			}

			return false;
		}

		/// <summary>
		/// Gets the game object tweens dictionary.
		/// </summary>
		/// <returns>The reference to the GameObjectTweens dictionary.</returns>
		public static System.Collections.Generic.Dictionary<GameObject, List<LTDescr>> TweensDictionary() {
			// The live dictionary is returned, so changes made by callers alter what Launch and
			// the cancel methods see.
			return GameObjectTweens;
		}

		/// <summary>
		/// Gets the tweens of game object.
		/// </summary>
		/// <returns>Returns the created tweens of the specified gameobject. Returns null if gameobject has no tweens or if the dictionary does not have the gameobject key</returns>
		public static List<LTDescr> TweensOfGameObject(GameObject go) {
			if(GameObjectTweens.ContainsKey(go)) {
				// This is also the live list; null rather than an empty list means nothing is
				// tracked, since RemoveFromList drops empty lists.
				return GameObjectTweens[go];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Cancel the specified gameObject and id(its common to know the id of your tween).
		/// </summary>
		/// <param name="id">Tween ID</param>
		/// <param name="callOnComplete">chosses whether or not to call OnComplete callback when canceled.</param>
		public static bool CancelTween(GameObject gameObject, int id, bool callOnComplete = false) {
			DebugManager.LogCustom(logTweenMessages, "called cancel");

			if(GameObjectTweens.Count <= 0) {
				return false;
			}

			if(GameObjectTweens.ContainsKey(gameObject)) {
				for(var i = 0; i < GameObjectTweens[gameObject].Count; i++) {
					if(GameObjectTweens[gameObject][i].id == id) {
							// callOnComplete defaults to false here, unlike the type-based
							// overload, which always runs onComplete.
							LTDescr tween = GameObjectTweens[gameObject][i];
							LeanTween.cancel(tween.id, callOnComplete);
						RemoveFromList(gameObject, tween);

						return true;
					}
				}

			}
				
			return false;
		}
			
			
		/// <summary>
		/// Removes the specified tween from the gameObject tween list (dictionary)
		/// </summary>
		private static void RemoveFromList(GameObject go, LTDescr tween) {
			DebugManager.LogCustom(logTweenMessages, "entered in removeFromListOnComplete");

			if(GameObjectTweens.ContainsKey(go)) {
				if(GameObjectTweens[go].Contains(tween)) {
					DebugManager.LogCustom(logTweenMessages,"tween has finished, removing it from gameObject key");
					GameObjectTweens[go].Remove(tween);
					DebugManager.LogCustom(logTweenMessages, "tween removed from object");
				}

				// Dropping empty lists keeps a present key meaning that the object has tracked
				// tweens.
				if(GameObjectTweens[go].Count <= 0 ) {
					DebugManager.Log("gameObject of dictionary is empty, removing it");
					GameObjectTweens.Remove(go);
				}
			}
		}

		/// <summary>
		/// Clears the dictionary.
		/// </summary>
		public static void ClearDictionary() {
			// Only the tracking is forgotten: running tweens keep going, and their removal
			// callbacks then find no key and do nothing.
			GameObjectTweens.Clear();
		}

		/// <summary>
		/// Numbers the of active tweens. Not the correct number, but its useful to count them and do a verification.
		/// </summary>
		/// <returns>The of active tweens.</returns>
		public static int NumberOfActiveTweens() {
			// Counts GameObjects with tracked tweens, not tweens: two tweens on one object and one
			// on another give 2.
			return GameObjectTweens.Count;
		}
			
		/// <summary>
		/// Checks if the specified gameObject has tween of type you assigned. 
		/// </summary>
		/// <returns><c>true</c>, if tween was found, <c>false</c> Otherwise.</returns>
		public static bool HasTweenOfType(GameObject gameObject, TweenAction actionType ) {

			if(GameObjectTweens.Count <= 0) {
				return false;
			}

			if(GameObjectTweens.ContainsKey(gameObject)) {
				for(var i = 0; i < GameObjectTweens[gameObject].Count; i++) {
					if(GameObjectTweens[gameObject][i].type == actionType) {
						return true;
					}
				}

			}
			return false;
		}
		/// <summary>
		/// The game object tweens status dictionary manages behind the scenes(on animation) and on animation complete all instances of tweens.
		/// </summary>
		private static Dictionary<GameObject, List<LTDescr>>GameObjectTweens = new Dictionary<GameObject, List<LTDescr>>();

		/// <summary>
		/// Passed as the first argument to each DebugManager.LogCustom call in this class; the
		/// plain Debug.Log and DebugManager.Log calls do not use it.
		/// </summary>
		private static bool logTweenMessages { get { return DebugManager.Instance != null && DebugManager.Instance.logTweenMessages; } }

	}
}
