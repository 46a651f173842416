/*
 * Plays a looping hint: objectToMove fades in, glides to endPos, fades out and snaps back to its
 * start. Each new cycle is launched from Update after the previous chain of CCTween callbacks
 * finishes.
 */
using UnityEngine;
using EvraLio.Functions;

public class TutorialPlaceSpawnedObject : MonoBehaviour
{
    public bool animate;
    public float animationTime = 1f;
    public float delay = 0.25f;
    public float alphaTime = 0.2f;
    public float minTimeToShowTutorial = 3f;

    public GameObject objectToMove;
    public Transform endPos;
    Vector3 startPos;

    private bool continueAnimation = true;

    float timer;

    void Start()
    {
        // The start point is captured once, and every cycle snaps back to it.
        startPos = objectToMove.transform.position;
    }

    void Update()
    {
        timer += Time.deltaTime;
        timer = Mathf.Max(timer, 100f);

        if (animate || timer < minTimeToShowTutorial)
        {
            // continueAnimation is cleared when a cycle launches and set again only by the final
            // callback, so cycles don't overlap.
            if (continueAnimation && objectToMove != null && endPos != null)
            {
                CCTween.Launch(LeanTween.alpha(objectToMove, 1f, alphaTime).setEaseInSine().setDelay(delay), () =>
                    {
                        CCTween.Launch(LeanTween.move(objectToMove, endPos.position, animationTime).setEaseInOutSine(), () =>
                        {
                            CCTween.Launch(LeanTween.alpha(objectToMove, 0f, alphaTime).setEaseInSine(), () =>
                                {
                                    continueAnimation = true;
                                    objectToMove.transform.position = startPos;
                                });
                        });
                    });
                continueAnimation = false;
                timer = 0f;
            }
        }
    }
}
