/*
 * Static helpers that turn textures, Resources assets and finished WWW downloads into sprites or
 * textures. They also strip null entries from a list in place and look for a component on an
 * object, then its children, then its parents. The loaders log on failure and return null or a
 * fallback supplied by the caller.
 */
using UnityEngine;
using System.Collections.Generic;
namespace ELLEDEX.Functions
{
    public static class ComponentUtility
    {
        public static Sprite CreateSpriteFromTexture(Texture2D texture)
        {
            // The rect covers the whole texture and the pivot is its center, (0.5, 0.5) in
            // normalized units.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
        }

        public static Sprite GetSpriteFromResources(string path)
        {
            Sprite sprite = null;

            try
            {
                // The as cast yields null when the asset is missing or is not a Sprite; the catch
                // only logs and also leaves null.
                sprite = Resources.Load(path, typeof(Sprite)) as Sprite;
            }
            catch
            {
                Debug.LogError("path " + path + " is not correct while finding texture, returning null");
            }
            return sprite;
        }


        public static Texture GetTextureFromResources(string path)
        {
            Texture texture = null;

            try
            {
                texture = Resources.Load(path, typeof(Texture)) as Texture;
            }
            catch
            {
                Debug.LogError("path " + path + " is not correct while finding texture, returning null");
            }
            return texture;
        }

        public static Sprite CreateSpriteFromWWW(WWW www, Sprite fallbackSprite, string filepath = "")
        {
            // An empty download body selects the fallback sprite instead of building a texture.
            if (www.bytes.Length > 0)
            {
                // The 256 by 256 size is only a starting allocation; LoadImageIntoTexture resizes
                // the texture to the downloaded image.
                Texture2D tmpTexture = new Texture2D(256, 256, TextureFormat.ARGB32, false);

                Debug.Log("Done loading image from :" + filepath);
                www.LoadImageIntoTexture(tmpTexture);
                return ComponentUtility.CreateSpriteFromTexture(tmpTexture);

            }
            else
            {
                Debug.Log("texture recuperation failed: " + filepath);
                return fallbackSprite;
            }
        }


        public static Texture CreateTextureFromWWW(WWW www, Texture fallbackTexture, string filepath = "", int width = 256, int height = 256)
        {
            if (www.bytes.Length > 0)
            {
                try
                {
                    return www.texture;
                }
                catch
                {
                    Debug.Log("first method didnt work");
                    Texture2D tmpTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);

                    Debug.Log("Done loading image from :" + filepath);
                    www.LoadImageIntoTexture(tmpTexture);
                    return tmpTexture;

                }

            }
            else
            {
                Debug.Log("texture recuperation failed: " + filepath);
                return fallbackTexture;
            }
        }


        /// <summary>
        /// Mutates and returns the same list. After a null is removed the index steps back, so the
        /// element that shifted into that slot is checked too: [a, null, null, b] becomes [a, b]
        /// after two removals at index 1.
        /// </summary>
        public static List<T> CleanEmptyElementsFromList<T>(List<T> listToClean)
        {
            for (int i = 0; i < listToClean.Count; i++)
            {
                if (listToClean[i] == null)
                {
                    listToClean.Remove(listToClean[i]);
                    i--;
                }
            }
            return listToClean;
        }

        /// <summary>
        /// Tries the object itself, then GetComponentInChildren, then GetComponentInParent, and
        /// stops at the first non-null result.
        /// </summary>
        public static T GetComponentInAll<T>(this Transform transform) where T : UnityEngine.Object, new()
        {
            T result = transform.GetComponent<T>();
            if (result == null)
            {
                result = transform.GetComponentInChildren<T>();
            }
            if (result == null)
            {
                result = transform.GetComponentInParent<T>();
            }

            return result;
        }

        /// <summary>
        /// Same search order as the Transform overload, starting from the GameObject.
        /// </summary>
        public static T GetComponentInAll<T>(this GameObject go) where T : UnityEngine.Object, new()
        {
            T result = go.GetComponent<T>();
            if (result == null)
            {
                result = go.GetComponentInChildren<T>();
            }
            if (result == null)
            {
                result = go.GetComponentInParent<T>();
            }
            return result;
        }


    }
}
