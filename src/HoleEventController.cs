/*
 * Drives the hole-filling effect from one 0–1 value, effect, which sets the fill shader cutoff and
 * moves a text transform between two local heights. It runs in the editor too, so changing effect
 * there previews the result. Tweens, the auto-finish and the finish action happen only in play
 * mode. Each AddMud call tweens effect up by sumEffect. Ten seconds after startEvent is set, the
 * rest is tweened to 1, and reaching 1 triggers the PNJ move once.
 */
using UnityEngine;
using EvraLio.Functions;

[ExecuteInEditMode]
public class HoleEventController : MonoBehaviour
{
    public FillTextureShaderController fillHoleController;
    public Transform goingUpTextTransform;
    public Vector2 minMaxLocalPosGoingUp;
    public ZippyTerrain2D colline;
    public PNJMoveTrigger movePNJ;
    [Range(0f, 1f)]
    public float effect;
    private bool finished = false;
    public bool startEvent;
    private float autoFinishTimer = 0;
    private bool autoFinishStarted = false;

    public float sumEffect = 0.01f;
    public float sumTime = 0.2f;

    void Start()
    {
        Invoke("LateStart", 0.5f);
    }

    /// <summary>
    /// Half a second after start, the hill is pushed back to local z = 5.
    /// </summary>
    void LateStart()
    {
        autoFinishTimer = 0;

        if (colline)
        {
            Vector3 pos = colline.transform.localPosition;
            pos.z = 5;
            colline.transform.localPosition = pos;
        }
    }

    void Update()
    {
        // Clamped every frame, editor included.
        effect = Mathf.Clamp(effect, 0, 1);

        if (Application.isPlaying && finished)
            return;

        if (Application.isPlaying && startEvent && !finished)
        {
            autoFinishTimer += Time.deltaTime;

            if (autoFinishTimer > 10 && !autoFinishStarted)
            {
                // The flag keeps the ten-second fallback tween from launching more than once; its
                // callback also calls FinishEvent.
                autoFinishStarted = true;
                AutoFinishEvent(FinishEvent);
            }
        }


        if (fillHoleController)
            fillHoleController.cutoff = effect;

        if (goingUpTextTransform)
        {
            // Maps effect from 0–1 into the x–y range of minMaxLocalPosGoingUp to place the text.
            float newY = ELLEDEX.Functions.Math.TransformValueInNewRange(effect, 0, 1, minMaxLocalPosGoingUp.x, minMaxLocalPosGoingUp.y);
            Vector3 newPos = goingUpTextTransform.localPosition;
            newPos.y = newY;
            goingUpTextTransform.localPosition = newPos;
        }

        if (effect >= 1)
            FinishEvent();
    }

    public void AddMud()
    {
        if (!Application.isPlaying)
            return;

        // Tweens from the current effect; with sumEffect 0.01, a call at 0.4 moves it to 0.41 over
        // sumTime seconds.
        CCTween.Launch(LeanTween.value(gameObject, effect, effect + sumEffect, sumTime).setOnUpdate((float value) =>
        {
            effect = value;
        }).setEaseInSine(), null);
    }

    public void AutoFinishEvent(System.Action callback)
    {
        if (!Application.isPlaying)
            return;

        CCTween.Launch(LeanTween.value(gameObject, effect, 1, 1).setOnUpdate((float value) =>
        {
            effect = value;
        }).setEaseInOutSine(), callback);
    }

    void FinishEvent()
    {
        // Both the effect check and the auto-finish callback call this, so finished lets the PNJ
        // move trigger only once.
        if (!Application.isPlaying || finished)
            return;

        movePNJ.TriggerMove();
        finished = true;
    }
}
