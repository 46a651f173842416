/*
 * Sets _FillColor and _FillPhase on the material of this object's MeshRenderer. Update applies
 * both and clears setValues whenever it is set, so ticking it in the inspector applies the values
 * once. Start waits 0.1 s and then copies setOnStart into setValues. Each setter goes through
 * material, which gives this renderer its own material instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Spine.Unity.SkeletonAnimation))]
public class SpineSetFilledMaterialValues : MonoBehaviour
{

    [SerializeField]
    [Range(0, 1)]
    private float phase;
    [SerializeField]
    private Color color = Color.white;
    [SerializeField]
    private bool setValues;
    [SerializeField]
    private bool setOnStart = true;

    IEnumerator Start()
    {
        // Until this line runs, setValues keeps its serialized value, so a ticked setValues
        // already applies at the first Update.
        yield return new WaitForSeconds(.1f);
        setValues = setOnStart;
    }

    void Update()
    {
        if (setValues)
        {
            SetColorAndPhase();
            setValues = false;
        }
    }

    public void SetColorAndPhase()
    {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.material.SetColor("_FillColor", color);
        meshRenderer.material.SetFloat("_FillPhase", phase);
    }

    public void SetPhase()
    {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.material.SetFloat("_FillPhase", phase);
    }

    public void SetColor()
    {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.material.SetColor("_FillColor", color);
    }

}
