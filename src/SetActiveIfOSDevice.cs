/*
 * Deactivates its own GameObject whenever it is enabled on any platform other than the iPhone or
 * macOS player.
 */
using UnityEngine;

public class SetActiveIfOSDevice : MonoBehaviour
{
    void OnEnable()
    {
        if (!(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer))
        {
            gameObject.SetActive(false);
        }
    }
}
