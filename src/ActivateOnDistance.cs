/*
 * Empty marker component; ActivateObjectsManager finds objects by this type and toggles them.
 */
using UnityEngine;

public class ActivateOnDistance : MonoBehaviour
{
}
