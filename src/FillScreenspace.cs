/*
 * Makes a UI RectTransform or a sprite cover the screen. For a RectTransform it sets the size to
 * the screen's pixel size. For a sprite it scales it from the orthographic camera's view and
 * places it at a screen-percentage position around a pivot. Update does this work once and then
 * disables the component. When the application is not playing, it repeats the fill after
 * disabling, and for a RectTransform that repeat happens even if fillScreenAtStart is off.
 */
using UnityEngine;
using EvraLio.Functions;

[ExecuteInEditMode]
public class FillScreenspace : MonoBehaviour
{
	public bool useDifferentsDependingOnRatio;
    public bool fillScreenAtStart = true;
    public bool recenter = true;
    public bool scaleWidth = true;
    public bool scaleHeight = true;
	public bool scaleWidthSmallRatio = true;
	public bool scaleHeightSmallRatio = true;
    public CCScreenInfo.BoundPosition pivot;
    public float xPosInPorcentage;
    public float yPosInPorcentage;
	RectTransform rectTransform = null;

	void OnEnable()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	void Update()
	{
		float ratio = CCScreenInfo.GetAspectRatio();
		// A ratio under 1.55 counts as small, so 1.33 is small and 1.78 is not. The small-ratio
		// flags replace the normal ones only when useDifferentsDependingOnRatio is set.
		bool smallRatio = ratio < 1.55f;

		bool useWidth = smallRatio && useDifferentsDependingOnRatio ? scaleWidthSmallRatio : scaleWidth ;
		bool useHeight = smallRatio && useDifferentsDependingOnRatio ? scaleHeightSmallRatio : scaleHeight;

		if (rectTransform != null)
		{
			if (fillScreenAtStart)
				FillScreenRect();
		}
		else if(fillScreenAtStart)
			FillScreenTrans(pivot, gameObject.GetComponent<SpriteRenderer>().bounds, xPosInPorcentage, yPosInPorcentage, useWidth, useHeight, true);

		// Disabling here makes the play-mode fill a one-shot, so a later screen change is not
		// picked up unless the component is enabled again.
		enabled = false;

		if (rectTransform != null)
		{
			if (!Application.isPlaying)
				FillScreenRect();
		}
		else if (!Application.isPlaying && fillScreenAtStart)
			FillScreenTrans(pivot, gameObject.GetComponent<SpriteRenderer>().bounds, xPosInPorcentage, yPosInPorcentage, useWidth, useHeight, true);
	}

	public void FillScreenRect()
	{
		Vector2 pos = Vector2.zero;
		// Centres the rect on its anchors and gives it the screen's pixel width and height at unit
		// scale.
		rectTransform.anchoredPosition = pos;

		Vector2 sizeDelta = new Vector2(Screen.width, Screen.height);
		rectTransform.sizeDelta = sizeDelta;
		rectTransform.localScale = Vector3.one;
	}

	public void FillScreenTrans(bool recenter = true, bool fillWidth = true, bool fillHeight  = true)
	{
		if (recenter == true)
			transform.position = CCScreenInfo.SetScreenPositionInPorcentage(50, 50, 0);

		if (!fillWidth && !fillHeight)
			return;
		
		SpriteRenderer spriteRend = GetComponent<SpriteRenderer>();

		if (spriteRend == null)
			return;

		Vector3 originalScale = transform.localScale;
		transform.localScale = Vector3.one;

		// These are the sprite's own bounds, unaffected by the transform's scale, so the factors
		// below map one sprite unit to the view.
		float xSize = spriteRend.sprite.bounds.size.x;
		float ySize = spriteRend.sprite.bounds.size.y;

		// Set the height of the sprite to fill the screen vertically
		float cameraHeight = Camera.main.orthographicSize * 2f;

		// Set the scale of the backgroung width to fill the full screenW
		float backgroundWidth = cameraHeight / Screen.height * Screen.width;

		// The view is orthographicSize * 2 units high and that height times the screen's
		// width-to-height ratio wide. With size 5 on a 1920x1080 screen, the view is 10 by 17.78,
		// so a sprite 5 units wide gets an x scale of about 3.56. An axis that is not filled keeps
		// its earlier scale.
		transform.localScale = new Vector3(fillWidth ? backgroundWidth / xSize : originalScale.x,
										   fillHeight ? cameraHeight / ySize : originalScale.y,
											1);
	}

    public void FillScreenTrans(CCScreenInfo.BoundPosition pivot, Bounds bounds, float xPos, float yPos, bool fillWidth, bool fillHeight, bool recalculateBounds)
	{
		// The first placement uses the bounds passed in. These are the sprite's bounds at its
		// scale before this call.
		if (recalculateBounds)
			transform.position = CCScreenInfo.SetScreenPositionInPorcentage(xPos, yPos, bounds, pivot, 0);
		else
			transform.position = CCScreenInfo.SetScreenPositionInPorcentage(xPos, yPos, 0);

		if (!fillWidth && !fillHeight)
			return;
		
		SpriteRenderer spriteRend = GetComponent<SpriteRenderer>();

		if (spriteRend == null)
			return;

		// The earlier scale is kept only as a fallback for the case where neither axis is filled,
		// which has already returned above.
		Vector3 originalScale = transform.localScale;
		transform.localScale = Vector3.one;

		float xSize = spriteRend.sprite.bounds.size.x;
		float ySize = spriteRend.sprite.bounds.size.y;

		// Set the height of the sprite to fill the screen vertically
		float cameraHeight = Camera.main.orthographicSize * 2f;

		// Set the scale of the backgroung width to fill the full screenW
		float backgroundWidth = cameraHeight / Screen.height * Screen.width;

		if (fillHeight && fillWidth)
		{
			transform.localScale = new Vector3(fillWidth ? backgroundWidth / xSize : originalScale.x,
											   fillHeight ? cameraHeight / ySize : originalScale.y,
												1);
		}
		else
		{
			float scaleW = backgroundWidth / xSize;
			float scaleH = cameraHeight / ySize;

			// When only one axis is filled, the other axis copies the same factor, which keeps the
			// aspect ratio. For example, filling only height with scaleH 2 gives (2, 2).
			float finalScaleX = fillWidth ? scaleW : fillHeight ? scaleH : originalScale.x;
			float finalScaleY = fillHeight ? scaleH : fillWidth ? scaleW : originalScale.y;

			transform.localScale = new Vector3(finalScaleX, finalScaleY, 1);
		}

		// The position is applied again with the renderer's resized world bounds, so the pivot
		// lands on xPos and yPos at the new size.
		if (recalculateBounds)
			transform.position = CCScreenInfo.SetScreenPositionInPorcentage(xPos, yPos, spriteRend.bounds, pivot, 0);
	}
}
