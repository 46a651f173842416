/*
 * Keeps the car's IsInteractable flag the opposite of whether the car is in an event. While the
 * car is inside a trigger on a layer in notInteractableTriggerMask, the flag is forced off until
 * the car leaves.
 */
using UnityEngine;

[RequireComponent(typeof(WheelJointCarMovement))]
public class SetCarInteractable : MonoBehaviour
{
    public LayerMask notInteractableTriggerMask;

    private WheelJointCarMovement car;

    [SerializeField]
    private bool isInEvent;
    private bool lastIsInEvent;

    private bool isInsideTrigger;

    void Start()
    {
        car = GetComponent<WheelJointCarMovement>();
        lastIsInEvent = isInEvent;
    }

    private void LateUpdate()
    {
        // While inside such a trigger, the trigger decides and event changes are ignored.
        if (isInsideTrigger) return;

        isInEvent = car.currentEvent;

        // Writes only on a change; a trigger exit resyncs the flag with the current event state.
        if (lastIsInEvent != isInEvent)
        {
            car.IsInteractable = !isInEvent;
            lastIsInEvent = isInEvent;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Shift binds before &, so a collider on layer 8 tests bit 256 of the mask.
        if ((1 << collision.gameObject.layer & notInteractableTriggerMask) != 0)
        {
            isInsideTrigger = true;

            car.IsInteractable = false;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if ((1 << collision.gameObject.layer & notInteractableTriggerMask) != 0)
        {
            isInsideTrigger = false;

            isInEvent = car.currentEvent;
            lastIsInEvent = isInEvent;
            car.IsInteractable = !isInEvent;
        }
    }

}
