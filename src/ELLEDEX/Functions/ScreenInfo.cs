/*
 * Holds the main camera's visible world area in static fields. Calculate and FirstCalculate fill
 * them and the screen-edge tests read them. The edge tests recalculate by default; passing
 * recalculateScreen false makes them use whatever the last Calculate or FirstCalculate left
 * behind. Separately, it converts positions between world space and percent-of-screen coordinates,
 * estimates the physical screen diagonal and maps the current aspect ratio onto a value range.
 */
using UnityEngine;

namespace ELLEDEX.Functions
{
    public static class ScreenInfo
    {
        /// <summary>
        /// Full visible world height, twice orthographicSize; width is that height times the pixel
        /// aspect ratio.
        /// </summary>
        public static float height = 0;
        public static float width;

        /// <summary>
        /// Half sizes of the view: vertExtent equals orthographicSize, and horzExtent scales it by
        /// Screen.width / Screen.height.
        /// </summary>
        public static float vertExtent;
        public static float horzExtent;

        /// <summary>
        /// World-space view edges, the camera position plus or minus the extents; they stay 0 until
        /// a calculation runs.
        /// </summary>
        public static float minX;
        public static float minY;
        public static float maxX;
        public static float maxY;


        public enum BoundPosition { center, downCenter, topCenter, leftCenter, rightCenter };

        public const float kRatioChangeSizeValue = 1.55f;
        /// <summary>
        /// Wide and narrow ends of the aspect-ratio range used by GetLerpedValueDependingOnRatio
        /// and the camera gizmo drawer.
        /// </summary>
        public const float kBigRatioReferenceSize = 1.777777f;
        public const float kSmallRatioReferenceSize = 1.33333f;


        static bool m_firstCalculationDone = false;

        public static float DeviceDiagonalSizeInInches()
        {
            float dpi = Screen.dpi;
            // Screen.dpi is 0 when the platform cannot report it, and using 1 then turns the
            // result into the pixel diagonal: 1920 by 1080 gives about 2203. At 400 dpi the same
            // screen is 4.8 by 2.7 inches with a diagonal of about 5.51.
            if (dpi == 0)
            {
                dpi = 1;
            }
            float screenWidth = Screen.width / dpi;
            float screenHeight = Screen.height / dpi;
            float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

            return diagonalInches;
        }

        public static bool IsTablet()
        {
            //minimum number of inches the length of the screen diagonal needs to be for it to be considered a tablet
            float minimumTabletSize = 6.5f;

            // Strictly greater than 6.5 inches, so the 5.51-inch example is not a tablet.
            return DeviceDiagonalSizeInInches() > minimumTabletSize;
        }

        /// <summary>
        /// Recomputes every shared field from the current camera size, position and screen size.
        /// With orthographicSize 5 at 1920 by 1080 and the camera at the origin, height is 10 and
        /// width 17.78, and the view runs from -8.89 to 8.89 in x and -5 to 5 in y.
        /// </summary>
        public static void Calculate()
        {
            height = Camera.main.orthographicSize * 2;

            width = height * Screen.width / Screen.height;

            vertExtent = Camera.main.orthographicSize;
            horzExtent = vertExtent * Screen.width / Screen.height;

            minX = Camera.main.transform.position.x - horzExtent;
            minY = Camera.main.transform.position.y - vertExtent;

            maxX = Camera.main.transform.position.x + horzExtent;
            maxY = Camera.main.transform.position.y + vertExtent;
        }

        /// <summary>
        /// Same math as Calculate, but only on the first call; later calls leave the fields as they
        /// are even if the camera or screen has changed.
        /// </summary>
        public static void FirstCalculate()
        {
            if (m_firstCalculationDone)
            {
                return;
            }
            m_firstCalculationDone = true;
            height = Camera.main.orthographicSize * 2;

            width = height * Screen.width / Screen.height;

            vertExtent = Camera.main.orthographicSize;
            horzExtent = vertExtent * Screen.width / Screen.height;

            minX = Camera.main.transform.position.x - horzExtent;
            minY = Camera.main.transform.position.y - vertExtent;

            maxX = Camera.main.transform.position.x + horzExtent;
            maxY = Camera.main.transform.position.y + vertExtent;
        }

        public static float GetAspectRatio()
        {
            // Without a main camera a fixed 1.77777777 is returned and no field is touched.
            if (Camera.main == null)
            {
                return 1.77777777f;
            }
            // Also overwrites the shared height and width while the extents and edges keep their
            // earlier values; the result reduces to Screen.width / Screen.height.
            height = Camera.main.orthographicSize * 2;
            width = height * Screen.width / Screen.height;

            return width / height;
        }

        public static float GetLerpedValueDependingOnRatio(float minValue, float maxValue)
        {
            // Linear and unclamped: the narrow reference ratio gives minValue and the wide one
            // maxValue. With 0 and 10, an aspect of 1.5555 gives about 5, and 2.0 gives about 15.
            return Math.TransformValueInNewRange(GetAspectRatio(), kSmallRatioReferenceSize, kBigRatioReferenceSize, minValue, maxValue);
        }


        public static bool IsInsideScreen(this Transform transform, Bounds bounds, bool recalculateScreen = true)
        {
            if (recalculateScreen)
            {
                Calculate();
            }

            // Overlap test against the view rectangle, using the transform position as the box
            // center and the bounds extents as its half size. Comparisons are strict, so a box
            // whose edge only touches the view edge counts as outside.
            return transform.position.x + bounds.extents.x > ScreenInfo.minX && transform.position.x - bounds.extents.x < ScreenInfo.maxX &&
                transform.position.y + bounds.extents.y > ScreenInfo.minY && transform.position.y - bounds.extents.y < ScreenInfo.maxY;
        }

        public static bool OutsideScreenForward(this Transform transform, Bounds bounds, bool recalculateScreen = true)
        {
            if (recalculateScreen)
            {
                Calculate();
            }

            // True only once the box's left edge has passed the right view edge, so the object is
            // fully off to the right.
            return transform.position.x - bounds.extents.x > ScreenInfo.maxX;
        }

        public static bool OutsideScreenBackwards(this Transform transform, Bounds bounds, bool recalculateScreen = true)
        {
            if (recalculateScreen)
            {
                Calculate();
            }

            return transform.position.x + bounds.extents.x < ScreenInfo.minX;
        }

        public static bool OutsideScreenFromOneSide(this Transform transform, Bounds bounds, bool forward, bool recalculateScreen = true)
        {
            if (recalculateScreen)
            {
                Calculate();
            }

            // Being fully below the bottom edge counts as outside whichever direction is given;
            // the top edge is never tested.
            if (transform.position.y + bounds.extents.y < ScreenInfo.minY)
            {
                return true;
            }

            if (forward)
            {
                return transform.position.x - bounds.extents.x > ScreenInfo.maxX;
            }
            return transform.position.x + bounds.extents.x < ScreenInfo.minX;
        }



        public static float GetVectorXScreenPositionInPorcentage(Vector3 vector, bool roundToInt = false)
        {
            float pxScreenPos = Camera.main.WorldToScreenPoint(vector).x;
            // Maps pixel x from 0..pixelWidth onto 0..100 without clamping, so off-screen points
            // give values below 0 or above 100; on a camera 1920 pixels wide, x 480 gives 25.
            float screenWidthPorcentage = Math.TransformValueInNewRange(pxScreenPos, 0, Camera.main.pixelWidth, 0, 100);
            if (roundToInt)
            {
                // Mathf.Round sends halves to the nearest even number, so 12.5 becomes 12.
                screenWidthPorcentage = Mathf.Round(screenWidthPorcentage);
            }
            return screenWidthPorcentage;
        }
        public static float GetXScreenPositionInPorcentage(this Transform transform, bool roundToInt = false)
        {
            float pxScreenPos = Camera.main.WorldToScreenPoint(transform.position).x;
            float screenWidthPorcentage = Math.TransformValueInNewRange(pxScreenPos, 0, Camera.main.pixelWidth, 0, 100);
            if (roundToInt)
            {
                screenWidthPorcentage = Mathf.Round(screenWidthPorcentage);
            }
            return screenWidthPorcentage;
        }

        public static float GetXScreenPositionInPorcentage(this Vector3 vector3, bool roundToInt = false)
        {
            float pxScreenPos = Camera.main.WorldToScreenPoint(vector3).x;
            float screenWidthPorcentage = Math.TransformValueInNewRange(pxScreenPos, 0, Camera.main.pixelWidth, 0, 100);
            if (roundToInt)
            {
                screenWidthPorcentage = Mathf.Round(screenWidthPorcentage);
            }
            return screenWidthPorcentage;
        }

        public static Vector3 GetScreenPositionInPorcentage(this Transform transform, bool roundToInt = false)
        {
            Vector3 pixelPos = Camera.main.WorldToScreenPoint(transform.position);
            // Both axes are mapped to 0..100 of the camera's pixel size; screen depth is dropped
            // and z is always 0.
            Vector3 porcentagePosition = new Vector3(Math.TransformValueInNewRange(pixelPos.x, 0, Camera.main.pixelWidth, 0, 100),
                                                    Math.TransformValueInNewRange(pixelPos.y, 0, Camera.main.pixelHeight, 0, 100),
                                                    0);

            if (roundToInt)
            {
                porcentagePosition.x = Mathf.Round(porcentagePosition.x);
                porcentagePosition.y = Mathf.Round(porcentagePosition.y);
            }

            return porcentagePosition;
        }

        public static Vector3 GetScreenPositionInPorcentage(this Vector3 vector, bool inWorldSpace = true, bool roundToInt = false)
        {
            Vector3 pixelPos = inWorldSpace ? Camera.main.WorldToScreenPoint(vector) : vector;
            Vector3 porcentagePosition = new Vector3(Math.TransformValueInNewRange(pixelPos.x, 0, Camera.main.pixelWidth, 0, 100),
                                                    Math.TransformValueInNewRange(pixelPos.y, 0, Camera.main.pixelHeight, 0, 100),
                                                    0);

            if (roundToInt)
            {
                porcentagePosition.x = Mathf.Round(porcentagePosition.x);
                porcentagePosition.y = Mathf.Round(porcentagePosition.y);
            }

            return porcentagePosition;
        }

        public static Vector3 SetScreenPositionInPorcentage(float xPos, float yPos, float zWorldPos = 0f)
        {
            // Inverse of the percentage mapping: 50, 50 on a 1920 by 1080 camera becomes pixel
            // 960, 540 before conversion to world space.
            Vector3 screenPixelPos = new Vector3(Math.TransformValueInNewRange(xPos, 0, 100, 0, Camera.main.pixelWidth),
                                                 Math.TransformValueInNewRange(yPos, 0, 100, 0, Camera.main.pixelHeight),
                                                 0);
            // The screen point is passed with depth 0, and the world z that comes back is replaced
            // by zWorldPos.
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPixelPos);
            worldPos.z = zWorldPos;

            return worldPos;
        }

        public static Vector3 SetScreenPositionInPorcentage(float xPos, float yPos, Bounds bounds, ScreenInfo.BoundPosition pivot, float zWorldPos = 0f)
        {
            Vector3 screenPixelPos = new Vector3(Math.TransformValueInNewRange(xPos, 0, 100, 0, Camera.main.pixelWidth),
                                                 Math.TransformValueInNewRange(yPos, 0, 100, 0, Camera.main.pixelHeight),
                                                 0);
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPixelPos);
            worldPos.z = zWorldPos;
            // The pivot shifts the returned center so that the chosen side of the bounds sits on
            // the requested point instead of the center. With downCenter, extents.y 1 and yPos 0,
            // the center lands one unit above the bottom edge, so the object's bottom rests on it.
            switch (pivot)
            {
                case ScreenInfo.BoundPosition.center:
                    break;
                case ScreenInfo.BoundPosition.downCenter:

                    worldPos.y += bounds.extents.y;
                    break;
                case ScreenInfo.BoundPosition.topCenter:
                    worldPos.y -= bounds.extents.y;
                    break;
                case ScreenInfo.BoundPosition.leftCenter:
                    worldPos.x += bounds.extents.x;
                    break;
                case ScreenInfo.BoundPosition.rightCenter:
                    worldPos.x -= bounds.extents.x;
                    break;
                default:
                    break;
            }

            return worldPos;
        }
    }
}
