/*
 * Downloads an image from a web address and shows it as a sprite on a SpriteRenderer, a UI Image,
 * or both. AssignTexture stores the address and starts the download coroutine, which raises
 * AfterInfoFound once the sprite is assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;

public class RetrieveTextureTest : MonoBehaviour 
{
    public SpriteRenderer spriterRenderer;
    public Image UIImage;
    public Texture2D texture;
    public Sprite sprite;

    public string wwwTexture = "https://images.example/studio/sample-image.jpg";

    public event Action AfterInfoFound;

    // Use this for initialization
    private void Start () 
    {
    }
 
    public void AssignTexture(string wwwTexture)
    {
        this.wwwTexture = wwwTexture;
        StartCoroutine(GetTexture());
    }

    /// <summary>
    /// Missing targets are looked up on the same GameObject. Either one may stay null, and only the
    /// non-null ones receive the sprite.
    /// </summary>
    private IEnumerator GetTexture()
    {
        if(spriterRenderer == null)
        {
            spriterRenderer = GetComponent<SpriteRenderer>();
        }
        if(UIImage == null)
        {
            UIImage = GetComponent<Image>();
        }

        UnityWebRequest www = UnityWebRequest.GetTexture(wwwTexture);
        yield return www.Send();
 
        // A transport error or any HTTP status of 400 or above counts as failure. In that case
        // nothing is assigned and AfterInfoFound is not raised.
        if(www.isError || www.responseCode >= 400) 
        {
            Debug.Log(www.error);
            www.Dispose();
        }
        else 
        {
            Debug.Log("retrieved texture");
            Texture2D texture2d = ((DownloadHandlerTexture)www.downloadHandler).texture;
            www.Dispose();

            texture = texture2d;
            // The sprite covers the whole texture with its pivot at the centre.
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);

            if (spriterRenderer)
            {
                spriterRenderer.sprite = sprite;
            }
            if(UIImage)
            {
                UIImage.sprite = sprite;
            }

            if (AfterInfoFound != null)
            {
                AfterInfoFound();
            }
        }
    }
}
