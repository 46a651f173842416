using UnityEngine;

namespace UnityToolbag
{
    /**
     * Attribute used to make a string value be shown as a sorting layer.
     */
    public class SortingLayerAttribute : PropertyAttribute
    {

    }
}
