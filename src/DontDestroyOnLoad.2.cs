/*
 * Keeps the GameObject holding this component alive when new scenes load.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
