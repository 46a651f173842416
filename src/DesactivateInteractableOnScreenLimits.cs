/*
 * Decides whether a touch falls outside a horizontal band of the screen. Only a screen x strictly
 * between minXPos and maxXPos counts as inside, so with 30 and 70 a touch at 50 gives false and
 * one at exactly 30 gives true.
 */
using UnityEngine;
using EvraLio.Functions;

public class DesactivateInteractableOnScreenLimits : MonoBehaviour
{
    bool isOutsideScope;

    [Range(0, 100)]
    public float minXPos = 30;

    [Range(0, 100)]
    public float maxXPos = 70;

    public bool IsOutsideScope(Vector3 touchPos)
    {
        float posInPercentage = CCScreenInfo.GetXScreenPositionInPorcentage(touchPos);
        isOutsideScope = !(posInPercentage < maxXPos && posInPercentage > minXPos);

        DebugManager.Log("Interactable Touched is in screen scope: " + !isOutsideScope);
        
        return isOutsideScope;
    }
}
