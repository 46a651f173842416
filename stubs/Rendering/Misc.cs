// Stand-in for the Unity engine's Animation, Light, GUIText, GUITexture and NetworkView, which this game's
// scripts only name as component types: written from those callers, not the engine's source.
namespace UnityEngine {
    public sealed class Animation : Behaviour { }
    public sealed class Light : Behaviour { }
    public sealed class GUIText : Behaviour { }
    public sealed class GUITexture : Behaviour { }
    public sealed class NetworkView : Behaviour { }
}
