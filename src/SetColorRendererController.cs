/*
 * Writes the inspector color into _Color on each renderer that ShaderControllerBase.UpdateShader
 * handles.
 */
using UnityEngine;

public class SetColorRendererController : ShaderControllerBase
{
    public Color color = Color.white;

    internal override void UpdateShaderInternal(GameObject go)
	{
        mpb.SetVector("_Color", color);
    }

}
