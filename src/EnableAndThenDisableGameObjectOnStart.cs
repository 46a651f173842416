/*
 * Switches the listed objects on in Awake and off again in the first Update, then removes this
 * component, so the objects are active only for the first frame and their Awake and OnEnable get
 * to run. Start also hands a GetFullVersionCanvasOptions, either assigned or found in the scene,
 * to the XMLSerializationManager singleton.
 */
using UnityEngine;

public class EnableAndThenDisableGameObjectOnStart : MonoBehaviour
{
    public GameObject[] objectsToEnableAndDisable;
    public GetFullVersionCanvasOptions getVersionCanvas;

    void Awake ()
    {
        for (int i = 0; i < objectsToEnableAndDisable.Length; i++)
        {
            if (objectsToEnableAndDisable[i])
            {
                objectsToEnableAndDisable[i].SetActive(true);
            }
        }
    }

    private void Start()
    {
        if (getVersionCanvas == null)
            getVersionCanvas = FindObjectOfType<GetFullVersionCanvasOptions>();

        if (getVersionCanvas)
        {
            if (Singleton<XMLSerializationManager>.Instance)
            {
                GetCanvasOptions();
            }
            else
            {
                // When the singleton does not exist yet, the assignment is deferred by subscribing
                // to AfterInitCallback.
                Singleton<XMLSerializationManager>.AfterInitCallback += GetCanvasOptions;
            }
        }
    }

    private void GetCanvasOptions()
    {
        // Fills canvasOptions only when it is empty, so a canvas registered earlier is kept.
        if (Singleton<XMLSerializationManager>.Instance.canvasOptions == null && getVersionCanvas)
        {
            Singleton<XMLSerializationManager>.Instance.canvasOptions = getVersionCanvas;
        }
    }

    void Update ()
    {
        for (int i = 0; i < objectsToEnableAndDisable.Length; i++)
        {
            if (objectsToEnableAndDisable[i])
            {
                objectsToEnableAndDisable[i].SetActive(false);
            }
        }

        Destroy(this);
	}
}
