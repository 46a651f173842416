/*
 * Sets the RectTransform's anchoredPosition and sizeDelta from one of three inspector pairs chosen
 * by the screen aspect ratio: 2.0 or more uses the iPhone X pair, above 1.55 the big pair, and
 * anything else the small pair. With lerpBetweenValues set, ratios under 2.0 instead take values
 * from Math.TransformValueInNewRange between the small and big pairs. The values are applied on
 * Start and whenever update is ticked.
 */
using UnityEngine;
using ELLEDEX.Constants;
using ELLEDEX.Functions;

/// <summary>
/// Change la position et la taille de l'objet Rect Transform selon le ratio de l'écran sélectionné.
/// </summary>
[ExecuteInEditMode]
public class SetRectTransformSizeDependingOnScreenRatio : MonoBehaviour
{
     #region Public properties [Editor]

    public bool update = false;
    public bool lerpBetweenValues = false;

    [Header("Big Ratio")]
    [SerializeField]
    private Vector2 m_bigRatioPosition = Vector2.zero;
    [SerializeField]
    private Vector2 m_bigRatioSize = Vector2.zero;

    [Header("Small Ratio")]
    [SerializeField]
    private Vector2 m_smallRatioPosition = Vector2.zero;
    [SerializeField]
    private Vector2 m_smallRatioSize = Vector2.zero;

    [Header("iPhone X Ratio")]
    [SerializeField]
    private Vector2 m_iphoneXRatioPosition = Vector2.zero;
    [SerializeField]
    private Vector2 m_iphoneXRatioSize = Vector2.zero;

    #endregion

    void Start()
    {
        UpdateSize();
    }

    void Update()
    {
        // In play mode the flag clears after one run; in edit mode it stays set, so the layout is
        // reapplied on every editor Update.
        if(update)
        {
            UpdateSize();
            if (Application.isPlaying)
                update = false;
        }
    }

	Vector2 lerpValue = new Vector2();

    public void UpdateSize()
    {
        RectTransform transform = GetComponent<RectTransform>();
        //We check if the ratio is the one of iPhone X
        if (ScreenInfo.GetAspectRatio() >= 2.0f)
        {
            transform.anchoredPosition = m_iphoneXRatioPosition;
            transform.sizeDelta = m_iphoneXRatioSize;
        }
        else
        {
            //We choose between big or small ratio (the limit is arbitrated at 1.55 )
            bool bigRatio = ScreenInfo.GetAspectRatio() > 1.55f;
            
            if(lerpBetweenValues)
            {
                float ratioError = ScreenInfo.GetAspectRatio();
                // For each axis, the aspect ratio, the bounds 1.33333 and 1.777777, and the
                // matching small and big components are passed to the same call.
                float ratioX = Math.TransformValueInNewRange(ratioError, 1.33333f, 1.777777f, m_smallRatioPosition.x, m_bigRatioPosition.x);
                float ratioY = Math.TransformValueInNewRange(ratioError, 1.33333f, 1.777777f, m_smallRatioPosition.y, m_bigRatioPosition.y);

                lerpValue.x = ratioX;
                lerpValue.y = ratioY;
                transform.anchoredPosition = lerpValue;
                ratioX = Math.TransformValueInNewRange(ratioError, 1.33333f, 1.777777f, m_smallRatioSize.x, m_bigRatioSize.x);
                ratioY = Math.TransformValueInNewRange(ratioError, 1.33333f, 1.777777f, m_smallRatioSize.y, m_bigRatioSize.y);

                lerpValue.x = ratioX;
                lerpValue.y = ratioY;
                transform.sizeDelta = lerpValue;
            }
            else
            {

                transform.anchoredPosition = bigRatio ? m_bigRatioPosition : m_smallRatioPosition;
                transform.sizeDelta = bigRatio ? m_bigRatioSize : m_smallRatioSize;
            }
        }
    }
}
