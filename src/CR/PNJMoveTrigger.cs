/*
 * Starts a generated car driving when the car from DataRoadworks enters this trigger box, or when
 * TriggerMove is called directly, then removes it once it leaves the screen or a timeout passes.
 * Awake finds the generator and registers SetPNJ, which caches the car, any active trailer and
 * padded bounds, and sets init. FixedUpdate checks nothing until both init and TriggerMove have
 * happened. DestroyCarAndTrigger then force-exits the listed triggers, hands the car to
 * PNJManagerRoadworks as inactive and removes this component.
 */
using System;
using UnityEngine;

using CR.Managers;

using ELLEDEX;
using ELLEDEX.Functions;

namespace CR
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class PNJMoveTrigger : MonoBehaviour, ISoundLoader
    {
        public bool useTrigger = true;
        public float triggerSpeed = 3;
        [Range(-1, 1)] public int triggerDirection = 1;
        [Header("Trigger")]
        public GeneratePNJ generator;
        [Header("Kill trigger at exit")]
        public CarlTriggerBehaviour[] triggersToKill;

        [Header("Sounds")]
        public bool playSoundOnMovingCar = true;
        public float startMovingSoundDelay = 0.5f;
        public string startMovingSound = "SFX/MAIN_GAME/J_CARL_Event_Finished";

        private bool init;
        private WheelJointCarMovement carPnj, carScript;
        private bool isTriggered;

        private Transform remorque;
        private Bounds bounds;

        private float timerToDestroy;

        private void Awake()
        {
            isTriggered = false;
            this.GetComponent<BoxCollider2D>().isTrigger = true;
            if (generator == null)
            {
                // Falls back to a GeneratePNJ among the parent's children; without one, the
                // component removes itself.
                generator = this.transform.parent.GetComponentInChildren<GeneratePNJ>();
                if (generator == null)
                {
                    Debug.LogError("PNJ Generator not assigned to follower script. Please, manually assign", this.gameObject);
                    Destroy(this);
                }
            }
            if (generator != null) { generator.AddOnGeneratedActionOrCallIfAlreadyGenerated(SetPNJ); }
        }

        private void Start()
        {
            if (playSoundOnMovingCar) { SoundManager.LoadSound(startMovingSound); }
        }

        private void FixedUpdate()
        {
            if (!init || !isTriggered) { return; }

            // A triggerDirection of 0 or 1 passes true to OutsideScreenFromOneSide, and -1 passes
            // false.
            var destroyOnLeft = triggerDirection >= 0 ? true : false;
            // With the cache, an active trailer decides the exit: the car alone counts only when
            // no active trailer remains, and the trailer leaving can end it too; otherwise the car
            // is removed after 5 seconds, or after 7 seconds without the cache.
            if (generator.withCache)
            {
                if (ELLEDEX.Functions.ScreenInfo.OutsideScreenFromOneSide(carPnj.transform, bounds, destroyOnLeft, true)
                 && (remorque == null || !remorque.gameObject.activeInHierarchy))
                {
                    DestroyCarAndTrigger();
                }
                else if (remorque != null && remorque.gameObject.activeInHierarchy
                      && ELLEDEX.Functions.ScreenInfo.OutsideScreenFromOneSide(remorque, bounds, destroyOnLeft, true))
                {
                    DestroyCarAndTrigger();
                }
                else
                {
                    timerToDestroy += Time.deltaTime;
                    if (timerToDestroy > 5) { DestroyCarAndTrigger(); }
                }
            }
            else
            {
                if (ELLEDEX.Functions.ScreenInfo.OutsideScreenFromOneSide(carPnj.transform, bounds, destroyOnLeft, true))
                {
                    DestroyCarAndTrigger();
                }
                else
                {
                    timerToDestroy += Time.deltaTime;
                    if (timerToDestroy > 7) { DestroyCarAndTrigger(); }
                }
            }
        }

        /// <summary>
        /// Ignores entries before SetPNJ has run; only a collider whose root is the DataRoadworks
        /// car starts the drive, and only when useTrigger is set.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D col)
        {
            if (!init) { return; }
            carScript = DataRoadworks.GetCar();
            if (useTrigger && carScript && col.transform.root.transform.Equals(DataRoadworks.GetCar().transform))
            {
                TriggerMove();
            }
        }

        private void OnDrawGizmos()
        {
            if (Application.isPlaying && init)
            {
                Gizmos.color = Color.black;
                Gizmos.DrawWireCube(carPnj.transform.position, bounds.size);
            }
        }

        public void LoadSounds()
        {

        }

        public void UnloadSounds()
        {

        }

        public bool KeepSounds()
        {
            return false;
        }

        private void DestroyCarAndTrigger()
        {
            // Null entries are skipped with a warning; each listed trigger is marked manual and
            // force-exited before the car is returned to PNJManagerRoadworks.
            if (triggersToKill.Length > 0)
            {
                for (int i = 0; i < triggersToKill.Length; i++)
                {
                    if (triggersToKill[i] == null) { Debug.LogWarning("empty element in triggers to kill array"); continue; }
                    triggersToKill[i].triggeredManually = true;
                    triggersToKill[i].ExitTrigger(false);
                }
            }
            if (!PNJManagerRoadworks.PNJExists()) { PNJManagerRoadworks.SetPNJCar(carPnj.gameObject); }
            PNJManagerRoadworks.SetPNJCarActive(false);
            // Removes only this component, which stops FixedUpdate; the car object is left to the
            // manager.
            Destroy(this);
        }

        /// <summary>
        /// Called from OnTriggerEnter2D and by MultistateObject.FinalDestroy. It drives at
        /// triggerSpeed in the sign of triggerDirection: speed 3 with direction -1 gives -3, and
        /// direction 0 gives +3 because Mathf.Sign(0) is 1. Disabling the box stops further trigger
        /// entries.
        /// </summary>
        public void TriggerMove()
        {
            if (carPnj == null)
            {
                Debug.LogError("PNJ is not initialized when car entered the trigger, check why");
                return;
            }
            carPnj.SetAutomaticDrive(true, triggerSpeed * Mathf.Sign(triggerDirection));
            this.GetComponent<BoxCollider2D>().enabled = false;
            isTriggered = true;
            if (playSoundOnMovingCar)
            {
                SoundManager.PlaySoundWithDelay(startMovingSound, startMovingSoundDelay, true);
                // The manager's finish sound follows the start sound by 0.5 seconds.
                SoundManager.PlaySoundWithDelay(PNJManagerRoadworks.Instance.pnjInfo.onFinishEventSound, startMovingSoundDelay + 0.5f, true);
            }
        }

        /// <summary>
        /// Uses the trailer's collider bounds when the cache gives an active Remorque child,
        /// otherwise the spine renderer's bounds, then widens the extents: extents (2, 1) become
        /// (3.5, 1.5), so the box grows by 3 units across and 1 unit up.
        /// </summary>
        private void SetPNJ()
        {
            carPnj = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();

            if (carPnj)
            {
                remorque = generator.withCache ? carPnj.transform.Find("Remorque") : null;
                bounds = remorque != null && remorque.gameObject.activeInHierarchy ? remorque.GetComponent<Collider2D>().bounds : carPnj.spineTransform.GetComponent<Renderer>().bounds;
                var extents = bounds.extents;
                extents.x += 1.5f;
                extents.y += 0.5f;
                bounds.extents = extents;
                init = true;
            }
            else
            {
                Debug.LogError("Car PNJ could not be found, check why");
            }
        }
    }
}
