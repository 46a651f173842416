/*
 * Provides network helpers: a WWW for a local file path, a connectivity probe that records its
 * result in DataManager.IsOnline, and the last path segment of a URL. GetOnlineConnection runs the
 * probe coroutine on the DataManager singleton, because a static class has no MonoBehaviour to
 * start coroutines on. The probe sends one GET request and, depending on the outcome, can open the
 * no-internet panel and calls one of two optional callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace ELLEDEX.Functions
{
	public static class WWWUtility {

		public static WWW GetFromLocalUrl(string url){
			return new WWW("file://" + url);
		}

        public static void GetOnlineConnection(bool openNoInternetPanel, UnityAction callbackIfOnline = null, UnityAction callbackIfNoInternet = null)
        {
            ConsoleProDebug.LogToFilter("Checking online connection", "Network");
            Singleton<DataManager>.Instance.StartCoroutine(GetIfIsOnline(openNoInternetPanel, callbackIfOnline, callbackIfNoInternet));
        }

		public static IEnumerator GetIfIsOnline(bool openNoInternetPanel, UnityAction callbackIfOnline = null, UnityAction callbackIfNoInternet = null){

            // In offline mode the coroutine returns before any request, and neither callback is
            // called.
            if (Singleton<DataManager>.Instance && Singleton<DataManager>.Instance.OfflineMode){
                DataManager.IsOnline = true;
                yield break;
            }

			// The using block disposes the request when the block is left.
			using (UnityWebRequest www = UnityWebRequest.Get("https://service.example/api/v1/apps/1.json"))
			{
                if (DebugManager.logInternet)
				{
					Debug.Log("sending");
					DebugManager.LogCanvas("sending internet request");
				}

				yield return www.SendWebRequest();

				if (DebugManager.logInternet)
				{
					Debug.Log("sent");
					DebugManager.LogCanvas("finished internet request");
				}

				// Only network-level failures count as offline; a server reply with an HTTP error
				// code still takes the online branch.
				if (www.isNetworkError)
				{
					ConsoleProDebug.LogToFilter(www.error, "Network");
					DebugManager.LogCanvas(www.error);
					if (openNoInternetPanel)
					{
                        UIManager.PopupTools.OpenNoInternetPanel(null);
					} 
                    if (callbackIfNoInternet != null)
                    {
                        callbackIfNoInternet();
                    }
					// IsOnline is set after the callbacks here, so callbacks on this path still
					// see the previous value; on the online path it is set before the callback.
					DataManager.IsOnline = false;
				}
				else
				{
                    DebugManager.LogCanvas("we are online!");
				    ConsoleProDebug.LogToFilter("we are online!", "Network");
                    DataManager.IsOnline = true;
                    if (callbackIfOnline != null)
                    {
                        callbackIfOnline();
                    }
				}
			}
		}


		public static string FilenameFromURL(string url)
		{
			// Null or empty input gives an empty string.
			if (string.IsNullOrEmpty(url))
			{
				Debug.Log("url is null or empty");
				return string.Empty;
			}

			try{
				string[] components = url.Split('/');
				return components[components.Length - 1];
			}
			catch (System.Exception ex)
			{
				Debug.LogError("some error getting name from url. Returning input string. " + ex);
				return url;
			}
		}
	} 
}
