/*
 * Reveals the pizza's bite-mark children one at a time while eatPizza is set, playing a bite sound
 * from the parent PizzaController each time. It sets pizzaEaten once all the marks are shown.
 */
using System.Linq;
using UnityEngine;

public class PizzaBitesMasker : MonoBehaviour
{
    #region Public Vars
    public float timeBetweenBites = 0.3f;
    public Transform[] biteMarks;

    private float timer;
    private int biteIndex;

    public bool eatPizza;
    public bool pizzaEaten;
    PizzaController pizza;
    #endregion

    #region Methods
    void Start()
    {
        pizza = GetComponentInParent<PizzaController>();

        if (biteMarks == null || biteMarks.Length <= 0)
        {
            // When no marks are assigned, every descendant Transform except this one is used,
            // inactive ones included.
            biteMarks = gameObject.GetComponentsInChildren<Transform>(true).Where(t => t != transform).ToArray();
        }

        foreach (Transform t in biteMarks)
        {
            t.gameObject.SetActive(false);
        }
    }
    void Update()
    {
        if (eatPizza)
        {
            EatPizza();
        }
    }

    public void EatPizza()
    {
        if (biteIndex > biteMarks.Length - 1)
        {
            pizzaEaten = true;
            return;
        }

        // Time only accumulates on frames with no bite, and each bite resets it. With 0.3, a bite
        // comes on the first frame after more than 0.3 s.
        if (timer > this.timeBetweenBites)
        {
            SoundManager.PlayRandomSound(pizza.pizzaBiteSounds);
            biteMarks[biteIndex].gameObject.SetActive(true);
            biteIndex++;
            timer = 0;
        }
        else
        {
            timer += Time.deltaTime;
        }
    }
    #endregion
}
