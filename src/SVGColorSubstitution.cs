/*
 * Hands an array of original-to-new color pairs to the required SVGRenderer. It does this at Start
 * when changeColorsAtStart is set, and again whenever UpdateColors is called; ResetColors passes
 * null instead of the pairs.
 */
using UnityEngine;

using SVGImporter;

[RequireComponent(typeof(SVGRenderer))]
public class SVGColorSubstitution : MonoBehaviour
{
    SVGRenderer rend;

    public bool changeColorsAtStart = true;

    public TwoColors[] ColorsToChange;

    [System.Serializable]
    public struct TwoColors
    {
        public Color32 originalColor;
        public Color32 newColor;
    }

    void Start()
    {
        rend = GetComponent<SVGRenderer>();
        if (changeColorsAtStart)
            UpdateColors();
    }

    void Update()
    {

    }

    public void UpdateColors()
    {
        // The renderer is looked up again if UpdateColors runs before Start has cached it.
        if (rend == null)
            rend = GetComponent<SVGRenderer>();

        if (rend)
        {
            rend.SetColorSubstitution(ColorsToChange);
        }
    }

    void ResetColors()
    {
        if (rend == null)
            rend = GetComponent<SVGRenderer>();

        if (rend)
        {
            rend.SetColorSubstitution(null);
        }
    }
}
