/*
 * Sets five shader colours, _Color1 to _Color5, on the renderer's property block from a colour
 * array, either at once or faded over about half a second. baseColors always holds the array last
 * passed to SwapColor and is the fade's target, while oldColors keeps the array before it as the
 * fade's start. At Start, either a random palette or baseColors is applied. Every array passed in
 * needs at least five colours.
 */
using System.Collections;
using ELLEDEX;
using UnityEngine;

namespace CR
{
	#region SwapColour
	[ExecuteInEditMode]
	public class SwapColour : MonoBehaviour 
	{
		public Color [] baseColors;

		[System.Serializable]
		public class colorPalettes
		{
			public Color [] colors;
		}

		public colorPalettes [] palettes;

		[Header("Edit Mode")]
		public bool updateColorsInEditor = true;

		public int paletteIndex = 0;

		public bool swapRandomColourAtStart = true;

		private Color [] oldColors;
		private MaterialPropertyBlock matPropBlock;
		private Renderer rend;

		// Use this for initialization
		void Start () 
		{
			matPropBlock = new MaterialPropertyBlock();
			
			rend = GetComponent<Renderer>();

			if(swapRandomColourAtStart)
			{
				// Needs at least one palette when swapRandomColourAtStart is set.
				SwapColor(palettes[DataManager.GetRandomRange(0, palettes.Length)].colors);
			}			
			else
			{
				SwapColor(baseColors);
			}
		}

		// Update is called once per frame
		void Update () 
		{
		}

		public void SwapColor(Color [] colorArray, bool tweenColors = false)
		{
			if(!tweenColors)
			{
				rend.GetPropertyBlock(matPropBlock);
				
				matPropBlock.SetColor("_Color1", colorArray[0]);
				matPropBlock.SetColor("_Color2", colorArray[1]);
				matPropBlock.SetColor("_Color3", colorArray[2]);
				matPropBlock.SetColor("_Color4", colorArray[3]);
				matPropBlock.SetColor("_Color5", colorArray[4]);
				
				rend.SetPropertyBlock(matPropBlock);
			}

			if(tweenColors)
			{
				// Saves the current colours as the fade's start before baseColors is overwritten
				// below; the coroutine then reads baseColors, which by that point holds
				// colorArray.
				oldColors = baseColors;

				StartCoroutine(LerpColor());
			}

			baseColors = colorArray;
		}

		IEnumerator LerpColor()
		{
			float duration = 0.5f;
			float smoothness = 0.02f;
			float progress = 0.0f;
			
			// 0.02 / 0.5 = 0.04 per 0.02 s wait, so about 25 steps; the last step writes the target
			// colours.
			float increment = smoothness/duration;

			// Color.Lerp clamps progress to 1, so the step that runs past 1 still gives exactly
			// the target colours.
			while(progress < 1.0f + increment)
			{
				rend.GetPropertyBlock(matPropBlock);
				
				matPropBlock.SetColor("_Color1", Color.Lerp(oldColors[0], baseColors[0], progress));
				matPropBlock.SetColor("_Color2", Color.Lerp(oldColors[1], baseColors[1], progress));
				matPropBlock.SetColor("_Color3", Color.Lerp(oldColors[2], baseColors[2], progress));
				matPropBlock.SetColor("_Color4", Color.Lerp(oldColors[3], baseColors[3], progress));
				matPropBlock.SetColor("_Color5", Color.Lerp(oldColors[4], baseColors[4], progress));
				
				rend.SetPropertyBlock(matPropBlock);

				progress += increment;
				
				yield return new WaitForSeconds(0.02f);
			}

			yield return true;
		}
	}
	#endregion
}
