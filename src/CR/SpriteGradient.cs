/*
 * Drives a two-colour gradient shader's _Color, _EndColor and _Alpha properties. On a Renderer it
 * goes through a MaterialPropertyBlock; for UI images it writes the Image's material directly.
 * Start creates the block, then applies the serialized colours and alpha. TweenAlpha animates
 * alpha with LeanTween and ends on the exact target.
 */
using ELLEDEX;
using UnityEngine;

namespace CR
{
	#region SpriteGradient
	[ExecuteInEditMode]
	public class SpriteGradient : MonoBehaviour 
	{
		public bool isUIImage = false;

		[SerializeField] private Color startColor = Color.white;
		[SerializeField] private Color endColor = Color.white;

		[Range(0.0f, 1.0f)] public float alpha = 1.0f;

		private MaterialPropertyBlock matPropBlock;
		private Renderer rend;

		// Use this for initialization
		void Start () 
		{
			matPropBlock = new MaterialPropertyBlock();
			
			rend = GetComponent<Renderer>();		

			SetColors(startColor, endColor);
			SetAlpha(alpha);
		}

		void Update () 
		{
			
		}
		
		public void SetAlpha(float alpha)
		{
			this.alpha = alpha;
			
			// Before Start has run, the renderer path does nothing because the block and renderer
			// are still null; the UI path needs no Start.
			if(isUIImage)
			{
				GetComponent<UnityEngine.UI.Image>().material.SetFloat("_Alpha", alpha);
			}
			else if(matPropBlock != null && rend != null)
			{
				matPropBlock.SetFloat("_Alpha", alpha);
				rend.SetPropertyBlock(matPropBlock);
			}
		}
		
		public void SetColors(Color startColor, Color endColor)
		{
			if(isUIImage)
			{
				GetComponent<UnityEngine.UI.Image>().material.SetColor("_Color", startColor);
				GetComponent<UnityEngine.UI.Image>().material.SetColor("_EndColor", endColor);
			}
			else if(matPropBlock != null && rend != null)
			{
				matPropBlock.SetColor("_Color", startColor);
				matPropBlock.SetColor("_EndColor", endColor);
				rend.SetPropertyBlock(matPropBlock);
			}
		}

		public void TweenAlpha(float target, float animTime)
		{
			Tween.Launch(LeanTween.value(gameObject, alpha, target, animTime)
												.setOnUpdate((float value)=>
												{
													SetAlpha(value);
												}),
						 ()=>
						 {
							// The second callback sets the target directly, so the last value
							// doesn't depend on where the final update step landed.
							SetAlpha(target);
						 });
										   
		}
	}
	#endregion
}
