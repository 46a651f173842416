/*
 * An edit-mode tool for the 2D physics layer collision matrix, driven by three inspector
 * checkboxes. One logs each layer's mask, one applies masks from Layers.LayerCollisionMasks, and
 * one makes every layer collide with all layers. Update runs at most one action per frame in that
 * order of priority, then clears its checkbox.
 */
using UnityEngine;

using CR.Constants;

[ExecuteInEditMode]
public class SaveLayerCollisionMatrix : MonoBehaviour
{
    public bool log = false;
    public bool assignCollisionMatrixFromConstants = false;
    public bool resetCollisionMatrix = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (log)
        {
            LogLayerCollisions();
            log = false;
        }
        else
        if (assignCollisionMatrixFromConstants)
        {
            SetCollisionMatrixFromConstants();
            assignCollisionMatrixFromConstants = false;
        }
        else
        if (resetCollisionMatrix)
        {
            for (int i = 0; i <= 31; i++)
            {
                // A mask of -1 has all 32 bits set, so the layer collides with every layer.
                Physics2D.SetLayerCollisionMask(i, -1);
            }
            resetCollisionMatrix = false;
        }

    }

    public void SetCollisionMatrixFromConstants()
    {
        for (int i = 0; i < 31; i++)
        {
            // Layers.LayerCollisionMasks needs entries for indexes 0 to 30.
            Physics2D.SetLayerCollisionMask(i, Layers.LayerCollisionMasks[i]);
        }
    }

    public void LogLayerCollisions()
    {
        for (int i = 0; i <= 31; i++)
        {
            int layerMask = Physics2D.GetLayerCollisionMask(i);
            Debug.Log("Layer " + LayerMask.LayerToName(i) + " mask = " + layerMask);
        }
    }
    
}
