/*
 * Relates world positions to what the main camera shows. Calculate derives the view size and
 * world-space edges from Camera.main's orthographic size, its position and the screen's pixel
 * aspect. It stores them in public static fields that the bounds tests read. Those tests call
 * Calculate again by default, so passing false reuses whatever the last Calculate, FirstCalculate
 * or GetAspectRatio call left there. The percentage helpers instead go through WorldToScreenPoint
 * and ScreenToWorldPoint and express positions as 0 to 100 across the camera's pixel rect, so they
 * do not read the cached fields.
 */
using UnityEngine;
namespace EvraLio.Functions
{
    public static class CCScreenInfo
    {
        /// <summary>
        /// Chooses which part of an object's bounds should land on the requested screen point:
        /// center keeps the object's centre there, and the other values shift it inward by one
        /// extent.
        /// </summary>
        public enum BoundPosition
        {
            center,
            downCenter,
            topCenter,
            leftCenter,
            rightCenter,
        }
        /// <summary>
        /// width and height are the full view size in world units, and vertExtent and horzExtent
        /// are half of each.
        /// </summary>
        public static float width;
        public static float vertExtent;
        public static float horzExtent;

        public static float minX;
        public static float minY;
        public static float maxX;
        public static float maxY;
        public static float height = 0;

        /// <summary>
        /// Set by the first FirstCalculate call so that later calls return at once, and Calculate
        /// never clears it.
        /// </summary>
        private static bool m_firstCalculationDone;

        /// <summary>
        /// Example: orthographicSize 5 on a 1920 by 1080 screen with the camera at 0,0 gives height
        /// 10, width 17.78, horzExtent 8.89, minX -8.89, maxX 8.89, minY -5 and maxY 5.
        /// </summary>
        public static void Calculate()
        {
            height = Camera.main.orthographicSize * 2;
            // Multiplying by Screen.width before dividing keeps the expression in float, whereas
            // dividing the two ints first would truncate 1920/1080 to 1.
            width = height * Screen.width / Screen.height;
            vertExtent = Camera.main.orthographicSize;
            horzExtent = vertExtent * Screen.width / Screen.height;
            minX = Camera.main.transform.position.x - horzExtent;
            minY = Camera.main.transform.position.y - vertExtent;
            maxX = Camera.main.transform.position.x + horzExtent;
            maxY = Camera.main.transform.position.y + vertExtent;
        }

        /// <summary>
        /// Does the same work as Calculate, but only once while the flag stays set, so later
        /// resolution or camera changes are not seen through this call.
        /// </summary>
        public static void FirstCalculate()
        {
            if (m_firstCalculationDone)
                return;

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

        /// <summary>
        /// Overwrites the shared height and width as a side effect. The orthographic size cancels
        /// out, so the result is Screen.width over Screen.height, for example 1.78 at 1920 by 1080.
        /// </summary>
        public static float GetAspectRatio()
        {
            height = Camera.main.orthographicSize * 2;
            width = height * Screen.width / Screen.height;
            return width / height;
        }

        /// <summary>
        /// Returns true when any part of the box around the transform position overlaps the view.
        /// Only the extents are used, and the bounds centre is ignored. Example: an object 1 unit
        /// wide at x 9.3 with maxX 8.89 counts as inside, because 9.3 - 0.5 = 8.8 &lt; 8.89.
        /// </summary>
        public static bool IsInsideScreen(this Transform transform, Bounds bounds, bool recalculateScreen = true)
        {
            if (recalculateScreen)
                Calculate();

            return
                    transform.position.x + bounds.extents.x > minX &&
                    transform.position.x - bounds.extents.x < maxX &&
                    transform.position.y + bounds.extents.y > minY &&
                    transform.position.y - bounds.extents.y < maxY;
        }

        /// <summary>
        /// Returns true only once the object's left edge has passed the right screen edge, so it is
        /// fully off to the right.
        /// </summary>
        public static bool OutsideScreenForward(this Transform transform, Bounds bounds, bool recalculateScreen = true)
        {
            if (recalculateScreen)
                Calculate();
            return transform.position.x - bounds.extents.x > maxX;
        }

        public static bool OutsideScreenBackwards(this Transform transform, Bounds bounds, bool recalculateScreen = true)
        {
            if (recalculateScreen)
                Calculate();
            return transform.position.x + bounds.extents.x < minX;
        }

        /// <summary>
        /// Falling fully below the bottom edge always counts. Otherwise forward picks the
        /// right-edge test and false picks the left-edge test. The top edge is never checked.
        /// </summary>
        public static bool OutsideScreenFromOneSide(this Transform transform, Bounds bounds, bool forward, bool recalculateScreen = true)
        {
            if (recalculateScreen)
                Calculate();

            if (transform.position.y + bounds.extents.y < minY)
            {
                return true;
            }

            if (forward)
                return transform.position.x - bounds.extents.x > maxX;
            else
                return transform.position.x + bounds.extents.x < minX;
        }

        //returns percentage for x where 0 is screen left side and 100 is screen right side
        public static float GetVectorXScreenPositionInPorcentage(Vector3 vector, bool roundToInt = false)
        {
            float screenXPos = Camera.main.WorldToScreenPoint(vector).x;
            float percentage = ELLEDEX.Functions.Math.TransformValueInNewRange(screenXPos, 0, Camera.main.pixelWidth, 0, 100);

            if (roundToInt)
                percentage = Mathf.Round(percentage);

            return percentage;
        }

        //returns percentage for x where 0 is screen left side and 100 is screen right side
        public static float GetXScreenPositionInPorcentage(this Transform transform, bool roundToInt = false)
        {
            float screenXPos = Camera.main.WorldToScreenPoint(transform.position).x;
            float percentage = ELLEDEX.Functions.Math.TransformValueInNewRange(screenXPos, 0, Camera.main.pixelWidth, 0, 100);

            if (roundToInt)
                percentage = Mathf.Round(percentage);

            return percentage;
        }

        //returns percentage for x where 0 is screen left side and 100 is screen right side
        public static float GetXScreenPositionInPorcentage(this Vector3 vector3, bool roundToInt = false)
        {
            float screenXPos = Camera.main.WorldToScreenPoint(vector3).x;
            float percentage = ELLEDEX.Functions.Math.TransformValueInNewRange(screenXPos, 0, Camera.main.pixelWidth, 0, 100);

            if (roundToInt)
                percentage = Mathf.Round(percentage);

            return percentage;
        }

        /// <summary>
        /// y runs from 0 at the bottom to 100 at the top of the camera's pixel rect, and the
        /// returned z is always 0.
        /// </summary>
        public static Vector3 GetScreenPositionInPorcentage(this Transform transform, bool roundToInt = false)
        {
            Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
            Vector3 percentage = new Vector3(ELLEDEX.Functions.Math.TransformValueInNewRange(screenPos.x, 0, Camera.main.pixelWidth, 0, 100)
                , ELLEDEX.Functions.Math.TransformValueInNewRange(screenPos.y, 0, Camera.main.pixelHeight, 0, 100)
                , 0);

            if (roundToInt)
            {
                percentage.x = Mathf.Round(percentage.x);
                percentage.y = Mathf.Round(percentage.y);
            }

            return percentage;
        }

        public static Vector3 GetScreenPositionInPorcentage(this Vector3 vector, bool inWorldSpace = true, bool roundToInt = false)
        {
            // With inWorldSpace false, the vector is taken as a pixel position already, such as a
            // touch point, and only the remap is applied.
            Vector3 screenPos = inWorldSpace ? Camera.main.WorldToScreenPoint(vector) : vector;

            Vector3 percentage = new Vector3(ELLEDEX.Functions.Math.TransformValueInNewRange(screenPos.x, 0, Camera.main.pixelWidth, 0, 100)
                , ELLEDEX.Functions.Math.TransformValueInNewRange(screenPos.y, 0, Camera.main.pixelHeight, 0, 100)
                , 0);

            if (roundToInt)
            {
                percentage.x = Mathf.Round(percentage.x);
                percentage.y = Mathf.Round(percentage.y);
            }

            return percentage;
        }

        //You do not need to specify z, take care if using z in orthographic camera, has to be specified zWorld for it to take effect
        //pivot pos in ScreenPos
        public static Vector3 SetScreenPositionInPorcentage(float xPos, float yPos, float zWorldPos = 0)
        {
            Vector3 screen = new Vector3(ELLEDEX.Functions.Math.TransformValueInNewRange(xPos, 0, 100, 0, Camera.main.pixelWidth)
                , ELLEDEX.Functions.Math.TransformValueInNewRange(yPos, 0, 100, 0, Camera.main.pixelHeight)
                , 0);

            // ScreenToWorldPoint with a screen z of 0 yields the camera's own z, so z is replaced
            // by zWorldPos to put the point on the intended plane.
            Vector3 world = Camera.main.ScreenToWorldPoint(screen);
            world.z = zWorldPos;

            return world;
        }

        public static Vector3 SetScreenPositionInPorcentage(float xPos, float yPos, Bounds bounds, BoundPosition pivot, float zWorldPos = 0)
        {
            Vector3 screen = new Vector3(ELLEDEX.Functions.Math.TransformValueInNewRange(xPos, 0, 100, 0, Camera.main.pixelWidth)
                , ELLEDEX.Functions.Math.TransformValueInNewRange(yPos, 0, 100, 0, Camera.main.pixelHeight)
                , 0);
            Vector3 world = Camera.main.ScreenToWorldPoint(screen);
            world.z = zWorldPos;

            // Example for downCenter with extents.y 0.5: a point at world y -4 becomes -3.5, so an
            // object centred there has its bottom at -4.
            switch (pivot)
            {
                case BoundPosition.center:
                    break;
                case BoundPosition.downCenter:
                    world.y += bounds.extents.y;
                    break;
                case BoundPosition.topCenter:
                    world.y -= bounds.extents.y;
                    break;
                case BoundPosition.leftCenter:
                    world.x += bounds.extents.x;
                    break;
                case BoundPosition.rightCenter:
                    world.x -= bounds.extents.x;
                    break;
                default:
                    break;
            }

            return world;
        }
    }
}
