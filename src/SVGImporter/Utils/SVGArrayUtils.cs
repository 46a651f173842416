/*
 * Fills a new array with one value; for reference types every slot holds the same object.
 */
namespace SVGImporter.Utils {
    public class SVGArrayUtils {

        public static T[] CreatePreinitializedArray<T>(T value, int length) {
            var ret = new T[length];
            for (int i = 0; i < length; i++) {
                ret[i] = value;
            }
            return ret;
        }
    }
}
