/*
 * Destroys every SaveParams object in the scene when this component starts, then the singleton's
 * instance as well. Each destruction is logged, and Destroy takes effect at the end of the frame.
 */
using UnityEngine;

public class DeleteSaveParams : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var paras = FindObjectsOfType<SaveParams>();
        for (int i = 0; i < paras.Length; i++)
        {
            Debug.Log("destroying" + i);
            Destroy(paras[i].gameObject);
        }

        if (Singleton<SaveParams>.Instance != null)
        {
            Debug.Log("destroying instance");
            Destroy(Singleton<SaveParams>.Instance.gameObject);
        }
    }
}
