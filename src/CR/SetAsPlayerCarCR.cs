/*
 * Registers this object's WheelJointCarMovement as SaveParams.selectedCar, either right away if
 * the singleton exists or once it raises OnInitializedSingleton.
 */
using CR.Managers;
using UnityEngine;

namespace CR
{
    public class SetAsPlayerCarCR : MonoBehaviour
    {
        void Awake()
        {
            if (Singleton<SaveParams>.Instance != null)
            {
                SetThisAsPlayerCar();
            }
            else
            {
                Singleton<SaveParams>.OnInitializedSingleton += SetThisAsPlayerCar;
            }   
        }

        void SetThisAsPlayerCar()
        {
            Singleton<SaveParams>.Instance.selectedCar = GetComponent<WheelJointCarMovement>();
        }
    }
}
