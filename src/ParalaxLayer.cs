/*
 * Drives one parallax background layer. Start spawns numberOfSpawns random sprites from Resources
 * as children: either clouds scattered with random gaps, heights, scales and transparency, or
 * tiles laid edge to edge. It also records the total strip length. Each frame the layer moves by a
 * fraction of the camera's travel since start. When looping, children that fall too far behind or
 * ahead of the car's x are shifted by the strip length so the strip wraps around; this runs on a
 * timer or inside a window of each distance step, plus five passes after each enable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParalaxLayer : MonoBehaviour {

    #region public members
    [HeaderAttribute("Clouds")]
    public bool isCloud;
    public bool moveWhenCarIsStopped;

    [HeaderAttribute("Spawns")]
    public int numberOfSpawns = 60;
    public Vector3 startScale = new Vector3(1, 1, 1);
    [HeaderAttribute("Loop")]
    public bool loop;
    [HeaderAttribute("Parallax")]
    public Vector2 parallaxMovement = new Vector2(-0.75f, 0);
    public Vector2 cloudYRange = new Vector2(0, 40);
    public Vector2 cloudScaleRange = new Vector2(0.5f, 1.5f);
    public Vector2 cloudDistanceRange = new Vector2(22, 40);
    public Vector2 layersDependingOnScale = new Vector2(-81, -81);
    public float cloudSpeed = 0.02f;
    public bool useCar = true;
    public float repositionIfDistanceFromCarIsBigerThan = 100f;
    public bool useTimeToCalculate = true;
    public float timeToUpdatePositions = 5;
    public float distanceTravelledToUpdatePositions = 10;
    public string[] parallaxObjectsPath;
    public Vector3 parallaxOffset;
    #endregion

    #region private members
    private List<GameObject> listOfObjects = new List<GameObject>();

    [HeaderAttribute("Read Only")]
    [SerializeField]
    WheelJointCarMovement car;
    [SerializeField]
    float distanceBetweenAllBlocks = 0;
    [SerializeField]
    float[] distances;

    private float xPosProgress;
    private Transform cameraTransform;
    private Vector3 parallaxStartPos;
    private Vector3 finalParallax;
    private float timer;

    /// <summary>
    /// A far-left starting value, so the first RepositionAll takes the forward branch.
    /// </summary>
    private float previousXPos = -10000;

    private bool isFirstUpdate = true;
    #endregion

    /// <summary>
    /// Rearmed on each enable, so the catch-up coroutine runs again in the next Update.
    /// </summary>
    private void OnEnable() {
        isFirstUpdate = true;
    }

    // Use this for initialization
    void Start() {
        // A unit parent scale keeps each child's size equal to startScale times its own factor.
        transform.localScale = Vector3.one;
        cameraTransform = Camera.main.gameObject.transform;
        parallaxStartPos = transform.position;
        if (isCloud) {
            for (int i = 0; i < numberOfSpawns; i++) {
                float currentPos = transform.position.x + xPosProgress;
                float yPos = transform.position.y;
                GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/" + parallaxObjectsPath[Random.Range(0, parallaxObjectsPath.Length)]),
                        new Vector3(currentPos, yPos, transform.position.z), Quaternion.identity);
                xPosProgress += Random.Range(cloudDistanceRange.x, cloudDistanceRange.y);

                go.transform.SetParent(transform);
                go.transform.position += Vector3.up * Random.Range(cloudYRange.x, cloudYRange.y);
                float scale = Random.Range(cloudScaleRange.x, cloudScaleRange.y);
                go.transform.localScale = startScale * scale;
                Color afterColor = go.GetComponent<SpriteRenderer>().color;
                afterColor.a = Random.Range(0.3f, 1f);
                go.GetComponent<SpriteRenderer>().color = afterColor;
                listOfObjects.Add(go);
            }
        } else {
            for (int i = 0; i < numberOfSpawns; i++) {
                float currentPos = transform.position.x + xPosProgress;
                GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/" + parallaxObjectsPath[Random.Range(0, parallaxObjectsPath.Length)]),
                        new Vector3(currentPos, transform.position.y, transform.position.z), Quaternion.identity);
                go.transform.localScale = startScale;
                // Each tile steps by its width minus 0.1, so neighbours overlap slightly. The same
                // 0.1 per tile is subtracted from the total below, so three tiles 10 wide give a
                // strip length of 29.7, matching the steps.
                xPosProgress += go.transform.GetComponent<SpriteRenderer>().bounds.size.x - 0.1f;
                distanceBetweenAllBlocks += go.GetComponent<SpriteRenderer>().bounds.size.x;
                go.transform.SetParent(transform);
                listOfObjects.Add(go);

            }
        }

        if (!isCloud) {
            distanceBetweenAllBlocks -= numberOfSpawns * 0.1f;
        } else {
            // Clouds use the summed random gaps, including the gap after the last cloud, so
            // wrapped clouds keep their spacing.
            distanceBetweenAllBlocks = Mathf.Abs(xPosProgress);
        }


        // Without loop, distances and the car are never set up, and Update skips all
        // repositioning.
        if (!loop) {
            return;
        }

        distances = new float[numberOfSpawns];

        if (useCar) {
            car = SaveParams.GetCar();
            if (car == null) {
                car = FindObjectOfType<WheelJointCarMovement>();
            }
        }

        previousXPos = -10000;
    }

    // Update is called once per frame
    void Update() {

        finalParallax = parallaxStartPos + parallaxOffset;
        // The layer follows the camera's travel since start, scaled by parallaxMovement: with an x
        // factor of -0.75, start x 0 and camera x 100, x becomes 0 - (0 - 100) × -0.75 = -75, plus
        // the offset.
        finalParallax.x -= (parallaxStartPos.x - cameraTransform.position.x) * parallaxMovement.x;
        finalParallax.y -= (parallaxStartPos.y - cameraTransform.position.y) * parallaxMovement.y;
        finalParallax.z = parallaxStartPos.z;
        transform.position = finalParallax;

        if (isCloud && moveWhenCarIsStopped) {
            for (int i = 0; i < listOfObjects.Count; i++) {
                Vector3 parentPos = listOfObjects[i].transform.position;
                // Drift scales with startScale.x - scale + 0.1: a cloud at scale 0.5 under
                // startScale 1 uses 0.6, while scales above startScale.x + 0.1 reverse the
                // direction.
                parentPos.x -= (parallaxMovement.x * cloudSpeed * Time.deltaTime * (startScale.x - listOfObjects[i].transform.localScale.x + 0.1f));
                parentPos.y -= (parallaxMovement.y * cloudSpeed * Time.deltaTime * (startScale.y - listOfObjects[i].transform.localScale.y + 0.1f));
                listOfObjects[i].transform.position = parentPos;
            }
        }

        if (loop) {
            if (isFirstUpdate) {
                StartCoroutine(FirstUpdateCoroutine());
                isFirstUpdate = false;
            }
            // change when using cars or not
            if (useTimeToCalculate) {
                timer += Time.deltaTime;
                if (timer > timeToUpdatePositions) {
                    timer = 0;
                    RepositionAll();
                }
            } else {
                if (car == null && useCar) {
                    car = SaveParams.GetCar();
                }
                float currentPosition = car != null ? car.transform.position.x : 0;

                // Takes the integer part of the car's x modulo the step: with step 10, x 123.4
                // gives 3 and repositions, while x 127 gives 7 and does not. A step of 6 or less
                // always passes.
                int intVersion = (int)Mathf.Abs(currentPosition % distanceTravelledToUpdatePositions);
                if (intVersion <= 5 && car != null) {
                    // A car with a squared speed below 5 skips repositioning.
                    if (useCar && Mathf.Abs(car.velocitySqrMagnitude) < 5) {
                        return;
                    }
                    RepositionAll();
                }
            }
        }

    }

    void RepositionAll() {
        if (car == null && useCar) {
            car = SaveParams.GetCar();
            if (car == null) {
                return;
            }
        }

        float currentPosition = car != null && useCar ? car.transform.position.x : 0;
        // The forward branch runs when the car hasn't moved left since the last pass or is nearly
        // stopped; objects more than the threshold behind then jump ahead by the strip length.
        // With threshold 100 and car x 500, an object at 380 (distance -120) moves forward.
        // Otherwise, objects too far ahead jump back.
        if (previousXPos <= currentPosition || (useCar && car.velocitySqrMagnitude < 2)) {
            for (int i = 0; i < listOfObjects.Count; i++) {
                distances[i] = listOfObjects[i].transform.position.x - currentPosition;
                if (distances[i] < -Mathf.Abs(repositionIfDistanceFromCarIsBigerThan)) {
                    RepositionInstance(listOfObjects[i], true);
                }
            }
        } else {
            for (int i = 0; i < listOfObjects.Count; i++) {
                distances[i] = listOfObjects[i].transform.position.x - currentPosition;
                if (distances[i] > Mathf.Abs(repositionIfDistanceFromCarIsBigerThan)) {
                    RepositionInstance(listOfObjects[i], false);
                }
            }
        }
        // Set to -1000 when not following a car.
        previousXPos = car != null && useCar ? car.transform.position.x : -1000;
    }

    /// <summary>
    /// Five passes, one per frame end, let the strip catch up after enabling even when the car is
    /// far from the spawned objects.
    /// </summary>
    IEnumerator FirstUpdateCoroutine() {
        WaitForEndOfFrame wef = new WaitForEndOfFrame();
        for (int i = 0; i < 5; i++) {
            RepositionAll();
            yield return wef;
        }

    }

    /// <summary>
    /// Shifts one object by the whole strip length, which keeps its place in the repeating pattern.
    /// </summary>
    void RepositionInstance(GameObject go, bool goingForward) {

        Vector3 finalPos = go.transform.position;
        if (goingForward) {
            finalPos.x += distanceBetweenAllBlocks;
        } else {
            finalPos.x -= distanceBetweenAllBlocks;
        }
        go.transform.position = finalPos;
    }
}
