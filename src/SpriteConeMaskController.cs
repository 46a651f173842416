/*
 * Sets an alpha and a center value for the renderers handled by ShaderControllerBase. With
 * usingDefaultMaterial on, only alpha is used, written into the color of a SpriteRenderer or
 * SVGRenderer; otherwise alpha and center go into the property block as _Alpha and _Center.
 * AnimateAlpha tweens alpha through SetAlpha.
 */
using UnityEngine;

public class SpriteConeMaskController : ShaderControllerBase
{
    public bool usingDefaultMaterial;

    [Header("Shader Values")]

    [Range(0f, 1f)]
    public float alpha = 1f;
    [Range(0, 1)]
    public float center = 0.5f;

	internal override void UpdateShaderInternal(GameObject go){
        // In this mode the base still loads and sets the property block, but nothing is written to
        // it and center is unused.
        if (usingDefaultMaterial)
        {
            SpriteRenderer spriteRenderer = go.GetComponent<SpriteRenderer>();
            if (spriteRenderer)
            {
                Color color = spriteRenderer.color;
                color.a = alpha;
                spriteRenderer.color = color;
            }
            else
            {
                // SVGRenderer is tried only when there is no SpriteRenderer; an object with
                // neither is left unchanged.
                SVGImporter.SVGRenderer svgRenderer = go.GetComponent<SVGImporter.SVGRenderer>();
                if (svgRenderer)
                {
                    Color color = svgRenderer.color;
                    color.a = alpha;
                    svgRenderer.color = color;
                }
            }
        }
        else
        {
            mpb.SetFloat("_Alpha", alpha);
            mpb.SetFloat("_Center", center);
        }
	}

    public void SetAlpha(float alpha, bool nullifyMaterialPropertyBlock = true)
    {
        this.alpha = alpha;

        // By default the block is dropped after the write.
        UpdateShader(nullifyMaterialPropertyBlock);
    }

    public void AnimateAlpha(float targetValue, float time, float delay)
    {
        // Per-frame updates pass false, so one block is reused across frames; the final call
        // writes the exact target and drops the block.
        ELLEDEX.Tween.Launch(LeanTween.value(gameObject, alpha, targetValue, time).setDelay(delay).setOnUpdate((float value) =>
            {
                SetAlpha(value, false);
            }),
            () =>
            {
                SetAlpha(targetValue);
            });
    }
}
