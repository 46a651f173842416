/*
 * Debugging component driven by inspector toggles: each flag triggers its action once on the next
 * Update and then clears itself. It can force a garbage collection, unload unused assets, or add
 * up the runtime memory of loaded textures into textureCount and totalTextureMemorySize, logging
 * each texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

public class TrueTextureMemoryUsed : MonoBehaviour
{
    public bool calculate;
    public bool collectGC;
    public int textureCount;
    public long totalTextureMemorySize;

    public bool cleanGC;
    public bool cleanResources;

    void Update()
    {
        if (collectGC)
        {
            System.GC.Collect();
            // GetTotalMemory returns bytes, so dividing by 1000000 logs decimal megabytes.
            Debug.Log("Memory Collected: " + (System.GC.GetTotalMemory(false) / 1000000f));
            collectGC = false;
        }

        if (cleanResources)
        {
            Resources.UnloadUnusedAssets();
            cleanResources = false;
        }

        if (calculate)
        {

            textureCount = 0;
            totalTextureMemorySize = 0;
            //This code is super slow!
            HideFlags hideFlags = HideFlags.HideInInspector | HideFlags.HideAndDontSave;
            HideFlags hideFlags2 = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;
            // FindObjectsOfTypeAll also returns loaded textures that are not referenced by the
            // scene.
            Object[] array = Resources.FindObjectsOfTypeAll(typeof(Texture));
            foreach (Texture texture in array)
            {
                if (texture.hideFlags == HideFlags.HideAndDontSave || texture.hideFlags == hideFlags || texture.hideFlags == hideFlags2)
                    continue;

                textureCount++;
                // Size is in bytes; the log divides by 1000000 while the total stays in bytes.
                long size = Profiler.GetRuntimeMemorySizeLong(texture);
                Debug.Log("Texture: " + texture.name + " : hideFlags: " + texture.hideFlags + ": Memory: " + (size / 1000000f));
                totalTextureMemorySize += size;
            }
            calculate = false;
        }

        if (cleanGC)
        {
            // Like cleanResources, this unloads unused assets, but through a coroutine that waits
            // for the asynchronous unload to finish.
            StartCoroutine(Clean());
            cleanGC = false;
        }
    }

    IEnumerator Clean()
    {
        yield return Resources.UnloadUnusedAssets();
    }
}
