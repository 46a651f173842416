/*
 * Moves this object smoothly toward the midpoint between the player's car and the car spawned by
 * the PNJ generator. Start subscribes to the generator's event, and Update does nothing until that
 * event has fired.
 */
using UnityEngine;

public class SetPositionBetweenPlayerAndPNJ : MonoBehaviour
{
    //Usefull when we want the player to lose the race e.g
    public enum CamMoveConstraints
    {
        None,
        OnlyIfPNJBehindCar,
        OnlyIfPNJFrontCar
    }
    public GeneratePNJ pnjGenerator;
    public CamMoveConstraints camConstraints;
    bool init = false;
    /// <summary>
    /// Kept across frames because SmoothDamp reads and updates it on every call.
    /// </summary>
    Vector3 currentVelocity;

    public float smoothTime = 0.1f;
    Transform pnjCar;
    // Use this for initialization
    void Start()
    {
        if (pnjGenerator == null)
        {
            Debug.LogError("Please assign a generator");
            Destroy(this);
            return;
        }
        // Each time the generator raises the event, the most recently generated car becomes the
        // one followed.
        pnjGenerator.onPNJGenerated += () => { pnjCar = pnjGenerator.generatedPNJ.transform; init = true; };
    }

    // Update is called once per frame
    void Update()
    {
        if (!init || SaveParams.GetCar() == null || pnjCar == null)
            return;
        //Position halfway between both cars
        Vector3 targetPosition = ((pnjCar.transform.position - SaveParams.GetCar().transform.position) * 0.5f) + (SaveParams.GetCar().transform.position);
        // OnlyIfPNJBehindCar keeps the target from moving right of the player, so in the example
        // above the target stays at x=10; OnlyIfPNJFrontCar keeps it from moving left of the
        // player.
        if (camConstraints == CamMoveConstraints.OnlyIfPNJBehindCar)
            targetPosition.x = Mathf.Min(targetPosition.x, SaveParams.GetCar().transform.position.x);
        else if(camConstraints == CamMoveConstraints.OnlyIfPNJFrontCar)
            targetPosition.x = Mathf.Max(targetPosition.x, SaveParams.GetCar().transform.position.x);

        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref currentVelocity, smoothTime);
    }
}
