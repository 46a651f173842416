/*
 * Moves a drop along its own downward direction with the vertical step scaled by elapsed time
 * times gravityForce, so it speeds up, e.g. 4.9 times after 0.5 s. Once off screen it resets its
 * time and is handed back through rainMaker.ResetDrop.
 */
using UnityEngine;
using MM.Constants;
using ELLEDEX.Functions;

namespace CR
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpawnedDrop : MonoBehaviour
    {
        public RainMaker rainMaker;
        public int index;
        private float time;

        public float speed = 1f;
        public float gravityForce = 9.8f;

        private void Update()
        {
            time += Time.deltaTime;
            var movement = -transform.up * speed * Time.deltaTime;
            movement.y *= time * gravityForce;

            transform.Translate(movement);

            if (!ScreenInfo.IsInsideScreen(transform, GetComponent<SpriteRenderer>().bounds))
            {
                time = 0f;
                rainMaker.ResetDrop(gameObject);
            }
        }
    }
}
