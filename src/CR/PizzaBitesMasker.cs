/*
 * Reveals bite-mark children one at a time to show a pizza being eaten. Start hides every mark,
 * taking all child Transforms when none are assigned. While eatPizza is set, each frame either
 * adds to the timer or, once it passes timeBetweenBites, plays a bite sound from the parent
 * PizzaController, shows the next mark and restarts the timer.
 */
using UnityEngine;
using ELLEDEX;
using MM.Constants;

namespace CR
{
    public class PizzaBitesMasker : MonoBehaviour
    {
        public float timeBetweenBites = 0.3f;

        public Transform[] biteMarks;
        public bool eatPizza;
        public bool pizzaEaten;

        private float timer;
        private int biteIndex;
        private PizzaController pizza;

        // Use this for initialization
        void Start()
        {
            pizza = GetComponentInParent<PizzaController>();
            if(biteMarks == null || biteMarks.Length <= 0f)
            {
                // The fallback takes the child Transforms and leaves this object's own Transform out.
                biteMarks = System.Array.FindAll(gameObject.GetComponentsInChildren<Transform>(true), t => t != transform);
            }

            foreach(var item in biteMarks)
            {
                item.gameObject.SetActive(false);
            }
        }

        // Update is called once per frame
        void Update()
        {
            if(eatPizza)
            {
                EatPizza();
            }
        }

        public void EatPizza()
        {
            // After the last mark the next call sets pizzaEaten; with 4 marks and 0.3 s, that
            // comes after four waits of just over 0.3 s each.
            if (biteIndex >= biteMarks.Length)
            {
                pizzaEaten = true;
                return;
            }

            if (timer > timeBetweenBites)
            {
                SoundManager.PlayRandomSound(pizza.pizzaBiteSounds);
                biteMarks[biteIndex].gameObject.SetActive(true);
                biteIndex++;
                timer = 0f;
            }
            else
            {
                timer += Time.deltaTime;
            }
        }
    }
}
