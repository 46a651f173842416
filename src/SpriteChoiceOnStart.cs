/*
 * At Start, assigns one sprite from the list to the SpriteRenderer, either at random or in turn.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteChoiceOnStart : MonoBehaviour
{
    public Sprite[] sprites;
    public bool useRandom;

    /// <summary>
    /// Static, so the count is shared by every instance: with 3 sprites, the first four objects to
    /// start get sprites 0, 1, 2, 0.
    /// </summary>
    static public int currentIndex;
    // Use this for initialization
    void Start()
    {
        if (sprites.Length <= 0)
            return;

        SpriteRenderer renderer = GetComponent<SpriteRenderer>();

        if (useRandom)
        {
            int random = UnityEngine.Random.Range(0, sprites.Length);
            renderer.sprite = sprites[random];
        }
        else
        {
            // The wrap happens before indexing, so the index stays valid even when instances have
            // lists of different lengths.
            if (currentIndex >= sprites.Length)
                currentIndex = 0;

            renderer.sprite = sprites[currentIndex];
            currentIndex++;
        }
    }
}
