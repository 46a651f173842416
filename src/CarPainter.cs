/*
 * Handles one paint option in the paint shop. A touch records this painter's disguiseID on the
 * parent PaintshopController and moves the shared brush onto this painter. It then plays a short
 * scale bounce with sounds and applies the ID to every CarDisguise under the car. On start, the
 * painter whose disguiseID matches the saved SaveParams value takes the brush, so the earlier
 * choice shows again.
 */
using EvraLio.Functions;
using EvraLio.Interfaces;

using UnityEngine;

public class CarPainter : MonoBehaviour, IInteractable
{
    #region Public Members
    public Transform brushPosition;
    public string selectedSound;

    public int disguiseID = 1;

    public string firebaseName = string.Empty;
    #endregion

    #region Private Members
    private CarDisguise[] disguises;
    private PaintshopController paintshop;
    #endregion

    #region Interface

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
    #endregion

    #region Methods
    // Use this for initialization
    void Start()
    {
        paintshop = GetComponentInParent<PaintshopController>();

        if (paintshop && brushPosition)
        {
            if (Singleton<SaveParams>.Instance != null)
            {
                if (Singleton<SaveParams>.Instance.disguiseID == disguiseID)
                {
                    paintshop.PlaceBrush(this);
                }
            }
            
        }
    }
    #endregion

    #region Touches
    public void OnTouchBegan()
    {
        // Touching a painter whose ID is already the paintshop's current disguise does nothing,
        // and neither does touching a painter that is not interactable.
        if (!IsInteractable || (paintshop != null && paintshop.disguiseID == disguiseID))
        {
            return;
        }

        // Disguises are looked up once, on the first accepted touch, from the children of the
        // scene's WheelJointCarMovement, and reused after that.
        if (disguises == null || disguises.Length <= 0)
        {
            disguises = FindObjectOfType<WheelJointCarMovement>().GetComponentsInChildren<CarDisguise>();
        }

        if (paintshop)
        {
            paintshop.disguiseID = disguiseID;

            paintshop.selectedPainter = this;

            paintshop.PlaceBrush(this);

            // The bounce and sounds start only if no scale tween is already running on this
            // painter. Its single ping-pong loop returns it to its size, and its completion calls
            // AllowPainters(true).
            if (!CCTween.HasTweenOfType(this.gameObject, TweenAction.SCALE))
            {
                CCTween.Launch(LeanTween.scale(this.gameObject, this.transform.localScale * 1.1f, 0.25f).setEaseInOutSine().setLoopPingPong(1), () => {
                    paintshop.AllowPainters(true);
                });

                SoundManager.PlayRandomSound(paintshop.bucketSounds);

                // A new selection sound starts only when none is held or the held one has no
                // source, so repeated taps don't stack it.
                if (paintshop.selectedSound == null || (paintshop.selectedSound != null && paintshop.selectedSound.Source == null))
                {
                    paintshop.selectedSound = SoundManager.PlaySound(selectedSound);
                }
            }
            
        }

        // This runs even without a paintshop. Each disguise applies the ID through whichever of
        // its flags are set, possibly both.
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
    #endregion
}
