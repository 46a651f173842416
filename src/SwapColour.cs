/*
 * Recolors a five-slot palette shader, _Color1 to _Color5, through a property block. At Start it
 * applies either a random palette or baseColors. SwapColor either sets the colors at once or
 * starts a coroutine that blends from the previous baseColors to the new ones. In both cases
 * baseColors ends up holding the latest array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SwapColour : MonoBehaviour {

	public Color[] baseColors;
	public bool swapRandomColourAtStart = true;
	/// <summary>
	/// Each palette needs at least five colors, because SwapColor reads indices 0 to 4.
	/// </summary>
	public colorPalettes[] palettes;

	Color[] oldColors;
	MaterialPropertyBlock matPropBlock;
	Renderer rend;
	public int paletteIndex;

	[Header("Edit Mode")]
	public bool updateColorsInEditor = true;

	void Start ()
	{
		matPropBlock = new MaterialPropertyBlock();
		rend = GetComponent<Renderer>();

		if (swapRandomColourAtStart)
		{
			SwapColor(palettes[Random.Range(0, palettes.Length)].colors, false);
		}
		else
		{
			SwapColor(baseColors, false);
		}
	}
	// Update is called once per frame
	void Update () {
	}

	public void SwapColor(Color[] colorArray, bool tweenColors = false)
	{
		if (!tweenColors)
		{
			rend.GetPropertyBlock(matPropBlock);
			matPropBlock.SetColor("_Color1", colorArray[0]);
			matPropBlock.SetColor("_Color2", colorArray[1]);
			matPropBlock.SetColor("_Color3", colorArray[2]);
			matPropBlock.SetColor("_Color4", colorArray[3]);
			matPropBlock.SetColor("_Color5", colorArray[4]);
			rend.SetPropertyBlock(matPropBlock);
		}



		if (tweenColors)
		{
			// StartCoroutine runs the first step right away, before baseColors is reassigned
			// below, but that step has progress 0 and shows only the old colors; later steps read
			// the new array.
			oldColors = baseColors;
			StartCoroutine("LerpColor");
		}

		baseColors = colorArray;
	}
	IEnumerator LerpColor()
	{
		float duration = 0.5f;
    	float smoothness = 0.02f;
    	float progress = 0.0f;
		// 0.02 / 0.5 gives steps of 0.04, about 26 of them over 0.5 s; the loop runs while
		// progress < 1.04, and Color.Lerp clamps, so a last step just past 1 still shows the
		// target.
		float increment = smoothness / duration;

		while (progress < 1 + increment)
		{
			rend.GetPropertyBlock(matPropBlock);
			matPropBlock.SetColor("_Color1", Color.Lerp(oldColors[0], baseColors[0], progress));
			matPropBlock.SetColor("_Color2", Color.Lerp(oldColors[1], baseColors[1], progress));
			matPropBlock.SetColor("_Color3", Color.Lerp(oldColors[2], baseColors[2], progress));
			matPropBlock.SetColor("_Color4", Color.Lerp(oldColors[3], baseColors[3], progress));
			matPropBlock.SetColor("_Color5", Color.Lerp(oldColors[4], baseColors[4], progress));
			rend.SetPropertyBlock(matPropBlock);
			progress += increment;

			yield return new WaitForSeconds(smoothness);
		}
		yield return true;
	}

	[System.Serializable]
	public class colorPalettes
	{
		public Color[] colors;
	}

}
