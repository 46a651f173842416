/*
 * Moves a rain drop down at a rate that grows with its age times gravityForce. Once the drop
 * leaves the screen, it zeroes its age and hands it back to its RainMaker to be reset.
 */
using UnityEngine;

using EvraLio.Functions;

[RequireComponent(typeof(SpriteRenderer))]
public class SpawnedDrop : MonoBehaviour
{
    public RainMaker rainMaker;
    public int index;
    private float time;
    public float speed = 1;
    public float gravityForce = 9.8f;


    void Update()
    {
        time += Time.deltaTime;
        Vector3 movement = -transform.up * speed * Time.deltaTime;
        movement.y = movement.y * time * gravityForce;
        transform.Translate(movement);

        if (!CCScreenInfo.IsInsideScreen(transform, GetComponent<SpriteRenderer>().bounds, false))
        {
            time = 0;
            rainMaker.ResetDrop(this.gameObject);
        }
    }
}
