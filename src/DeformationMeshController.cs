/*
 * Pushes wave-motion values and an optional texture and tint into a renderer's material property
 * block, both in edit mode and in play mode. OnEnable caches the renderer and can copy the
 * sprite's pixel rectangle into a standalone texture. It then creates the property block and
 * applies either the live values (play mode) or zeroed motion (edit mode). The init flag keeps
 * Update idle until OnEnable has reached its end. Outside play mode, Update keeps reapplying the
 * zeroed defaults. In the editor during play, the update flag re-pushes live values every frame,
 * and OnDisable destroys the texture copy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DeformationMeshController : MonoBehaviour
{
    public bool update;
    public bool useSpriteTexture;
    public Texture texture;
    public Sprite sprite;
    public bool useCustomColor;
    public Color color;

    public bool setTilingAndOffset;
    public Vector2 tiling = Vector3.one;
    public Vector2 offset = Vector3.zero;
    public float Speed;
    [Range(0, 2)]
    public float Frequency;
    [Range(0, 1)]
    public float Amplitude;
    public bool useTransformForBottom = true;
    public Transform bottomEffectPosition;

    public float bottomLocalPosition = -2f;

    private Renderer rend;
    private MaterialPropertyBlock mpb;
    private bool isSpriteRenderer;
    private bool init;
    private Texture2D spriteTexture;

    void Awake()
    {
        init = false;
    }

    void OnEnable()
    {
        rend = GetComponent<Renderer>();
        isSpriteRenderer = GetComponent<SpriteRenderer>() != null;

        if (useSpriteTexture)
        {
            // The copy is sized to the sprite rect and filled from the sprite's textureRect on its
            // source texture, so a sprite packed in an atlas gets a texture of its own; GetPixels
            // needs the source texture to be readable.
            spriteTexture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);

            Color[] pixels = sprite.texture.GetPixels((int)sprite.textureRect.x,
                                                    (int)sprite.textureRect.y,
                                                    (int)sprite.textureRect.width,
                                                    (int)sprite.textureRect.height);

            spriteTexture.SetPixels(pixels);
            spriteTexture.Apply();
        }



        // The renderer is checked only after the texture copy is made; with no renderer, init
        // stays false, so Update never writes anything.
        if (rend == null)
        {
            Debug.LogError("No renderer found!");
            return;
        }
        mpb = new MaterialPropertyBlock();
        // Play mode gets the configured Speed, Frequency and Amplitude, while edit mode writes
        // zeros for them so the mesh stays still in the scene view.
        if (Application.isPlaying)
        {
            SetValues(true);
        }
        else
        {
            SetDefaultValues();
        }

        init = true;
    }



    void OnDisable()
    {
        // The sprite texture copy is rebuilt in OnEnable, so the previous one is released here.
        if (spriteTexture != null)
        {
            if (Application.isPlaying)
                Destroy(spriteTexture);
            else
                DestroyImmediate(spriteTexture);
            spriteTexture = null;
        }
    }

    void Update()
    {
        // init becomes true only at the end of an OnEnable that found a renderer.
        if (!init)
            return;

        if (!Application.isPlaying)
        {
            // SetDefaultValues returns without writing when mpb is null, so a missing block is
            // recreated first.
            if (mpb == null)
            {
                mpb = new MaterialPropertyBlock();
            }
            SetDefaultValues();
        }
        else
        {
            // Live values are re-pushed every frame only in the editor with update ticked, so
            // inspector changes show while playing; otherwise they are set once in OnEnable.
            if (Application.isEditor && update)
            {
                SetValues(true);
            }
        }
    }

    /// <summary>
    /// Reads the renderer's current block first so properties set elsewhere are kept. With false,
    /// only the three motion floats are written, and texture, tint and _StartPos keep whatever the
    /// block already held.
    /// </summary>
    public void SetValues(bool includeTextureAndEffectTransform)
    {
        if (mpb == null)
            return;

        rend.GetPropertyBlock(mpb);

        if (includeTextureAndEffectTransform)
        {
            // Texture, tiling and tint are written only when the object has no SpriteRenderer.
            if (!isSpriteRenderer)
            {
                // With useSpriteTexture on, this is the copy built in OnEnable; OnDisable nulls
                // it.
                mpb.SetTexture("_MainTex", useSpriteTexture ? spriteTexture : texture);

                if (setTilingAndOffset)
                {
                    mpb.SetVector("_MainTex_ST", new Vector4(tiling.x, tiling.y, offset.x, offset.y));
                }

                // _CustomColor is a 0/1 flag, and _Color is written only when the flag is 1, so an
                // earlier _Color stays in the block otherwise.
                mpb.SetFloat("_CustomColor", useCustomColor ? 1 : 0);
                if (useCustomColor)
                {
                    mpb.SetColor("_Color", color);
                }
            }
        }


        mpb.SetFloat("_Speed", Speed);
        mpb.SetFloat("_Frequency", Frequency);
        mpb.SetFloat("_Amplitude", Amplitude);

        if (includeTextureAndEffectTransform)
        {
            // Example: a bottom transform at local y -1.5 gives _StartPos -1.5; with no transform,
            // or useTransformForBottom off, the default bottomLocalPosition gives -2.
            if (useTransformForBottom && bottomEffectPosition != null)
            {
                mpb.SetFloat("_StartPos", bottomEffectPosition.transform.localPosition.y);
            }
            else
            {
                mpb.SetFloat("_StartPos", bottomLocalPosition);
            }
        }

        rend.SetPropertyBlock(mpb);
    }

    /// <summary>
    /// Same writes as SetValues(true), except that Speed, Frequency and Amplitude are forced to
    /// zero.
    /// </summary>
    void SetDefaultValues()
    {
        if (mpb == null)
            return;

        rend.GetPropertyBlock(mpb);
        if (!isSpriteRenderer)
        {
            if (setTilingAndOffset)
            {
                mpb.SetVector("_MainTex_ST", new Vector4(tiling.x, tiling.y, offset.x, offset.y));
            }

            mpb.SetTexture("_MainTex", useSpriteTexture ? spriteTexture : texture);
            mpb.SetFloat("_CustomColor", useCustomColor ? 1 : 0);
            if (useCustomColor)
            {
                mpb.SetColor("_Color", color);
            }
        }

        mpb.SetFloat("_Speed", 0);
        mpb.SetFloat("_Frequency", 0);
        mpb.SetFloat("_Amplitude", 0);
        if (useTransformForBottom && bottomEffectPosition != null)
        {
            mpb.SetFloat("_StartPos", bottomEffectPosition.transform.localPosition.y);
        }
        else
        {
            mpb.SetFloat("_StartPos", bottomLocalPosition);
        }


        rend.SetPropertyBlock(mpb);
    }
}
