/*
 * Paints this object with the saved ground color, or with the Christmas one when
 * gameData.isChristmas is set, after a short delay in a coroutine started from OnEnable. The
 * target is a SpriteRenderer, an SVGRenderer or the _Color of a Renderer material, chosen by
 * flags.
 */
using UnityEngine;
using System.Collections;

using CR.Managers;

using SVGImporter;

namespace CR
{
    public class SetGroundColor : MonoBehaviour
    {
        public bool isSprite;
        public bool isSVGRenderer;
        public bool useSharedMaterial;

        /// <summary>
        /// True after a successful pass, so later enables skip the work; a null gameData leaves it
        /// false for a retry.
        /// </summary>
        private bool init;

        IEnumerator Init()
        {
            yield return new WaitForSeconds(0.1f);
            if (Singleton<SaveParams>.Instance.gameData == null)
            {
                Debug.LogError("something went wrong while getting colors");
                yield break;
            }

            Color color = Singleton<SaveParams>.Instance.gameData.isChristmas ? Singleton<SaveParams>.Instance.gameData.christmasGroundColor : Singleton<SaveParams>.Instance.gameData.groundColor;

            // isSprite takes precedence over isSVGRenderer; with neither set, useSharedMaterial
            // decides which material is changed.
            if (isSprite)
            {
                transform.GetComponent<SpriteRenderer>().color = color;
            }
            else if(isSVGRenderer)
            {
                transform.GetComponent<SVGRenderer>().color = color;
            }
            else
            {
                if (useSharedMaterial)
                {
                    // Changes every object that shares this material, not a per-object copy.
                    transform.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", color);
                }
                else
                {
                    transform.GetComponent<Renderer>().material.SetColor("_Color", color);
                }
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
