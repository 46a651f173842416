/*
 * Destroys its whole GameObject timer seconds after Start, through a named Invoke.
 */
using UnityEngine;

public class Deleteaftertime: MonoBehaviour
{
    public float timer = 1.0f;

    void Start()
    {
        Invoke("DeleteObject", timer);    
    }

    void DeleteObject()
    {
        Destroy(gameObject);
    }
}
