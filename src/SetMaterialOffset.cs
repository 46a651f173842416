/*
 * Moves the offset of a named texture property on the renderer's material, either directly or
 * tweened with sine easing through ELLEDEX.Tween. Every access goes through rend.material, which
 * gives this renderer its own material instance, so other renderers sharing the material do not
 * move. The single-axis methods hold the other axis at the value read when the call starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetMaterialOffset : MonoBehaviour 
{

    [SerializeField]
    private string m_textureName;

    Renderer rend;

    void Awake()
    {
        rend = GetComponent<Renderer>();
    }

    public void SetOffset(Vector2 offset)
    {
        // m_textureName is the shader texture property whose offset is changed.
        rend.material.SetTextureOffset(m_textureName, offset);
    }

    public void SetXOffset(float xOffset)
    {
        Vector2 v = rend.material.GetTextureOffset(m_textureName);

        rend.material.SetTextureOffset(m_textureName, new Vector2(xOffset, v.y));
    }

    public void SetYOffset(float yOffset)
    {
        Vector2 v = rend.material.GetTextureOffset(m_textureName);

        rend.material.SetTextureOffset(m_textureName, new Vector2(v.x, yOffset));
    }

    public void TweenOffset(Vector2 targetOffset, float time, float delay)
    {
        // Starts from the material's current offset, so calling again mid-tween continues from
        // wherever the offset is.
        Vector2 startingOffset = rend.material.GetTextureOffset(m_textureName);

        ELLEDEX.Tween.Launch(
            LeanTween.value(gameObject, startingOffset, targetOffset, time).setOnUpdate((Vector2 offset) =>
            {
                rend.material.SetTextureOffset(m_textureName, offset);
            })
            .setDelay(delay)
            .setEaseInOutSine()     
        );
    }

    public void TweenXOffset(float targetXOffset, float time, float delay)
    {
        // startingOffset is captured once, so y is held at that value throughout, even if
        // something else changes it meanwhile.
        Vector2 startingOffset = rend.material.GetTextureOffset(m_textureName);

        ELLEDEX.Tween.Launch(
            LeanTween.value(gameObject, startingOffset.x, targetXOffset, time).setOnUpdate((float offset) =>
            {
                rend.material.SetTextureOffset(m_textureName, new Vector2(offset, startingOffset.y));
            })
            .setDelay(delay)
            .setEaseInOutSine(),
            () =>
            {
                // The completion callback writes the exact target, so the final offset does not
                // depend on the last update step.
                rend.material.SetTextureOffset(m_textureName, new Vector2(targetXOffset, startingOffset.y));
            }
        );
    }

    public void TweenYOffset(float targetYOffset, float time, float delay)
    {
        Vector2 startingOffset = rend.material.GetTextureOffset(m_textureName);

        ELLEDEX.Tween.Launch(
            LeanTween.value(gameObject, startingOffset.y, targetYOffset, time).setOnUpdate((float offset) =>
            {
                Debug.Log("value: " + offset);
                rend.material.SetTextureOffset(m_textureName, new Vector2(startingOffset.x, offset));
            })
            .setDelay(delay)
            .setEaseInOutSine(),
            () =>
            {
                rend.material.SetTextureOffset(m_textureName, new Vector2(startingOffset.x, targetYOffset));
            }
        );
    }

    /// <summary>
    /// Jumps y to startValue at once, before the delay, then tweens from there; for example, with
    /// offset (0.3, 0.8), startValue 0 and target 1, the offset becomes (0.3, 0) and then moves to
    /// (0.3, 1).
    /// </summary>
    public void TweenYOffset(float startValue, float targetYOffset, float time, float delay)
    {
        Vector2 startingOffset = rend.material.GetTextureOffset(m_textureName);
        rend.material.SetTextureOffset(m_textureName, new Vector2(startingOffset.x, startValue));
        ELLEDEX.Tween.Launch(
            LeanTween.value(gameObject, startValue, targetYOffset, time).setOnUpdate((float offset) =>
            {
                rend.material.SetTextureOffset(m_textureName, new Vector2(startingOffset.x, offset));
            })
            .setDelay(delay)
            .setEaseInOutSine(),
            () =>
            {
                rend.material.SetTextureOffset(m_textureName, new Vector2(startingOffset.x, targetYOffset));
            }
        );
    }
}
