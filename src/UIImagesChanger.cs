/*
 * Cycles promotional sprites through three shop slots, changing one slot every timeToUpdate
 * seconds in left, center, right order. Each change puts the next sprite on the slot's background
 * image and fades it in from transparent. The front image takes the same sprite only once the fade
 * ends.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using EvraLio.Functions;

public class UIImagesChanger : MonoBehaviour {

    [Serializable]
    public struct PurchaseImage {
        public Image image;
        public Image backgroundImage;
        public Sprite[] sprites;
        /// <summary>
        /// Index of the sprite shown last. SetIndex advances it and wraps back to zero.
        /// </summary>
        public int currentIndex;
    }

    public PurchaseImage leftImage;
    public PurchaseImage centerImage;
    public PurchaseImage rightImage;

    public float timeToUpdate = 3;

    private float timer;

    private int currentImage = 0;

    public float fadeTime = 1f;

    void Update () {
        timer += Time.deltaTime;
        // With timeToUpdate at 3, one slot changes every 3 seconds, so a given slot changes every
        // 9.
        if (timer > timeToUpdate) {
            if (currentImage.Equals(0)) {
                SetIndex (ref leftImage);
                SetSprite (leftImage);
                currentImage = 1;
            } else if (currentImage.Equals(1)) {
                SetIndex (ref centerImage);
                SetSprite (centerImage);
                currentImage = 2;
            } else if (currentImage.Equals(2)) {
                SetIndex (ref rightImage);
                SetSprite (rightImage);
                currentImage = 0;
            } else {
                SetIndex (ref leftImage);
                SetSprite (leftImage);
                currentImage = 1;
            }

            timer = 0f;
        }
	}

    /// <summary>
    /// PurchaseImage is a struct, so it is passed by ref; on a copy the new index would be lost.
    /// With three sprites the index runs 0, 1, 2, 0.
    /// </summary>
    private void SetIndex (ref PurchaseImage purchaseImage) {
        if (purchaseImage.currentIndex < purchaseImage.sprites.Length - 1) {
            purchaseImage.currentIndex++;
        } else {
            purchaseImage.currentIndex = 0;
        }
    }

    private void SetSprite (PurchaseImage purchaseImage) {
        purchaseImage.backgroundImage.sprite = purchaseImage.sprites[purchaseImage.currentIndex];
        purchaseImage.backgroundImage.color = new Color(1, 1, 1, 0);

        CCTween.Launch(
            LeanTween.alpha(purchaseImage.backgroundImage.GetComponent<RectTransform>(), 1f, fadeTime),
            () => {
                purchaseImage.image.sprite = purchaseImage.sprites[purchaseImage.currentIndex];
            }
        );
    }
}
