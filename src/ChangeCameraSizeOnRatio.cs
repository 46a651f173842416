/*
 * Sets this camera's orthographic size on Awake, in the editor too, from the screen aspect. An
 * aspect above 1.55, such as 16:9 at 1.78, uses bigRatioSize. Otherwise smallRatioSize is used, or
 * specialGrueSize when that option is on and the saved carID is 3.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class ChangeCameraSizeOnRatio : MonoBehaviour
{
    public float bigRatioSize = 7.7f;
    public float smallRatioSize = 10f;

    //if smaller than 16:9 or similar
    public bool useGrueSpecialSize = true;
    public float specialGrueSize = 9f;

    private void Awake()
    {
        bool bigger = EvraLio.Functions.CCScreenInfo.GetAspectRatio() > 1.55f;

        if (!bigger && useGrueSpecialSize && Singleton<SaveParams>.Instance != null && Singleton<SaveParams>.Instance.carID == 3)
        {
            GetComponent<Camera>().orthographicSize = specialGrueSize;
        }
        else
        {
            GetComponent<Camera>().orthographicSize = bigger ? bigRatioSize:smallRatioSize;
        }
    }
}
