/*
 * Sets the BoxCollider2D size to one of two inspector values, depending on whether the screen
 * aspect ratio is below 1.55. OnEnable caches the collider and refreshes the screen info. The
 * first Update applies the size and then disables the component, so the size is set once each time
 * it is enabled.
 */
using EvraLio.Functions;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
[ExecuteInEditMode]
public class SetColliderSizeDependingOnRatio : MonoBehaviour
{
    public Vector2 smallRatioSize;
    public Vector2 bigRatioSize;
    BoxCollider2D bc;
    bool firstUpdateDone = false;
    bool useSmallRatioProportion;

    // Use this for initialization
    void OnEnable()
    {
        firstUpdateDone = false;
        bc = GetComponent<BoxCollider2D>();
        CCScreenInfo.Calculate();
        useSmallRatioProportion = CCScreenInfo.GetAspectRatio() < 1.55;
    }

    void Update()
    {
        //This is implemented this weird way to not get issues with OnEnable not being called by Unity when the script is already disabled in the editor (this fixed issue)
        if (!firstUpdateDone)
        {
            useSmallRatioProportion = CCScreenInfo.GetAspectRatio() < 1.55;

            bc.size = (useSmallRatioProportion ? smallRatioSize : bigRatioSize);
            firstUpdateDone = false;
            enabled = false;
        }
    }
}
