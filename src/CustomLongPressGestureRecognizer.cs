/*
 * Long-press recognizer whose minimum hold time comes from the constructor and whose movement
 * threshold is fixed at 0.35.
 */
using UnityEngine;
using DigitalRubyShared;

public class CustomLongPressGestureRecognizer : LongPressGestureRecognizer
{
    public CustomLongPressGestureRecognizer(float time) : base()
    {
        MinimumDurationSeconds = time;
        ThresholdUnits = 0.35f;
    }
}
