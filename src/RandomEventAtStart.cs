/*
 * Component whose Start and Update are both empty.
 */
using UnityEngine;

public class RandomEventAtStart : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
