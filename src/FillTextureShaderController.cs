/*
 * Every frame, including in the editor, writes the cutoff slider into the renderer's _CutoffY
 * property through a property block, keeping the block's other values.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FillTextureShaderController : MonoBehaviour {
	[Range(0.0f, 1.0f)]
	public float cutoff;
	Renderer rend;
	MaterialPropertyBlock matPropBlock;
	bool init;

    void OnEnable()
    {
		init = false;
		rend = GetComponent<Renderer>();
		matPropBlock = new MaterialPropertyBlock();

		init = true;
    }
	
	void Update () {
		// Stays false until OnEnable has cached the renderer and block.
		if (!init) { return; }
		rend.GetPropertyBlock(matPropBlock);
		matPropBlock.SetFloat("_CutoffY", cutoff);
		rend.SetPropertyBlock(matPropBlock);
    }
}
