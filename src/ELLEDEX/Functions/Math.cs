using UnityEngine;

namespace ELLEDEX.Functions
{
    public static class Math
    {
        /// <summary>
        /// Linear remap, e.g. 5 in [0, 10] to [0, 100] gives 50. Values outside the old range
        /// extrapolate, and old_min == old_max divides by zero.
        /// </summary>
        public static float TransformValueInNewRange(float old_value, float old_min, float old_max, float new_min, float new_max)
        {
            return (old_value - old_min) / (old_max - old_min) * (new_max - new_min) + new_min;
        }

        /// <summary>
        /// Maps minValue to 0 and maxValue to 1; without clampValues, inputs outside the range give
        /// results below 0 or above 1.
        /// </summary>
        public static float NormalizeRange(float valueInrange, float minValue, float maxValue, bool clampValues = false)
        {
            float result = (valueInrange - minValue) / (maxValue - minValue);
            return clampValues ? Mathf.Clamp(result, 0, 1) : result;
        }

        public static float ClampAngle(float angle, float min, float max)
        {
            // if the angle is in an excluded range - normalize it, because we want to make sure
            // we clamp it correctly (i.e. don't clamp a value that should be valid by clamping it to an invalid value)
            if (angle < 90 || angle > 270)
            {
                // Shifts angles above 180 into negative degrees so a range crossing 0 (e.g. min
                // 300, max 60 becomes -60..60) clamps as one span.
                if (angle > 180) angle -= 360;
                if (max > 180) max -= 360;
                if (min > 180) min -= 360;
            }

            angle = Mathf.Clamp(angle, min, max);
            // Brings a negative clamp result back to 0..360, e.g. -30 becomes 330.
            if (angle < 0) angle += 360;

            return angle;
        }
    }
}
