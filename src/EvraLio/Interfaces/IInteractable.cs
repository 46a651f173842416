/*
 * Touch contract: a begin call, repeated fixed-step calls while held, an end call, and a settable
 * interactable flag.
 */
using UnityEngine;

namespace EvraLio.Interfaces
{
    public interface IInteractable
    {
        void OnTouchBegan();
        void OnTouchFixedUpdate();
        void OnTouchEnded();

        bool IsInteractable
        {
            get;
            set;
        }
    }
}
