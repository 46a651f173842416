/*
 * Restarts the linked hole event, with its effect reset to 0, whenever a layer-9 collider
 * belonging to the DataRoadworks car enters this trigger.
 */
using UnityEngine;
using CR.Managers;

namespace CR
{
    public class ResetHoleEffect : MonoBehaviour
    {
        public HoleEventController holeEvent;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Nothing happens until the data manager exists and a hole event is assigned.
            if (DataRoadworks.Instance == null || holeEvent == null) { return; }

            var car = DataRoadworks.GetCar();
            if (collision.gameObject.layer == 9 && car != null && collision.transform.root.gameObject == car.gameObject)
            {
                this.holeEvent.effect = 0;
                this.holeEvent.startEvent = true;
            }
        }
    }
}
