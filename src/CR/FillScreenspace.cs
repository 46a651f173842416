using UnityEngine;
using ELLEDEX.Functions;
using MM.Constants;

namespace CR
{
    /// <summary>
    /// This script should get attatched to every object were image size is important. It will scale them to fit the current screen size.
    /// </summary>
    [ExecuteInEditMode]
    public class FillScreenspace : MonoBehaviour
    {
        #region VARIABLES
        /// <summary>
        /// When false, Update scales nothing in play mode; in edit mode a RectTransform is still
        /// filled.
        /// </summary>
        public bool fillScreenAtStart = true;

        public bool recenter = true;

        public bool scaleWidth = true;

        public bool scaleHeight = true;

        //for ratios smaller than 1.55
        public bool scaleWidthSmallRatio = true;
        public bool scaleHeightSmallRatio = true;

        public bool useDifferentsDependingOnRatio;

        public ScreenInfo.BoundPosition pivot;
        /// <summary>
        /// Screen position as a percentage, 0 to 100 per axis, of where the pivot point is placed.
        /// </summary>
        public float xPosInPorcentage;
        public float yPosInPorcentage;

        RectTransform rectTransform;
        #endregion

        #region MONOBEHAVIOUR
          void OnEnable()
        {
            // Cached in OnEnable so Update can choose between the UI path and the sprite path.
            rectTransform = GetComponent<RectTransform>();
        }

        void Update()
        {
            float aspectRatio = ScreenInfo.GetAspectRatio();
            // Screens with width/height below 1.55 (for example 4:3, about 1.33) may use the
            // separate small-ratio flags.
            bool smallRatioDifferences = aspectRatio < 1.55f;
            bool useWidth = smallRatioDifferences && useDifferentsDependingOnRatio ? scaleWidthSmallRatio : scaleWidth;
            bool useHeight = smallRatioDifferences && useDifferentsDependingOnRatio ? scaleHeightSmallRatio : scaleHeight;

            if (rectTransform != null)
            {
                if (fillScreenAtStart)
                {
                    FillScreenRect();
                }
            }
            else
            {
                if (fillScreenAtStart)
                {
                    // Assumes a SpriteRenderer when there is no RectTransform; the current bounds
                    // are passed so the pivot position can be computed.
                    FillScreenTrans(pivot, GetComponent<SpriteRenderer>().bounds, xPosInPorcentage, yPosInPorcentage, useWidth, useHeight, true);
                }
            }

            //after fill the screen disable the script
            this.enabled = false;

            //small flags to give us consistency of fill screen space since we cant enable/disable from editor
            if (rectTransform != null)
            {
                // Disabling runs first, so in play mode the fill happens once; in edit mode the
                // filling below runs on every Update so the editor view stays in sync.
                if (!Application.isPlaying)
                {
                    FillScreenRect();
                }
            }
            else
            {
                if (!Application.isPlaying && fillScreenAtStart)
                {
                    FillScreenTrans(pivot, GetComponent<SpriteRenderer>().bounds, xPosInPorcentage, yPosInPorcentage, useWidth, useHeight, true);


                }
            }


        }
        #endregion

        #region METHODS

        /// <summary>
        /// Fills the screen with a UI element using RectTransform and sizeDelta. 
        /// Recommended to use anchoring because this function will shift the object after anchoring start will cause some weirdness
        /// </summary>
        public void FillScreenRect()
        {
            Vector2 screenPos = Vector2.zero;
    
            rectTransform.anchoredPosition = screenPos;
        
            // The size matches the screen in pixels; localScale is reset afterwards so the size is
            // not multiplied.
            Vector2 newRectSize = new Vector2(Screen.width, Screen.height);

            rectTransform.sizeDelta = newRectSize;


            rectTransform.localScale = Vectors.One;
        }


		/// <summary>
        /// This function fills the screen with an object. This funciton uses the transform.localScale property to calculate the screen ratio.
        /// You can specify if it scales the width or the height or not scale in chosen axis by specifying true or false. 
        /// Use RectTransform version instead if you use anchoring on the object you want to size.
        /// </summary>
        /// <param name="recenter">If set to <c>true</c> move object to center pos.</param>
        /// <param name="fillWidth">If set to <c>true</c> fill width.</param>
        /// <param name="fillHeight">If set to <c>true</c> fill height.</param>
        public void FillScreenTrans(bool recenter = true, bool fillWidth = true, bool fillHeight = true)
        {
            if (recenter)
            {
                // 50, 50 is the middle of the screen.
                transform.position = ScreenInfo.SetScreenPositionInPorcentage(50, 50);
            }


            if (!fillWidth && !fillHeight)
                return;

            SpriteRenderer spriteR = GetComponent<SpriteRenderer>();
            if (spriteR == null)
                return;



            Vector3 originalSize = transform.localScale;
            // Scale is reset so sprite bounds are read at unit size; the old scale is kept for
            // axes that are not filled.
            transform.localScale = Vectors.One;

            //this two lines below are correct, contrary to what you think because of the rotation of sprite
            float spriteWorldHeight = spriteR.sprite.bounds.size.x;
            float spriteWorldWidth = spriteR.sprite.bounds.size.y;

            float cameraOrthographicHeight = (Camera.main.orthographicSize * 2.0f);
            // Visible world width: for an orthographic size of 5 on a 1920x1080 screen, height is
            // 10 and width is 10 / 1080 * 1920, about 17.78 units.
            float screenRatio = cameraOrthographicHeight / Screen.height * Screen.width;
            // Each filled axis gets the visible world extent divided by the sprite extent, which
            // makes the sprite span the screen on that axis.
            transform.localScale = new Vector3(fillWidth ? screenRatio / spriteWorldHeight : originalSize.x, fillHeight ? cameraOrthographicHeight / spriteWorldWidth : originalSize.y, 1.0f);



        }	


        /// <summary>
        /// With recalculateBounds the object is placed by the given pivot of its bounds; without
        /// it, the object's own position is set to the percentage point.
        /// </summary>
        public void FillScreenTrans(ScreenInfo.BoundPosition pivot, Bounds bounds, float xPos, float yPos, bool fillWidth, bool fillHeight, bool recalculateBounds)
        {
            //recenter to the choosen pivot
            if(recalculateBounds)
                transform.position = ScreenInfo.SetScreenPositionInPorcentage(xPos, yPos, bounds, pivot);
            else
                transform.position = ScreenInfo.SetScreenPositionInPorcentage(xPos, yPos);


            if (!fillWidth && !fillHeight)
                return;

            SpriteRenderer spriteR = GetComponent<SpriteRenderer>();
            if (spriteR == null)
                return;



            Vector3 originalSize = transform.localScale;
            transform.localScale = Vectors.One;

            //this two lines below are correct, contrary to what you think because of the rotation of sprite
            float spriteWorldHeight = spriteR.sprite.bounds.size.x;
            float spriteWorldWidth = spriteR.sprite.bounds.size.y;

            float cameraOrthographicHeight = (Camera.main.orthographicSize * 2.0f);
            float screenRatio = cameraOrthographicHeight / Screen.height * Screen.width;

            {
                // When only one axis is filled, the other axis gets the same factor, so the sprite
                // keeps its proportions instead of being stretched.
                if (fillHeight && fillWidth)
                {
                    transform.localScale = new Vector3(fillWidth ? screenRatio / spriteWorldHeight : originalSize.x, fillHeight ? cameraOrthographicHeight / spriteWorldWidth : originalSize.y, 1.0f);
                }
                else
                {
                    float finalWidth = screenRatio / spriteWorldHeight;
                    float finalHeight = cameraOrthographicHeight / spriteWorldWidth;
                    float xVal = fillWidth ? finalWidth : fillHeight ? finalHeight : originalSize.x;
                    float yVal = fillHeight ? finalHeight : fillWidth ? finalWidth : originalSize.y;
                    transform.localScale = new Vector3(xVal, yVal, 1.0f);
                }
            }

            if (recalculateBounds)
                transform.position = ScreenInfo.SetScreenPositionInPorcentage(xPos, yPos, spriteR.bounds, pivot);
           
        }
        #endregion
    }
}
