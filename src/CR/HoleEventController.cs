/*
 * Shows a hole filling up from a single 0–1 value, effect. Each AddMud tweens it up by sumEffect,
 * and Update feeds it to the fill shader's cutoff and to the local y of a rising text. When effect
 * reaches 1, or when play auto-fills it over one second 10 seconds after startEvent is set,
 * FinishEvent triggers the PNJ move. It runs in edit mode so effect can be previewed, but tweens
 * and finishing act only while playing; LateStart colours the ground half a second after Start.
 */
using UnityEngine;

namespace CR
{
    [ExecuteInEditMode]
    public class HoleEventController : MonoBehaviour
    {
        public FillTextureShaderController fillHoleController;
        public Transform goingUpTextTransform;
        public Vector2 minMaxLocalPosGoingUp;

        public ZippyTerrain2D colline;
        public PNJMoveTrigger movePNJ;
        [Range(0, 1)]
        public float effect;
        bool finished;
        public bool startEvent;

        public Renderer[] groundRenderers;

        /// <summary>
        /// With sumEffect 0.01 it takes 100 AddMud calls to reach 1 without the auto-finish.
        /// </summary>
        public float sumEffect = 0.01f;
        public float sumTime = 0.2f;
        float autoFinishTimer;
        bool autoFinishLaunched;

        void Start()
        {
            // Invoke finds LateStart by name, so the method must keep this name.
            Invoke("LateStart", .5f);
        }

        void LateStart()
        {
            autoFinishTimer = 0;
            if (colline)
            {
                Vector3 pos = colline.transform.localPosition;
                pos.z = 5;
                colline.transform.localPosition = pos;
            }

            Color groundColor = Singleton<Managers.DataRoadworks>.Instance.gameData.isChristmas ? Singleton<Managers.DataRoadworks>.Instance.gameData.christmasGroundColor : Singleton<Managers.DataRoadworks>.Instance.gameData.groundColor;

            fillHoleController.GetComponent<Renderer>().material.SetColor("_Color2", groundColor);
            // Each renderer is tinted through the first matching path: SVGRenderer colour, then
            // SpriteRenderer colour, otherwise the _Color of its material, which Unity
            // instantiates per renderer.
            for (int i = 0; i < groundRenderers.Length; i++)
            {
                if (groundRenderers[i].GetComponent<SVGImporter.SVGRenderer>())
                {
                    groundRenderers[i].GetComponent<SVGImporter.SVGRenderer>().color = groundColor;
                }
                else if (groundRenderers[i].GetComponent<SpriteRenderer>())
                {
                    groundRenderers[i].GetComponent<SpriteRenderer>().color = groundColor;
                }
                else
                {
                    groundRenderers[i].material.SetColor("_Color", groundColor);
                }
            }
        }


        // Update is called once per frame
        void Update()
        {
            // Clamped every frame, in edit mode too, so an AddMud ending past 1, e.g. 0.995 +
            // 0.01, is held at 1.
            effect = Mathf.Clamp(effect, 0, 1);
            if (Application.isPlaying && finished)
                return;
            if (Application.isPlaying && startEvent && !finished)
            {
                autoFinishTimer += Time.deltaTime;
                // The timer advances only while playing with startEvent set and the event
                // unfinished; autoFinishLaunched stops a second auto-finish tween.
                if (autoFinishTimer > 10 && !autoFinishLaunched)
                {
                    autoFinishLaunched = true;
                    AutoFinishEvent(FinishEvent);
                }
            }

            if (fillHoleController)
            {
                fillHoleController.cutoff = effect;
            }

            if (goingUpTextTransform)
            {
                // effect, its 0..1 range and the two Ys from minMaxLocalPosGoingUp go to
                // TransformValueInNewRange; only the text's local y is replaced.
                float newLocalY = ELLEDEX.Functions.Math.TransformValueInNewRange(effect, 0, 1, minMaxLocalPosGoingUp.x, minMaxLocalPosGoingUp.y);
                Vector3 smoothedTextPos = goingUpTextTransform.localPosition;
                smoothedTextPos.y = newLocalY;
                goingUpTextTransform.localPosition = smoothedTextPos;
            }

            if (effect >= 1)
            {
                FinishEvent();
            }
        }

        public void AddMud()
        {
            if (!Application.isPlaying) return;
            // The tween starts from effect as it stands at the call and ends sumEffect higher over
            // sumTime seconds.
            ELLEDEX.Tween.Launch(LeanTween.value(gameObject, effect, effect + sumEffect, sumTime)
                .setOnUpdate(
                (float value) =>
                {
                    effect = value;
                    return;
                })
                .setEaseInSine());
        }

        public void AutoFinishEvent(System.Action callback)
        {
            if (!Application.isPlaying) return;
            // Tweens from the current effect to 1 over one second, passing callback to
            // Tween.Launch.
            ELLEDEX.Tween.Launch(LeanTween.value(gameObject, effect, 1, 1f)
                .setOnUpdate(
                (float value) =>
                {
                    effect = value;
                    return;
                })
                .setEaseInOutSine(), callback);
        }

        void FinishEvent()
        {
            if (!Application.isPlaying) return;
            // finished blocks further Update work and repeated calls, so TriggerMove is called
            // once, whether from Update or the auto-finish tween callback.
            if (finished) return;
            movePNJ.TriggerMove();
            finished = true;
        }
    }
}
