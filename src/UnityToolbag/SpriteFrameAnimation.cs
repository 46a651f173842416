/*
 * Asset holding an ordered sprite array, a loop flag and a frame duration defaulting to 15, plus
 * an enum choosing when playback resets.
 */
using UnityEngine;

namespace UnityToolbag
{
    [CreateAssetMenu(order = 1000)]
    public class SpriteFrameAnimation : ScriptableObject
    {
        public bool loop;
        public float frameDuration = 15f;
        public UnityEngine.Sprite[] frames = new Sprite[0];
    }

    public enum SpriteFrameAnimationResetOption
    {
        DontReset,
        ResetIfNew,
        ResetAlways
    }
}
