// Stand-in for the Zippy Terrain 2D asset: written from what this game's scripts call, not the asset's source.
// The ground shape comes from the scene's colliders; CreateGround only records that it was asked for.
using UnityEngine;

public class ZippyTerrain2D : MonoBehaviour {
    public int groundCreations;

    public void CreateGround() {
        groundCreations++;
    }
}
