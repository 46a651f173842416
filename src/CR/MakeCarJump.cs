/*
 * Acts as a spring pad. When a layer-9 collider enters, it finds the player car, plays a random
 * sound and the spring animation, blocks lifting and kicks the car upward with an impulse of its
 * ressortJumpForce. One second later it restores lifting and clears isJumping.
 */
using CR.Managers;
using Spine.Unity;
using ELLEDEX;
using UnityEngine;

namespace CR
{
    public class MakeCarJump : MonoBehaviour
    {
        public string animationName = "ressort_on";

        public string[] animationSounds;

        private WheelJointCarMovement carScript;
        private SkeletonAnimation skeleton;

        private void Start()
        {
            skeleton = skeleton = Functions.ComponentUtility.GetComponentInAll<SkeletonAnimation>(transform);
        }

        private void OnEnable()
        {
            skeleton = skeleton = Functions.ComponentUtility.GetComponentInAll<SkeletonAnimation>(transform);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == 9)
            {
                // The car is fetched lazily. If the registry has none, the follow camera's target
                // is tried, and with neither the pad does nothing.
                if (carScript == null)
                {
                    GetCarScript();
                }

                if (carScript == null)
                    return;

                SoundManager.PlayRandomSound(animationSounds);
                carScript.allowLifting = false;
                carScript.isJumping = true;
                carScript.transform.GetComponent<Rigidbody2D>().AddForceAtPosition(Vector3.up * carScript.ressortJumpForce, carScript.transform.position, ForceMode2D.Impulse);
                if (skeleton != null)
                {
                    skeleton.state.SetAnimation(0, animationName, false);
                }
                // Invoked by name one second later to undo both flags set above.
                Invoke("SetIsJumpingFalse", 1);
            }
        }

        private void GetCarScript()
        {
            carScript = DataRoadworks.GetCar();
            if(carScript == null && Camera.main.GetComponent<FollowCameraCR>() != null && Camera.main.GetComponent<FollowCameraCR>().target != null)
            {
                carScript = Camera.main.GetComponent<FollowCameraCR>().target.GetComponent<WheelJointCarMovement>();
            }
        }

        private void SetIsJumpingFalse()
        {
            carScript.isJumping = false;
            carScript.allowLifting = true;
        }
    }
}
