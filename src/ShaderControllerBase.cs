/*
 * Serves as the base for components that write shader properties through a MaterialPropertyBlock
 * on a main renderer and optional secondary renderers. UpdateShader loads each renderer's current
 * block into the shared mpb, lets the subclass's UpdateShaderInternal write into it, and sets it
 * back. Each call passes that renderer's GameObject so subclasses can read components on it. Start
 * applies values once in play mode when applyValuesOnStart is set; in edit mode it only looks up
 * the renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderControllerBase : MonoBehaviour
{

    [Header("Params and References")]
    public Renderer rend;
    public bool applyValuesOnStart;
    /// <summary>
    /// When set, mpb is dropped after each UpdateShader and a new block is created on the next
    /// call.
    /// </summary>
    public bool nullifyPropertyBlock;

    public Renderer[] secondaryRenderers;

    internal MaterialPropertyBlock mpb;

    void Start()
    {
        if (rend == null)
        {
            rend = GetComponent<Renderer>();
        }

        // In edit mode nothing is applied at start.
        if (!Application.isPlaying)
        {
            return;
        }


        if (rend == null)
        {
            Debug.Log("renderer not found for shader controller: " + gameObject.name, gameObject);
        }

        if (applyValuesOnStart)
        {
            UpdateShader();
        }
    }

	void Update(){
	}

    public void UpdateShader()
    {
        UpdateShader(nullifyPropertyBlock);
    }

    /// <summary>
    /// The argument overrides the nullifyPropertyBlock field for this call only.
    /// </summary>
    public void UpdateShader(bool nullifyPropertyBlock)
    {
        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }

        if (rend == null)
        {
            rend = GetComponent<Renderer>();
        }

        if (rend == null)
        {
            Debug.LogError("ERROR! renderer not found for shader controller: " + gameObject.name, gameObject);
            return;
        }

        // Getting the block first keeps properties that other components set on this renderer.
        rend.GetPropertyBlock(mpb);
        UpdateShaderInternal(rend.gameObject);
        rend.SetPropertyBlock(mpb);

        if (secondaryRenderers != null)
        {
            for (int i = 0; i < secondaryRenderers.Length; i++)
            {
                if (secondaryRenderers[i] == null)
                {
                    continue;
                }

                secondaryRenderers[i].GetPropertyBlock(mpb);
                UpdateShaderInternal(secondaryRenderers[i].gameObject);
                secondaryRenderers[i].SetPropertyBlock(mpb);
            }
        }

        if (nullifyPropertyBlock)
        {
            mpb = null;
        }
    }

    /// <summary>
    /// Subclasses override this to write into mpb, which UpdateShader has loaded for the given
    /// renderer; the base version only logs.
    /// </summary>
    internal virtual void UpdateShaderInternal(GameObject gameObject)
    {

        Debug.Log("shader is empty", this.gameObject);
    }
}
