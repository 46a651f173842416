using CR.Managers;
using UnityEngine;

namespace CR
{
    /// <summary>
    /// Registers this object's car movement as the player's car, waiting for the data singleton if
    /// it does not exist yet.
    /// </summary>
    public class SetAsPlayerCarCR : MonoBehaviour
    {
        void Awake()
        {
            if (Managers.Singleton<Managers.DataRoadworks>.Instance != null)
            {
                SetThisAsPlayerCar();
            }
            else
            {
                Managers.Singleton<Managers.DataRoadworks>.OnInitializedSingleton += SetThisAsPlayerCar;
            }   
        }

        void SetThisAsPlayerCar()
        {
            Managers.Singleton<Managers.DataRoadworks>.Instance.SetPlayerCar(GetComponent<WheelJointCarMovement>());
        }
    }
}
