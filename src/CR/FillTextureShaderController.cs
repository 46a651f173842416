/*
 * Sends the inspector cutoff value to the renderer's _CutoffY shader property every frame, in edit
 * mode too, through a property block created on enable.
 */
using UnityEngine;

namespace CR
{
	#region FillTextureShaderController
	[ExecuteInEditMode]
	public class FillTextureShaderController : MonoBehaviour {
		
		[Range(0.0f,1.0f)]
		public float cutoff;

		private Renderer rend;
		private MaterialPropertyBlock matPropBlock;

		private bool init;

		void OnEnable()
		{
			init = false;

			rend = GetComponent<Renderer>();
			matPropBlock = new MaterialPropertyBlock();

			init = true;
		}

		// Update is called once per frame
		void Update () 
		{
			if(!init)
			{
				return;
			}

			rend.GetPropertyBlock(matPropBlock);
			matPropBlock.SetFloat("_CutoffY", cutoff);
			rend.SetPropertyBlock(matPropBlock);
		}
	}
	#endregion
}
