/*
 * Sizes a sprite so it covers a chosen percentage of the main camera's visible width and/or
 * height. Update runs UpdateScale once on its first frame, then again only when scaleX, scaleY,
 * xProportion or yProportion differ from the values it last stored. UpdateScale reads the aspect
 * ratio on every call and, when it is below 1.55, uses the smallRatio percentages instead of the
 * default ones. The Set and Get proportion methods let other code drive the same percentages.
 */
using UnityEngine;
using EvraLio.Functions;

[ExecuteInEditMode]
public class ScaleObjectInScreenSpace : MonoBehaviour
{
    //XScale
    public bool scaleX;
    [Range(0, 100)]
    public float xProportion = 50;
    //YScale
    public bool scaleY;
    [Range(0, 100)]
    public float yProportion = 50;

    //ProportionByRatio
    public bool useSmallRatioProportion;
    [Range(0, 100)]
    public float smallRatioXProportion = 50;
    [Range(0, 100)]
    public float smallRatioYProportion = 50;
    public bool setSmallProportionEqualToDefaultProportion;
    //Random Range
    public float plusMinusRange = 5;
    public bool useRandomRange;
    /// <summary>
    /// Snapshots that Update compares against to detect inspector or script edits.
    /// </summary>
    private float lastXProportion = 50;
    private float lastYProportion = 50;

    public bool useCustomSpriteRenderer;
    public SpriteRenderer customRenderer;

    public bool updateValuesInGame;

    bool lastXScale, lastYScale;
    bool firstUpdateDone = false;
    void OnEnable()
    {
        // This value is recomputed here and again in UpdateScale, so anything set in the inspector
        // is overwritten.
        useSmallRatioProportion = CCScreenInfo.GetAspectRatio() < 1.55;
        firstUpdateDone = false;
    }

    void Update()
    {
        //This is implemented this weird way to not get issues with OnEnable not being called by Unity when the script is already disabled in the editor (this fixed issue)
        if (!firstUpdateDone)
        {
            lastYProportion = yProportion;
            lastYScale = scaleY;

            lastXProportion = xProportion;
            lastXScale = scaleX;

            // Disabling here does not stop the rest of this frame, so the first UpdateScale below
            // still runs even when in-game updates are off.
            if (!updateValuesInGame)
                enabled = false;

            UpdateScale();
            firstUpdateDone = true;
        }

        if (!scaleX && !scaleY)
            return;

        //Update only if there is a change
        if (lastXScale != scaleX || lastYScale != scaleY || lastXProportion != xProportion || lastYProportion != yProportion)
        {
            UpdateScale();
            lastXScale = scaleX;
            lastXProportion = xProportion;
            lastYScale = scaleY;
            lastYProportion = yProportion;
        }
    }

    public void UpdateScale()
    {
        useSmallRatioProportion = CCScreenInfo.GetAspectRatio() < 1.55;

        SpriteRenderer spriteR = (useCustomSpriteRenderer && customRenderer != null) ? customRenderer : GetComponent<SpriteRenderer>();
        //If no sprite Renderer, end
        if (spriteR == null)
            return;


        //First we ignore any scale already on the object
        Vector3 startLocalScale = transform.localScale;
        // The scale is rebuilt from scratch, so any earlier localScale on the object is discarded.
        transform.localScale = Vector3.one;

        float objectXSize = spriteR.sprite.bounds.size.x;
        float objectYSize = spriteR.sprite.bounds.size.y;


        // Example: orthographicSize 5 gives a visible height of 10 units, and at 1920x1080 the
        // width is 10*1920/1080 ≈ 17.78; a sprite 2 units wide at 50 percent gets scaleRatioX 8.89
        // × 0.5 = 4.44, so it spans half the screen width.
        float mainOrthoSize = Camera.main.orthographicSize * 2;
        float width = mainOrthoSize * Screen.width / Screen.height;

        float scaleRatioX = width / objectXSize;
        float scaleRatioY = mainOrthoSize / objectYSize;
        float _xProportion = (useSmallRatioProportion) ? smallRatioXProportion : xProportion;
        float _yProportion = (useSmallRatioProportion) ? smallRatioYProportion : yProportion;

        if (useRandomRange)
        {
            // One random percentage is drawn and used for both axes; it is taken around the x
            // value when scaleX is on, otherwise around the y value.
            float rdmRange = (scaleX) ? Random.Range(_xProportion - plusMinusRange, _xProportion + plusMinusRange) : Random.Range(_yProportion - plusMinusRange, _yProportion + plusMinusRange);
            float enWidthRatioX = (scaleX) ? scaleRatioX * (rdmRange / 100f) : scaleRatioY * (rdmRange / 100f);
            float enWidthRatioY = (scaleY) ? scaleRatioY * (rdmRange / 100f) : enWidthRatioX;
            transform.localScale = new Vector3(enWidthRatioX, enWidthRatioY, 1);
        }
        else
        {
            //Update the size to fill the screen upto option percent
            float enWidthRatioX = (scaleX) ? scaleRatioX * (_xProportion / 100f) : scaleRatioY * (_yProportion / 100f);
            float enWidthRatioY = (scaleY) ? scaleRatioY * (_yProportion / 100f) : enWidthRatioX;
            transform.localScale = new Vector3(enWidthRatioX, enWidthRatioY, 1);
        }
    }

    /// <summary>
    /// Both the default and small-ratio values are written, so the change applies on either aspect
    /// ratio; Update only picks it up while the component is still enabled.
    /// </summary>
    public void SetXProportion(float value)
    {
        xProportion = value;
        smallRatioXProportion = value;
    }
    public void SetYProportion(float value)
    {
        yProportion = value;
        smallRatioYProportion = value;
    }
    /// <summary>
    /// Reflects the aspect mode found by the most recent OnEnable or UpdateScale.
    /// </summary>
    public float GetXProportion()
    {
        return (useSmallRatioProportion) ? smallRatioXProportion : xProportion;
    }
    public float GetYProportion()
    {
        return (useSmallRatioProportion) ? smallRatioYProportion : yProportion;
    }
}
