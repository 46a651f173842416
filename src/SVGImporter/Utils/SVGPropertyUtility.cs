/*
 * Assign-if-changed helpers: each writes newValue through the ref only when it differs and returns
 * whether anything changed.
 */
namespace SVGImporter.Utils {
    using UnityEngine;

    public static class SVGPropertyUtility {

        public static bool SetColor(ref Color currentValue, Color newValue) {
            // The four channels are compared exactly, with no tolerance.
            if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a) {
                return false;
            }

            currentValue = newValue;
            return true;
        }

        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct {
            if (currentValue.Equals(newValue)) {
                return false;
            }

            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class {
            // Two nulls count as unchanged, and a null paired with a non-null always counts as a
            // change. Equals is only called on a non-null current value.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) {
                return false;
            }

            currentValue = newValue;
            return true;
        }
    }
}
