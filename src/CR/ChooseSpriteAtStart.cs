/*
 * Gives the SpriteRenderer a sprite at start, either at random or in turn from a counter shared by
 * all instances.
 */
using UnityEngine;

namespace CR {
	[RequireComponent(typeof(SpriteRenderer))]
	public class ChooseSpriteAtStart : MonoBehaviour {
		public Sprite[] sprites;
        public bool useRandom = false;

		/// <summary>
		/// The counter is static, so with three sprites, instances that start one after another get
		/// indices 0, 1, 2, 0.
		/// </summary>
		public static int currentIndex = 0;

		void Start() {
			if (sprites.Length <= 0)
				return;

			SpriteRenderer mySprite = GetComponent<SpriteRenderer>();

            if (useRandom) {
                int randomIndex = ELLEDEX.DataManager.GetRandomRange(0, sprites.Length);
                mySprite.sprite = sprites[randomIndex];
            } else {
                if (currentIndex >= sprites.Length)
                    currentIndex = 0;

                mySprite.sprite = sprites[currentIndex];

                currentIndex++;
            }
		}
	}
}
