/*
 * Colors the children of this object with the saved ground color, or with the Christmas ground
 * color when gameData.isChristmas is set. OnEnable starts the Init coroutine, which waits briefly,
 * reads SaveParams and sets either SpriteRenderer colors or the _Color of renderer materials. It
 * then records success so later enables skip the work.
 */
using UnityEngine;
using System.Collections;

using CR.Managers;

namespace CR
{
    public class SetChildColor : MonoBehaviour
    {
        public bool onlyFirst;

        public bool isSprite;
        public bool isGroundColor = true;
        public bool useSharedMaterial;

        /// <summary>
        /// Set only after a successful pass; a null gameData leaves it false, so the next OnEnable
        /// retries.
        /// </summary>
        private bool init;

        /// <summary>
        /// The short delay gives SaveParams time to load gameData before its colors are read.
        /// </summary>
        IEnumerator Init()
        {
            yield return new WaitForSeconds(0.1f);
            if (Singleton<SaveParams>.Instance.gameData == null)
            {
                Debug.LogError("something went wrong while getting colors");
                yield break;
            }

            if (isGroundColor)
            {
                Color color = Singleton<SaveParams>.Instance.gameData.isChristmas ? Singleton<SaveParams>.Instance.gameData.christmasGroundColor : Singleton<SaveParams>.Instance.gameData.groundColor;

                if (isSprite)
                {
                    if (onlyFirst)
                    {
                        // onlyFirst applies to sprites only, and each child painted needs a
                        // SpriteRenderer.
                        transform.GetChild(0).GetComponent<SpriteRenderer>().color = color;
                    }
                    else
                    {
                        for (int i = 0; i < transform.childCount; ++i)
                        {
                            transform.GetChild(i).GetComponent<SpriteRenderer>().color = color;
                        }
                    }
                }
                else
                {
                    if (useSharedMaterial)
                    {
                        // Editing the shared material recolors every renderer that uses it, so
                        // only the first child is touched here.
                        transform.GetChild(0).GetComponent<Renderer>().sharedMaterial.SetColor("_Color", color);
                    }
                    else
                    {
                        for (int i = 0; i < transform.childCount; ++i)
                        {
                            // Reading material gives each child its own material instance, so the
                            // color does not reach other objects.
                            transform.GetChild(i).GetComponent<Renderer>().material.SetColor("_Color", color);
                        }
                    }
                }
            }
            else
            {
                Debug.Log("other type of colors not implemented", gameObject);
            }

            init = true;
        }

        private void OnEnable()
        {
            if (init)
                return;

            StartCoroutine(Init());
        }
    }
}
