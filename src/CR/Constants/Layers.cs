using System.Linq;

namespace CR.Constants
{
    /// <summary>
    /// The 2D layer collision matrix that SaveLayerCollisionMatrix applies: one mask per layer,
    /// every layer colliding with every other.
    /// </summary>
    public static class Layers
    {
        public static readonly int[] LayerCollisionMasks = Enumerable.Repeat(-1, 32).ToArray();
    }
}
