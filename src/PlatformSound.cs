/*
 * The first time this platform hits the GroundForWheels layer, plays one random landing sound from
 * the DestroyerSceneController. It only does so if the platform started more than 3.5 units above
 * "ground collider".
 */
using UnityEngine;

public class PlatformSound : MonoBehaviour
{
    private DestroyerSceneController destroyer;
    public bool alreadyPlayed;
    public float distToGround = 100;

    // Start is called before the first frame update
    private void Start()
    {
        destroyer = transform.root.GetComponent<DestroyerSceneController>();

        if(!destroyer)
        {
            destroyer = FindObjectOfType<DestroyerSceneController>();
        }

        // If no object named "ground collider" exists, distToGround keeps its inspector value, 100
        // by default.
        GameObject rb = GameObject.Find("ground collider");
        if(rb)
        {
            distToGround = Mathf.Abs(transform.position.y - rb.transform.position.y);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(!alreadyPlayed && distToGround > 3.5f && destroyer && collision.gameObject.layer == LayerMask.NameToLayer("GroundForWheels"))
        {
            SoundManager.PlayRandomSound(destroyer.platformTouchedGroundSounds);
            alreadyPlayed = true;
        }
    }
}
