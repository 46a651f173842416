/*
 * Assigns the attached SpriteRenderer one sprite chosen at random from an array when the object
 * starts, and leaves the sprite unchanged if the array is empty.
 */
using UnityEngine;

/// <summary>
/// Makes sure the object always has a SpriteRenderer, so the GetComponent call in Start finds one.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class RandomSpriteOnStart : MonoBehaviour {
    public Sprite[] sprites;

    /// <summary>
    /// The integer form of Random.Range leaves out its upper bound, so with 3 sprites it returns 0,
    /// 1 or 2, which is always a valid index.
    /// </summary>
    void Start() {
        // Don't do anything if sprites array is empty
        if (sprites.Length <= 0) {
            return;
        }

        // Get sprite renderer component
        SpriteRenderer currentSpriteRenderer = GetComponent<SpriteRenderer>();

        // Pick random sprite in sprites array
        int randomSpriteIndex = Random.Range(0, sprites.Length);

        // Set sprite as random sprite
        currentSpriteRenderer.sprite = sprites[randomSpriteIndex];
    }
}
