/*
 * Switches objects that carry ActivateOnDistance on or off by how far they lie along x from the
 * selected car of the DataRoadworks singleton. Nothing runs until that singleton and its car
 * exist. After five seconds the objects are collected once and set using the narrow distance. From
 * then on they are rechecked with the wider range each time the car's x passes a multiple of
 * updateDistance.
 */
using UnityEngine;

namespace CR
{
	public class ActivateObjectsManager : MonoBehaviour 
	{
		[Header("Params")]
		public int updateDistance = 200;
		public int distance = 100;

		/// <summary>
		/// Filled once, after the start delay; destroyed entries are skipped by the null checks.
		/// </summary>
		ActivateOnDistance[] activateOnDistanceGameObjects;

		bool firstStartDone;

		float xDistance;

		int division;
		/// <summary>
		/// Makes the recheck run once per window near a multiple of updateDistance; it is cleared
		/// outside the window.
		/// </summary>
		bool calculated = false;
		float timer;

		void OnEnable()
		{
		}

		void Update()
		{
			if(Singleton<Managers.DataRoadworks>.Instance != null && Singleton<Managers.DataRoadworks>.Instance.selectedCar != null)
			{
				xDistance = Singleton<Managers.DataRoadworks>.Instance.selectedCar.transform.position.x;
			}
			else
				return;

			if(!firstStartDone)
			{
				timer += Time.deltaTime;

				if(timer > 5f)
				{
					activateOnDistanceGameObjects = FindObjectsOfType<ActivateOnDistance>();

					for (int j = 0; j < activateOnDistanceGameObjects.Length; j++)
					{
						if (activateOnDistanceGameObjects[j] != null)
						{
							activateOnDistanceGameObjects[j].gameObject.SetActive(Mathf.Abs(Singleton<Managers.DataRoadworks>.Instance.selectedCar.transform.position.x - activateOnDistanceGameObjects[j].transform.position.x) < distance);
						}
					}
					
					firstStartDone = true;
				}

				return;
			}

			// This is the truncated distance past the last multiple. With 200, x = 401.5 and x =
			// -201 both give 1, inside the window of 2 or less, while x = 350 gives 150.
			division = (int)Mathf.Abs(xDistance % updateDistance);
			if (division <= 2 && Singleton<Managers.DataRoadworks>.Instance != null && Singleton<Managers.DataRoadworks>.Instance.selectedCar != null && activateOnDistanceGameObjects.Length > 0)
			{
				if (!calculated)
				{
					for (int j = 0; j < activateOnDistanceGameObjects.Length; j++)
					{
						if (activateOnDistanceGameObjects[j] != null)
						{
							// Objects stay active within distance plus updateDistance on either side of the car,
							// so they are already active when the car gets near them before the next recheck.
							activateOnDistanceGameObjects[j].gameObject.SetActive(Mathf.Abs(Singleton<Managers.DataRoadworks>.Instance.selectedCar.transform.position.x - activateOnDistanceGameObjects[j].transform.position.x) < distance + updateDistance);
						}
					}

					calculated = true;

					ELLEDEX.DebugManager.Log("activating objects");
				}
			}
			else
			{
				calculated = false;
			}
		}
	}
}
