/*
 * Sets the orthographic size of the camera once, when play starts, from the screen's aspect ratio.
 * It uses either one of two fixed sizes or a value blended between them.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class SetCameraSizeDependingOnScreenRatio : MonoBehaviour
{
    public bool usingSmallRatio = false;
    public float ortographicSizeBigRatio = 12;
    public float ortographicSizeSmallRatio = 12;

    public bool useIphoneXRatio = false;
    public float iphoneXRatio = 12;

    public bool lerpBetweenRatios = false;

    float ortographicSize;
    Camera cam;
    //-------------------

    private void Start()
    {
        // ExecuteInEditMode makes Start run in the editor too. This guard leaves the camera alone
        // there, so the size only changes at play time.
        if (Application.isPlaying == false)
        {
            return;
        }
        SetCameraSize();
    }

    void SetCameraSize()
    {
        if (cam == null)
            cam = GetComponent<Camera>();

        // The threshold is 1.55. A ratio of 1.33 counts as small and uses
        // ortographicSizeSmallRatio. A ratio of 1.78 counts as big.
        usingSmallRatio = ELLEDEX.Functions.ScreenInfo.GetAspectRatio() < 1.55f;

        // When blending is on, usingSmallRatio is still updated but has no effect on the size.
        if (lerpBetweenRatios) //lerp between ratio
        {
            ortographicSize = ELLEDEX.Functions.ScreenInfo.GetLerpedValueDependingOnRatio(ortographicSizeSmallRatio, ortographicSizeBigRatio);
        }
        else 
        {
            ortographicSize = usingSmallRatio? ortographicSizeSmallRatio : ortographicSizeBigRatio;
        }
        
        cam.orthographicSize = ortographicSize;
    }
}
