/*
 * Empty component added from the UnityToolbag menu, with no fields or behaviour.
 */
using UnityEngine;

namespace UnityToolbag
{
    [AddComponentMenu("UnityToolbag/Sorting Layer Exposed")]
    public class SortingLayerExposed : MonoBehaviour
    {
        
    }
}
