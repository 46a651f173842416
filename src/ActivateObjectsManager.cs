/*
 * Switches every object carrying ActivateOnDistance on or off by its horizontal distance from the
 * selected car. Nothing runs until SaveParams has a selected car. Five seconds after that, the
 * objects are collected once and kept active within distance of the car's x. Afterwards, a refresh
 * with the wider radius distance + updateDistance fires once each time the car's x lands near a
 * multiple of updateDistance.
 */
using UnityEngine;

public class ActivateObjectsManager : MonoBehaviour 
{
    bool firstStartDone;

    [SerializeField]
    ActivateOnDistance[] activateOnDistanceGameObjects;
    [SerializeField]
    float xDistance;
    [SerializeField]
    int division;

    bool calculated;
    float timer;

    public int updateDistance = 200;
    public int distance = 100;

	void OnEnable ()
    {

	}
	
	// Update is called once per frame
	void Update ()
    {
		if (SaveParams.Instance != null
            && SaveParams.Instance.selectedCar != null)
        {
            xDistance = SaveParams.Instance.selectedCar.transform.position.x;
        }
        else
        {
            // Without a selected car the whole frame is skipped, so the five-second timer also
            // waits.
            return;
        }

        if (!firstStartDone) {
            timer += Time.deltaTime;
            if (timer > 5f)
            {
                // FindObjectsOfType returns only active objects, so this array is filled once and
                // reused by every later refresh, including objects it deactivates.
                activateOnDistanceGameObjects = FindObjectsOfType<ActivateOnDistance>();
                for (int i = 0; i < activateOnDistanceGameObjects.Length; i++)
                {
                    if (activateOnDistanceGameObjects[i] != null)
                    {
                        activateOnDistanceGameObjects[i].gameObject.SetActive((Mathf.Abs(SaveParams.Instance.selectedCar.transform.position.x - activateOnDistanceGameObjects[i].transform.position.x) < distance));
                    }
                }
                firstStartDone = true;
            }
            return;
        }

        // Example with updateDistance 200: x = 401 gives 1, and x = 402.9 truncates to 2, so both
        // refresh, while x = -199.5 gives 199 and does not.
        division = (int)Mathf.Abs(xDistance % updateDistance);
        if (division <= 2 &&
            SaveParams.Instance != null
            && SaveParams.Instance.selectedCar != null
            && activateOnDistanceGameObjects.Length > 0)
        {
            // calculated limits the refresh to once per window and is cleared as soon as the car
            // leaves it.
            if (!calculated)
            {
                for (int i = 0; i < activateOnDistanceGameObjects.Length; i++)
                {
                    if (activateOnDistanceGameObjects[i] != null)
                    {
                        // Example with distance 100 and updateDistance 200: a car at x = 400 keeps
                        // objects strictly between x = 100 and 700 active.
                        activateOnDistanceGameObjects[i].gameObject.SetActive((Mathf.Abs(SaveParams.Instance.selectedCar.transform.position.x - activateOnDistanceGameObjects[i].transform.position.x) < distance + updateDistance));
                    }
                }
                calculated = true;
                DebugManager.Log("activating objects");
            }
        }
        else
        {
            calculated = false;
        }
	}
}
