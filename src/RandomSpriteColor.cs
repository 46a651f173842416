/*
 * Gives the sprite one entry of colors picked at random on Start; an empty array leaves its color
 * unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RandomSpriteColor : MonoBehaviour {

    public Color[] colors;

	// Use this for initialization
	void Start ()
    {
        if (colors.Length <= 0)
            return;

        SpriteRenderer sprite = GetComponent<SpriteRenderer>();
        int randomIndex = Random.Range(0, colors.Length);
        sprite.color = colors[randomIndex];
	}
}
