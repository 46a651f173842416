/*
 * Writes alpha into _GlobalAlpha on each renderer that ShaderControllerBase.UpdateShader handles.
 */
using UnityEngine;

public class WaveAlphaController : ShaderControllerBase
{

    public float alpha = 0.5f;

	internal override void UpdateShaderInternal(GameObject go){
        mpb.SetFloat("_GlobalAlpha", alpha);
	}
}
