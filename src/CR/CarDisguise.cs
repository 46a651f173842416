/*
 * Applies a per-disguise sprite and a per-disguise shader colour set to a car, both picked by the
 * same disguise ID. During play, Start reads the ID from DataRoadworks.Instance and passes it to
 * WearDisguise and ChangeColors, each guarded by its own flag. Colours go through a
 * MaterialPropertyBlock on the renderer rather than into the material itself. When both colour
 * flags are set, the five-colour set is the one applied.
 */
using UnityEngine;
using SVGImporter;
using ELLEDEX;
using CR.Managers;
using ELLEDEX.Functions;

namespace CR
{
	#region CarDisguise
	[RequireComponent(typeof(Renderer))]
	[ExecuteInEditMode]

	public class CarDisguise : MonoBehaviour 
	{
		[Header("Colors 11")]
		public bool changeColors11 = false;

		[Header("Colors 5")]
		public bool changeColors5 = false;

		[Header("Noel")]
		public bool isNoel = false;

		[Header("Disguise")]

		public bool changeDisguise = true;

		/// <summary>
		/// Indexed by disguise ID; colors and colors5 use the same index for the matching colour
		/// set.
		/// </summary>
		public Sprite[] disguises = new Sprite[6];
		public Color11[] colors = new Color11[6];
		public Color5[] colors5 = new Color5[6];

		public SpriteRenderer[] noelAccessories = new SpriteRenderer[1];

		// Use this for initialization
		void Start () 
		{
			if(Application.isPlaying && DataRoadworks.Instance != null)
			{
				if(changeDisguise)
				{
					WearDisguise(DataRoadworks.Instance.disguiseID);
				}

				if(changeColors11 || changeColors5)
				{
					ChangeColors(DataRoadworks.Instance.disguiseID);
				}
			}	
		}
		
		public void WearDisguise(int disguiseID)
		{
			if(!changeDisguise)
				return;

			// The ID must be below the array length and its slot filled; for example, ID 6 with
			// the default length of 6 goes to the log branch and leaves the sprite as it was.
			if(disguiseID < disguises.Length && disguises[disguiseID] != null)
			{
				GetComponent<SpriteRenderer>().sprite = disguises[disguiseID];

				// An accessory is shown only for ID 0 on an isNoel car; for any other ID each
				// non-null accessory is hidden, so switching away from ID 0 turns them off.
				for(int i = 0; i < noelAccessories.Length; i++)
				{
					if(noelAccessories[i] != null)
					{
						if(noelAccessories[i] != null && disguiseID == 0 && isNoel)
						{
							noelAccessories[i].enabled = true;
						}
						else
						{
							noelAccessories[i].enabled = false;
						}
					}
				}
			}
			else
			{
				Debug.Log("disguise not found");
			}
		}

		public void ChangeColors(int disguiseID)
		{
			if(!changeColors11 && !changeColors5)
			{
				return;
			}
			// The bound is checked against the array the branch below will read: colors5 when
			// changeColors5 is set, otherwise colors.
			if(disguiseID >= (changeColors5 ? colors5.Length : colors.Length))
			{
				Debug.Log("colors not found");
				return;
			}
			
			Renderer rend = GetComponent<Renderer>();
			MaterialPropertyBlock matPropBlock = new MaterialPropertyBlock();
			// Reading the existing block first keeps properties already set on the renderer,
			// because SetPropertyBlock replaces the whole block.
			rend.GetPropertyBlock(matPropBlock);
			
			// changeColors5 is checked first, so it wins when both flags are on.
			if(changeColors5)
			{
				matPropBlock.SetColor("_Color1", colors5[disguiseID].color1);
				matPropBlock.SetColor("_Color2", colors5[disguiseID].color2);
				matPropBlock.SetColor("_Color3", colors5[disguiseID].color3);
				matPropBlock.SetColor("_Color4", colors5[disguiseID].color4);
				matPropBlock.SetColor("_Color5", colors5[disguiseID].color5);
			}
			else if(changeColors11)
			{
				matPropBlock.SetColor("_Color1", colors[disguiseID].color1);
				matPropBlock.SetColor("_Color2", colors[disguiseID].color2);
				matPropBlock.SetColor("_Color3", colors[disguiseID].color3);
				matPropBlock.SetColor("_Color4", colors[disguiseID].color4);
				matPropBlock.SetColor("_Color5", colors[disguiseID].color5);
				matPropBlock.SetColor("_Color6", colors[disguiseID].color6);
				matPropBlock.SetColor("_Color7", colors[disguiseID].color7);
				matPropBlock.SetColor("_Color8", colors[disguiseID].color8);
				matPropBlock.SetColor("_Color9", colors[disguiseID].color9);
				matPropBlock.SetColor("_Color10", colors[disguiseID].color10);
				matPropBlock.SetColor("_Color11", colors[disguiseID].color11);
			}
			
			rend.SetPropertyBlock(matPropBlock);
		}
	}
	#endregion
}
