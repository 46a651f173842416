/*
 * Recolours an SVGRenderer by mapping each listed original colour to one of its replacement
 * colours, with currentIndex picking the same column from every entry. UpdateColors either draws
 * the index at random or takes one as an argument, rebuilds the substitution array, and applies it
 * at once or through the LerpColors fade. Start applies the colours when changeColorAtStart is
 * set. Every entry's newColors array needs more than currentIndex elements.
 */
using System.Collections;
using System.Collections.Generic;
using ELLEDEX;
using SVGImporter;
using UnityEngine;

namespace CR
{
	#region SVGSwapColor
	public class SVGSwapColor : MonoBehaviour 
	{
		[System.Serializable]
		public struct ColorsAndSubstitutes
		{
			public Color32 originalColor;
			public Color32 [] newColors;
		}

		/// <summary>
		/// Each entry is one source colour; newColors[k] across all entries together forms palette
		/// k.
		/// </summary>
		public ColorsAndSubstitutes [] colorsToChange;

		public int currentIndex = 0;

		private SVGRenderer svgRend;

		private SVGColorSubstitution.TwoColors[] twoColors;

		public bool changeColorAtStart = true;
		public bool useRandom = true;

		// Use this for initialization
		void Start() 
		{
			svgRend = GetComponent<SVGRenderer>();

			if(changeColorAtStart)
			{
				UpdateColors(useRandom);
			}
		}

		public void UpdateColors(bool useRandom, bool tweenColors = false)
		{
			if(svgRend == null)
			{
				svgRend = GetComponent<SVGRenderer>();
			}

			if(svgRend)
			{
				if(useRandom)
				{
					// The upper bound is the number of replacement colours of an entry, the
					// number of palette choices.
					currentIndex = DataManager.GetRandomRange(0, colorsToChange.Length > 0 ? colorsToChange[0].newColors.Length : 0);
				}

				twoColors = new SVGColorSubstitution.TwoColors[colorsToChange.Length];

				if(tweenColors)
				{
					StartCoroutine(LerpColors());
				}
				else
				{
					for(int i = 0; i < twoColors.Length; ++i)
					{
						twoColors[i].originalColor = colorsToChange[i].originalColor;
						twoColors[i].newColor = colorsToChange[i].newColors[currentIndex];
					}
				
					svgRend.SetColorSubstitution(twoColors);
				}			
			}
		}
		
		public void UpdateColors(int index, bool tweenColors = false)
		{
			if(svgRend == null)
			{
				svgRend = GetComponent<SVGRenderer>();
			}
			
			if(svgRend)
			{
				currentIndex = index;

				// Sized to one substitution per entry; LerpColors fills it, so it must exist
				// before the coroutine starts.
				twoColors = new SVGColorSubstitution.TwoColors[colorsToChange.Length];

				if(tweenColors)
				{
					StartCoroutine(LerpColors());
				}
				else
				{
					for(int i = 0; i < twoColors.Length; ++i)
					{
						twoColors[i].originalColor = colorsToChange[i].originalColor;
						twoColors[i].newColor = colorsToChange[i].newColors[currentIndex];
					}
					
					svgRend.SetColorSubstitution(twoColors);
				}			
			}
		}

		IEnumerator LerpColors()
		{
			float duration = 0.5f;
			float smoothness = 0.02f;
			float progress = 0.0f;
			
			// 0.02 / 0.5 gives 0.04 per 0.02 s wait, so the fade takes about 25 steps, roughly
			// half a second.
			float increment = smoothness/duration;

			Color32 [] finalColors = new Color32[colorsToChange.Length];

			for(int i = 0; i < twoColors.Length; ++i)
			{
				twoColors[i].originalColor = colorsToChange[i].originalColor;
				// Starting newColor at originalColor makes the first step show the SVG unchanged.
				twoColors[i].newColor = colorsToChange[i].originalColor;

				finalColors[i] = colorsToChange[i].newColors[currentIndex];
			}

			while(progress < 1.0f)
			{
				for(int i = 0; i < twoColors.Length; ++i)
				{
					twoColors[i].newColor = Color.Lerp(twoColors[i].originalColor, finalColors[i], progress);
				}

				svgRend.SetColorSubstitution(twoColors);

				progress += increment;
				
				yield return new WaitForSeconds(0.02f);
			}

			// The loop ends before progress reaches 1, so the exact final colours are written
			// after it.
			for(int i = 0; i < twoColors.Length; ++i)
			{
				twoColors[i].newColor = finalColors[i];
			}
			
			svgRend.SetColorSubstitution(twoColors);

			yield return true;
		}
	}
	#endregion
}
