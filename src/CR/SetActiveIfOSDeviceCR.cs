/*
 * On enable, deactivates its GameObject unless running as a macOS or iOS player, so it also
 * switches off in the editor.
 */
using UnityEngine;

namespace CR
{
    public class SetActiveIfOSDeviceCR : MonoBehaviour
    {
        void OnEnable()
        {
            if (Application.platform != RuntimePlatform.OSXPlayer && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
