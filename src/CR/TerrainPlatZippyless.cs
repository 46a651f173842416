/*
 * Declares an empty component type with no fields or methods.
 */
using UnityEngine;

namespace CR
{
    public class TerrainPlatZippyless : MonoBehaviour
    {
    }
}
