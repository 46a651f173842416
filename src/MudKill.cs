/*
 * Destroys any object entering this trigger whose layer is Mud, MudNoCol or MudNoColNoBlur. A
 * layer name missing from the project yields -1 and never matches.
 */
using UnityEngine;

public class MudKill : MonoBehaviour
{
    void Start()
    {

    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.layer == LayerMask.NameToLayer("Mud") ||
            coll.gameObject.layer == LayerMask.NameToLayer("MudNoCol") ||
            coll.gameObject.layer == LayerMask.NameToLayer("MudNoColNoBlur"))
        {
            Destroy(coll.gameObject);
        }
    }
}
