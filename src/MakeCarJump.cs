/*
 * Acts as a spring pad: when a collider on the CarBody layer enters its trigger, it plays a random
 * sound, pushes the car up with an impulse of the car's ressortJumpForce and plays the Spine
 * animation once. One second later it clears isJumping and allows lifting again. The car script is
 * looked up lazily, from SaveParams or else from the main FollowCamera's target.
 */
using UnityEngine;
using Spine.Unity;
using EvraLio.Functions;

public class MakeCarJump : MonoBehaviour
{
    public string animationName = "ressort_on";
    public string[] animationSounds;

    private WheelJointCarMovement carScript;
    private SkeletonAnimation skeleton;

    private void Start()
    {
        skeleton = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<SkeletonAnimation>(transform);
    }

    /// <summary>
    /// Repeats the skeleton lookup on every enable; on first activation this runs before Start.
    /// </summary>
    private void OnEnable()
    {
        skeleton = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<SkeletonAnimation>(transform);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("CarBody"))
        {
            if (carScript == null)
                GetCarScript();

            if (carScript == null)
                return;

            SoundManager.PlayRandomSound(animationSounds);

            // Lifting stays off until SetIsJumpingFalse runs 1 second later.
            carScript.allowLifting = false;
            carScript.isJumping = true;
            carScript.transform.GetComponent<Rigidbody2D>().AddForceAtPosition(Vector3.up * carScript.ressortJumpForce, carScript.transform.position, ForceMode2D.Impulse);

            if(skeleton != null)
                skeleton.state.SetAnimation(0, animationName, false);

            Invoke("SetIsJumpingFalse", 1f);
        }
    }

    private void GetCarScript()
    {
        carScript = SaveParams.GetCar();

        if (carScript == null && Camera.main.GetComponent<FollowCamera>() != null && Camera.main.GetComponent<FollowCamera>().target != null)
            carScript = Camera.main.GetComponent<FollowCamera>().target.GetComponent<WheelJointCarMovement>();
    }

    private void SetIsJumpingFalse()
    {
        carScript.isJumping = false;
        carScript.allowLifting = true;
    }
}
