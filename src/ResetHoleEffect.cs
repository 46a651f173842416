/*
 * When the player's car body enters this trigger, resets the linked hole event's effect to 0 and
 * sets startEvent. It does nothing without a SaveParams instance or an assigned hole event.
 */
using EvraLio.Functions;
using UnityEngine;

public class ResetHoleEffect : MonoBehaviour
{
    public HoleEventController holeEvent = null;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (Singleton<SaveParams>.Instance == null)
            return;
        if (holeEvent == null)
            return;

        if(collision.gameObject.layer == LayerMask.NameToLayer("CarBody"))
        {
            WheelJointCarMovement car = SaveParams.GetCar();
            // Both the layer and a root match on the current car are required, so other car bodies
            // are ignored.
            if (car != null && collision.transform.root.gameObject == car.gameObject)
            {
                holeEvent.effect = 0;
                holeEvent.startEvent = true;
            }
        }
  }
}
