/*
 * Each painter stands for one disguise ID in the paint shop. Start puts the shop's brush on the
 * painter whose ID matches the saved disguise and then queues SetDefaultDisgise when the saved
 * temporary choice matches. A touch makes this painter the shop's selection and records its ID in
 * the controller and in DataRoadworks.disguiseIDtmp. It then moves the brush, plays a bounce and
 * sounds, and walks every CarDisguise part under the car, swapping sprites or colours to the same
 * ID.
 */
using UnityEngine;
using CR.Interfaces;
using ELLEDEX;

namespace CR
{
	public class CarPainter : MonoBehaviour, IInteractable
	{
        public Transform brushPosition;
        public int disguiseID = 1; //starts at 1
        public string selectedSound;
        public string firebaseName = string.Empty;

        /// <summary>
        /// Filled from the car's children on the first touch or default call and reused after that;
        /// an empty result is looked up again on the next call.
        /// </summary>
        private CarDisguise[] disguises;
        private PaintshopControllerCR paintshop;

        private bool isInteractable = true;
        public bool IsInteractable
        {
            get
            {
                return isInteractable;
            }

            set
            {
                isInteractable = value;
            }
        }

        void Start()
        {
            paintshop = GetComponentInParent<PaintshopControllerCR>();

            //move brush to start position
            if (paintshop && brushPosition && CR.Managers.DataRoadworks.Instance != null && CR.Managers.DataRoadworks.Instance.disguiseID == disguiseID)
            {
                paintshop.PlaceBrush(this);
            }

            // Like the check above, this only reads DataRoadworks.Instance when it exists. The
            // tiny Invoke delay applies the default one frame later, after other Start calls have
            // run.
            if(CR.Managers.DataRoadworks.Instance != null && CR.Managers.DataRoadworks.Instance.disguiseIDtmp == disguiseID)
            {
                Invoke("SetDefaultDisgise", 0.0001f);
            }
        }

        public void OnTouchBegan()
        {
            // Touching the painter that is already selected does nothing, so repeated taps don't
            // replay the bounce or reapply the same disguise.
            if(!IsInteractable || (paintshop != null && paintshop.disguiseID == disguiseID))
            {
                return;
            }

            if(disguises == null || disguises.Length <= 0)
            {
                disguises = FindObjectOfType<WheelJointCarMovement>().GetComponentsInChildren<CarDisguise>();
            }

            if(paintshop)
            {
                paintshop.disguiseID = disguiseID;
                CR.Managers.DataRoadworks.Instance.disguiseIDtmp = disguiseID;
                paintshop.selectedPainter = this;
                paintshop.PlaceBrush(this);

                // The scale check keeps a second tap during the bounce from stacking another tween
                // on top of the first.
                if (!Tween.HasTweenOfType(gameObject, Constants.Tween.scale))
                {
                    // Scales to 110% and back once, 0.25 s each way; when it finishes,
                    // AllowPainters(true) turns interaction on for every painter the shop
                    // collected.
                    Tween.Launch(LeanTween.scale(gameObject, transform.localScale * 1.1f, 0.25f).setEaseInOutSine().setLoopPingPong(1), () => paintshop.AllowPainters(true));

                    SoundManager.PlayRandomSound(paintshop.bucketSounds);
                    // A new selection sound starts only when none exists yet or the previous one
                    // has lost its Source, so quick switches don't layer voices.
                    if (paintshop.selectedSound == null ||
                        (paintshop.selectedSound != null && paintshop.selectedSound.Source == null))
                    {
                        paintshop.selectedSound = SoundManager.PlaySound(selectedSound);
                    }
                }
            }

            // Parts flagged with changeDisguise get a new disguise and parts flagged for colours
            // get recoloured; a part with both flags gets both.
            for (int i = 0; i < disguises.Length; i++)
            {
                if (disguises[i].changeDisguise)
                {
                    disguises[i].WearDisguise(disguiseID);
                }

                if (disguises[i].changeColors11 || disguises[i].changeColors5)
                {
                    disguises[i].ChangeColors(disguiseID);
                }
            }
        }

        public void OnTouchEnded()
        {
            
        }

        public void OnTouchFixedUpdate()
        {

        }

        /// <summary>
        /// Applies the stored ID with no sound, tween or touch checks and without writing
        /// disguiseIDtmp, so a restored scene shows the earlier choice quietly.
        /// </summary>
        public void SetDefaultDisgise()
        {
            if (disguises == null || disguises.Length <= 0)
            {
                disguises = FindObjectOfType<WheelJointCarMovement>().GetComponentsInChildren<CarDisguise>();
            }

            if (paintshop)
            {
                paintshop.disguiseID = disguiseID;
                paintshop.selectedPainter = this;
                paintshop.PlaceBrush(this);
            }

            for (int i = 0; i < disguises.Length; i++)
            {
                if (disguises[i].changeDisguise)
                {
                    disguises[i].WearDisguise(disguiseID);
                }

                if (disguises[i].changeColors11 || disguises[i].changeColors5)
                {
                    disguises[i].ChangeColors(disguiseID);
                }
            }
        }
    }
}
