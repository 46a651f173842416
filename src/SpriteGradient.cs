/*
 * Drives a gradient shader's _Color, _EndColor and _Alpha properties, either on a UI Image's
 * material or, for other renderers, through a property block created in Start.
 */
using UnityEngine;

using EvraLio.Functions;

[ExecuteInEditMode]
public class SpriteGradient : MonoBehaviour {

    public bool isUIImage;

	MaterialPropertyBlock matPropBlock;
	Renderer rend;
	[SerializeField]
	Color startColor = Color.white;
	[SerializeField]
	Color endColor = Color.white;
	[Range(0.0f, 1.0f)]
	public float alpha = 1;

	void Start ()
    {
		matPropBlock = new MaterialPropertyBlock();
		rend = GetComponent<Renderer>();
		SetColors(startColor, endColor);
		SetAlpha(alpha);
    }
	
	void Update () {
    }

	public void SetAlpha(float alpha)
	{
		this.alpha = alpha;

        if (isUIImage)
        {
            // For UI images this changes the Image's material object itself, not a separate block
            // for this object.
            GetComponent<UnityEngine.UI.Image>().material.SetFloat("_Alpha", alpha);
        }
        else if (matPropBlock != null && rend != null)
        {
            matPropBlock.SetFloat("_Alpha", alpha);
            rend.SetPropertyBlock(matPropBlock);
        }
    }
	public void SetColors(Color startColor, Color endColor)
	{
        if (isUIImage)
        {
            GetComponent<UnityEngine.UI.Image>().material.SetColor("_Color", startColor);
            GetComponent<UnityEngine.UI.Image>().material.SetColor("_EndColor", endColor);
        }
        else if (matPropBlock != null && rend != null)
        {
            matPropBlock.SetColor("_Color", startColor);
            matPropBlock.SetColor("_EndColor", endColor);
            rend.SetPropertyBlock(matPropBlock);
        }
    }

	public void TweenAlpha(float target, float animTime)
	{
		// Steps alpha from its current value to target, applying each step, and sets target
		// exactly when the tween completes.
		CCTween.Launch(LeanTween.value(gameObject, alpha, target, animTime).setOnUpdate((float value) => {
			SetAlpha(value);
		}), () => {
			SetAlpha(target);
		});
	}
}
