/*
 * Smoothly moves this object toward the midpoint between the player car from DataRoadworks and the
 * generated PNJ car. It can clamp along x so the point never passes the car on one side. Tracking
 * starts once GeneratePNJ reports its car through the callback registered in Start.
 */
using CR.Managers;
using UnityEngine;


namespace CR
{
    public class SetPositionBetweenPlayerAndPNJ : MonoBehaviour
    {
        public enum CamMoveConstraints
        {
            None,
            OnlyIfPNJBehindCar,
            OnlyIfPNJFrontCar
        }

        public GeneratePNJ pnjGenerator;
        public CamMoveConstraints camConstraints;
        bool init;

        private Vector3 currentVelocity;

        public float smoothTime = 0.1f;

        private Transform pnjCar;

        private void Start()
        {
            if (pnjGenerator == null)
            {
                Debug.LogError("Please assign a generator");
                Destroy(this);
                return;
            }

            // Registers the callback, or runs it at once when the PNJ already exists.
            pnjGenerator.AddOnGeneratedActionOrCallIfAlreadyGenerated(OnPNJGenerated);
        }

        private void OnPNJGenerated()
        {
            pnjCar = pnjGenerator.generatedPNJ.transform;

            init = true;
        }

        private void Update()
        {
            // Skips frames until both cars exist.
            if (!init || DataRoadworks.GetCar() == null || pnjCar == null)
                return;

            
            Vector3 pos = (pnjCar.transform.position - (DataRoadworks.GetCar().transform.position)) * 0.5f + (DataRoadworks.GetCar().transform.position);

            if (camConstraints == CamMoveConstraints.OnlyIfPNJBehindCar)
            {
                // Example: with the car at x 0 and the PNJ at x 10, the midpoint is 5 and is
                // clamped to 0; a PNJ at x -10 keeps -5.
                pos.x = Mathf.Min(pos.x, DataRoadworks.GetCar().transform.position.x);
            }
            else if (camConstraints == CamMoveConstraints.OnlyIfPNJFrontCar)
            {
                pos.x = Mathf.Max(pos.x, DataRoadworks.GetCar().transform.position.x);
            }

            

            // currentVelocity carries SmoothDamp's state between frames, and smoothTime is roughly
            // the time taken to reach the target.
            transform.position = Vector3.SmoothDamp(transform.position, pos, ref currentVelocity, smoothTime);
        }
    }
}
