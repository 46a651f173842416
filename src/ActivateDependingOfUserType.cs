/*
 * Shows or hides this GameObject from the saved "premium_user" flag, checking again on each enable
 * and whenever the purchase callback fires; the handler is added in Awake and removed in
 * OnDestroy.
 */
using UnityEngine;

public class ActivateDependingOfUserType : MonoBehaviour
{
	public bool activateIfFullVersion;
    void Awake()
    {
        CompleteProject.Purchaser.onFullProductBoughtCallback += ActivateDependingOfFullVersion;
	}

	void OnEnable()
	{
        ActivateDependingOfFullVersion();
	}

	public void ActivateDependingOfFullVersion()
	{
		if (activateIfFullVersion)
		{
			gameObject.SetActive((PlayerPrefs.GetInt("premium_user") == 1));
		}
		else
		{
			gameObject.SetActive((PlayerPrefs.GetInt("premium_user") == 0));
		}
	}

    void OnDestroy()
    {
        CompleteProject.Purchaser.onFullProductBoughtCallback -= ActivateDependingOfFullVersion;
	}
}
