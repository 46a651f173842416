/*
 * Tells whether a handler is already among the subscribers of a multicast delegate, so a caller
 * can check before subscribing. There is one overload for each Action arity from zero to four
 * parameters, and all share the same body.
 */
namespace SVGImporter.Utils {
    using System;

    public static class SVGDeleagate {

        public static bool IsRegistered(Delegate source, Action compare) {
            // A null source has no subscribers, and a null handler is never reported as
            // registered.
            if (source == null || compare == null) {
                return false;
            }
            // Each single subscriber is compared by delegate equality, which needs the same target
            // object and method. The same method bound to another object does not match.
            var l = source.GetInvocationList();
            if (l == null || l.Length == 0) {
                return false;
            }
            for (int i = 0; i < l.Length; i++) {
                // Returns on the first match, so a handler subscribed several times still gives
                // true.
                if (compare.Equals(l[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Delegate equality also needs the same delegate type, so an Action&lt;T&gt; never matches
        /// a subscriber of a custom delegate type, even one with the same signature.
        /// </summary>
        public static bool IsRegistered<T>(Delegate source, Action<T> compare) {
            if (source == null || compare == null) {
                return false;
            }
            var l = source.GetInvocationList();
            if (l == null || l.Length == 0) {
                return false;
            }
            for (int i = 0; i < l.Length; i++) {
                if (compare.Equals(l[i])) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsRegistered<T1, T2>(Delegate source, Action<T1, T2> compare) {
            if (source == null || compare == null) {
                return false;
            }
            var l = source.GetInvocationList();
            if (l == null || l.Length == 0) {
                return false;
            }
            for (int i = 0; i < l.Length; i++) {
                if (compare.Equals(l[i])) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsRegistered<T1, T2, T3>(Delegate source, Action<T1, T2, T3> compare) {
            if (source == null || compare == null) {
                return false;
            }
            var l = source.GetInvocationList();
            if (l == null || l.Length == 0) {
                return false;
            }
            for (int i = 0; i < l.Length; i++) {
                if (compare.Equals(l[i])) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsRegistered<T1, T2, T3, T4>(Delegate source, Action<T1, T2, T3, T4> compare) {
            if (source == null || compare == null) {
                return false;
            }
            var l = source.GetInvocationList();
            if (l == null || l.Length == 0) {
                return false;
            }
            for (int i = 0; i < l.Length; i++) {
                if (compare.Equals(l[i])) {
                    return true;
                }
            }
            return false;
        }
    }
}
