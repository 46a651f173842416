/*
 * Static helpers that load or reload the scene named "Test" through ScenesManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using ELLEDEX;
using CR.Managers;
using UnityEngine.Events;
using CR.Audio;
using UnityEngine.SceneManagement;

namespace CR {	
	public static class Tools {
		#region Scenes Methods
		public static class Scenes {
			public static void LoadRoadScene() {
				// Does nothing when no ScenesManager instance exists.
				if (ScenesManager.Instance != null)
					ScenesManager.Instance.FadeAndLoadScene("Test");
			}

			/// <summary>
			/// This coroutine must be run with StartCoroutine and needs ScenesManager.Instance.
			/// Order: fade to 1, notify before unload, unload the active scene, show the manager's
			/// camera while the scene is gone, wait a frame, load "Test" as active, hide the
			/// camera, wait a frame, report the new scene's name, then fade to 0.
			/// </summary>
			public static IEnumerator ReloadRoadSceneCR(bool fade = true) {
				if (fade)
					yield return ScenesManager.Instance.StartCoroutine(ScenesManager.Instance.Fade(1f));

                ScenesManager.Instance.InvokeBeforeSceneUnloaded();

				yield return  SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene().buildIndex);  
				ScenesManager.Instance.GetCam().gameObject.SetActive(true);

                WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

				yield return wfeof;

				yield return ScenesManager.Instance.StartCoroutine(ScenesManager.Instance.LoadSceneAndSetActive("Test")); 

				ScenesManager.Instance.GetCam().gameObject.SetActive(false);

				yield return wfeof;

				ScenesManager.Instance.InvokeOnSceneLoaded(SceneManager.GetActiveScene().name);

				if (fade)
					yield return ScenesManager.Instance.StartCoroutine(ScenesManager.Instance.Fade(0f));
			}			
		}
		#endregion
	}
}
