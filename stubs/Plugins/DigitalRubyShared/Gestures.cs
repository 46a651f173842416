// Stand-in for Fingers gestures (DigitalRubyShared): the recognizer types this game's scripts name or derive from,
// as plain state holders. Written from what the scripts call, not the library's source.
namespace DigitalRubyShared {
    public struct GestureTouch { }

    public class GestureRecognizer { }

    public class LongPressGestureRecognizer : GestureRecognizer {
        public float MinimumDurationSeconds { get; set; } = 0.6f;
        public float ThresholdUnits { get; set; } = 0.35f;
    }
}
