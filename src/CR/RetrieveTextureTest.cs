/*
 * Downloads an image from a web address in a coroutine, builds a sprite from it and assigns that
 * sprite to a SpriteRenderer and a UI Image on the same object when present. AssignTexture starts
 * each download.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace CR
{
    public class RetrieveTextureTest : MonoBehaviour
    {
        public SpriteRenderer spriterRenderer;
        public Image UIImage;
        public Texture2D texture;
        public Sprite sprite;
        public string wwwTexture = "https://images.example/studio/sample-image.jpg";
        public event System.Action AfterInfoFound;

        void Start()
        {
        }

        public void AssignTexture(string wwwTexture)
        {
            this.wwwTexture = wwwTexture;
            StartCoroutine(GetTexture());
        }

        /// <summary>
        /// Components are fetched lazily; either may stay null, and assignment below skips a
        /// missing one.
        /// </summary>
        IEnumerator GetTexture()
        {
            if (spriterRenderer == null)
            {
                spriterRenderer = GetComponent<SpriteRenderer>();
            }
            if (UIImage == null)
            {
                UIImage = GetComponent<Image>();
            }
            // The using block disposes the request once the coroutine has finished with it.
            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(wwwTexture))
            {
                yield return www.SendWebRequest();
                // Failures are only logged, so texture, sprite and AfterInfoFound stay untouched.
                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    Debug.Log("retrieved texture");
                    Texture2D myTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
                    texture = myTexture;
                    // Covers the whole texture with a centred pivot, so a 512x256 image gives
                    // Rect(0,0,512,256) and pivot (0.5,0.5).
                    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
                    if (spriterRenderer)
                    {
                        spriterRenderer.sprite = sprite;
                    }
                    if (UIImage)
                    {
                        UIImage.sprite = sprite;
                    }
                    // Raised only after a successful download and sprite assignment.
                    if (AfterInfoFound != null)
                    {
                        AfterInfoFound();
                    }
                }
            }
        }
    }
}
