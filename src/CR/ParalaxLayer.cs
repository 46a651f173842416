/*
 * Builds a horizontal row of randomly picked prefabs as children of this layer. Clouds are
 * scattered with random gaps, heights, sizes and alpha; other pieces are laid edge to edge by
 * their renderer widths. Each frame, Update shifts the whole layer against the camera for
 * parallax. When loop is on, RepositionAll jumps children that are too far from the car by
 * distanceBetweenAllBlocks, the wrap length Start computed. It is triggered either on a timer or
 * when the car's x falls in a window. A coroutine re-bases the parallax origin relative to the car
 * shortly after Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CR
{
    public class ParalaxLayer : MonoBehaviour
    {
        [Header("Spawns")]
        public int numberOfSpawns = 60;
        public string[] parallaxObjectsPath;

        public Vector3 parallaxOffset;
        public Vector3 startScale = new Vector3(1, 1, 1);
        [Header("Parallax")]
        public Vector2 parallaxMovement = new Vector2(-0.75f, 0f);

        [Header("Clouds")]
        public bool isCloud;
        public bool moveWhenCarIsStopped;
        public Vector2 cloudYRange = new Vector2(0, 40f);
        public Vector2 cloudScaleRange = new Vector2(0.5f, 1.5f);
        public Vector2 cloudDistanceRange = new Vector2(22f, 40f);
        public Vector2 layersDependingOnScale = new Vector2(-81, -81);
        public float cloudSpeed = 0.02f;

        [Header("Loop")]
        public bool loop;
        public bool useCar = true;
        /// <summary>
        /// Compared as an absolute value, so a negative setting behaves the same as its positive
        /// value.
        /// </summary>
        public float repositionIfDistanceFromCarIsBigerThan = 100f;

        public bool useTimeToCalculate = true;
        public float timeToUpdatePositions = 5f;
        /// <summary>
        /// Modulus used by the car-position trigger in Update; repositioning runs while the car's x
        /// lies in the first six units of each such span.
        /// </summary>
        public float distanceTravelledToUpdatePositions = 10f;

        [Header("Read Only")]
        [SerializeField] WheelJointCarMovement car;
        /// <summary>
        /// Wrap length, meaning how far a child jumps when it is recycled to the other end of the
        /// row.
        /// </summary>
        [SerializeField] float distanceBetweenAllBlocks;
        /// <summary>
        /// Each child's x offset from the car, refilled on every non-forced RepositionAll. It is
        /// only allocated when loop is on.
        /// </summary>
        [SerializeField] float[] distances;

        List<GameObject> listOfObjects = new List<GameObject>();

        float xPosProgress;
        /// <summary>
        /// Car x from the last reposition. The large negative start value makes the first
        /// comparison treat the car as moving forward.
        /// </summary>
        float previousXPos = -10000f;
        bool isFirstUpdate = true;
        Transform cameraTransform;
        Vector3 parallaxStartPos;
        Vector3 finalParallax;

        float timer;

        private Quaternion m_quaternionIdentity;

        void Awake()
        {
            this.m_quaternionIdentity = ELLEDEX.Constants.Quaternions.Identity;
        }

        private void OnEnable()
        {
            isFirstUpdate = true;
        }

        // Use this for initialization
        void Start()
        {
            // The layer's scale is forced to one before any children are parented, so each child
            // keeps the localScale it is given.
            transform.localScale = ELLEDEX.Constants.Vectors.One;
            cameraTransform = Camera.main.gameObject.transform;
            // Origin that every parallax offset in Update is measured from.
            parallaxStartPos = transform.position;

            if (isCloud)
            {
                for (int i = 0; i < numberOfSpawns; i++)
                {
                    float xPos = transform.position.x + xPosProgress;
                    float yPos = transform.position.y;
                    // The prefab is picked at random from parallaxObjectsPath and loaded from the
                    // Prefabs folder of the resources manager.
                    GameObject go = Instantiate<GameObject>(ResourcesManager.Load<GameObject>("Prefabs/" + parallaxObjectsPath[UnityEngine.Random.Range(0, parallaxObjectsPath.Length)], AssetBundleInfo.TYPE.PREFABS), new Vector3(xPos, yPos, transform.position.z), Quaternion.identity);
                    go.transform.position = new Vector3(xPos, yPos, transform.position.z);
                    go.transform.rotation = m_quaternionIdentity;

                    // The next cloud starts a random gap further right; the first cloud sits at
                    // the layer's own x.
                    xPosProgress += UnityEngine.Random.Range(cloudDistanceRange.x, cloudDistanceRange.y);
                    go.transform.SetParent(transform);
                    // SetParent keeps the world position, so the random height is added on top of
                    // the layer's y.
                    go.transform.position += Vector3.up * UnityEngine.Random.Range(cloudYRange.x, cloudYRange.y);
                    float newScaleX = UnityEngine.Random.Range(cloudScaleRange.x, cloudScaleRange.y);
                    // For example, a startScale of (1,1,1) and a roll of 0.8 give a cloud at 0.8
                    // size.
                    go.transform.localScale = startScale * newScaleX;
                    //set alpha
                    Color newColor = go.GetComponent<SpriteRenderer>().color;
                    // Needs a SpriteRenderer on the cloud prefab's root; alpha ranges from 0.3 to
                    // 1.
                    newColor.a = UnityEngine.Random.Range(0.3f, 1f);
                    go.GetComponent<SpriteRenderer>().color = newColor;

                    listOfObjects.Add(go);
                }
            }
            else
            {
                for (int i = 0; i < numberOfSpawns; i++)
                {
                    float xPos = transform.position.x + xPosProgress;
                    GameObject go = Instantiate<GameObject>(ResourcesManager.Load<GameObject>("Prefabs/" + parallaxObjectsPath[UnityEngine.Random.Range(0, parallaxObjectsPath.Length)], AssetBundleInfo.TYPE.PREFABS), new Vector3(xPos, transform.position.y, transform.position.z), Quaternion.identity);
                    go.transform.position = new Vector3(xPos, transform.position.y, transform.position.z);
                    go.transform.rotation = m_quaternionIdentity;
                    go.transform.localScale = startScale;

                    float instanceScale = 0f;
                    // The width comes from the root renderer. When the root has no renderer, or
                    // its bounds are zero wide, the first child's renderer is used. Bounds are in
                    // world units after the scale was set.
                    Renderer render = go.transform.GetComponent<Renderer>();
                    if (render)
                    {
                        if (render.bounds.size.x != 0f)
                        {
                            instanceScale = render.bounds.size.x;
                        }
                        else
                        {
                            instanceScale = go.transform.GetChild(0).GetComponent<Renderer>().bounds.size.x;
                        }
                    }
                    else
                    {
                        instanceScale = go.transform.GetChild(0).GetComponent<Renderer>().bounds.size.x;
                    }

                    //Offset for safety
                    xPosProgress += (instanceScale - 0.05f);
                    // Adds up full widths, while the x position above advances 0.05 less per
                    // piece.
                    distanceBetweenAllBlocks += instanceScale;

                    go.transform.SetParent(transform);
                    listOfObjects.Add(go);
                }
            }

            if (!isCloud)
            {
                // For 60 pieces, each 10 wide, the layout advances 9.95 per piece, and the wrap
                // length is 600 - 6 = 594.
                distanceBetweenAllBlocks -= numberOfSpawns * 0.1f;
            }
            else
            {
                // For clouds the wrap length is the span from first cloud to one gap past the last,
                // so a wrapped cloud lands just past the far end.
                distanceBetweenAllBlocks = Mathf.Abs(xPosProgress);
            }

            if (loop)
            {
                // Sized by numberOfSpawns, which matches listOfObjects because Start adds one
                // child per spawn.
                distances = new float[numberOfSpawns];
                if (useCar)
                {
                    // Takes the car from the data manager, or searches the scene if the manager
                    // has none.
                    car = Managers.DataRoadworks.GetCar();

                    if (car == null)
                    {
                        car = FindObjectOfType<WheelJointCarMovement>();
                    }

                    StartCoroutine(PlaceStartOffsetDependingOnCar());
                }
                // Resets the sentinel so the first reposition counts as forward movement.
                this.previousXPos = -10000f;
            }
        }

        void Update()
        {
            //Default parallax from Game Dev Guide

            finalParallax = parallaxStartPos + parallaxOffset;
            // This is the parallax shift. With parallaxMovement.x = 0.5, start x 0 and camera x
            // 20, the layer ends at offset + 10.
            finalParallax.x -= (parallaxStartPos.x - cameraTransform.position.x) * parallaxMovement.x;
            finalParallax.y -= (parallaxStartPos.y - cameraTransform.position.y) * parallaxMovement.y;
            // Depth stays at the start z even if an offset sets a different z.
            finalParallax.z = parallaxStartPos.z;
            transform.position = finalParallax;

            //Additional configuration
            if (isCloud && moveWhenCarIsStopped)
            {
                for (int i = 0; i < listOfObjects.Count; i++)
                {
                    Vector3 auxiliar = listOfObjects[i].transform.position;
                    // Drift speed depends on the cloud's size relative to startScale. With
                    // startScale.x 1, a 0.5 cloud gets a factor of 0.6 and a 1.5 cloud gets -0.4,
                    // so the larger cloud drifts the opposite way. With the default
                    // parallaxMovement.y of 0 there is no vertical drift.
                    auxiliar.x -= parallaxMovement.x * cloudSpeed * Time.deltaTime * (startScale.x - listOfObjects[i].transform.localScale.x + 0.1f);
                    auxiliar.y -= parallaxMovement.y * cloudSpeed * Time.deltaTime * (startScale.y - listOfObjects[i].transform.localScale.y + 0.1f);
                    listOfObjects[i].transform.position = auxiliar;
                }
            }

            //Looping
            if (loop)
            {
                if (useTimeToCalculate)
                {
                    //Repositions depending on time
                    timer += Time.deltaTime;
                    // The timer restarts on each reposition, so it runs once every
                    // timeToUpdatePositions seconds.
                    if (timer > timeToUpdatePositions)
                    {
                        timer = 0f;
                        RepositionAll();
                    }
                }
                else
                {
                    if (car == null && useCar)
                    {
                        car = Managers.DataRoadworks.GetCar();
                    }

                    float carPosition = car != null ? car.transform.position.x : 0f;
                    // Integer part of the car's distance into the current span. With a span of 10,
                    // car x 123.4 gives 3, which repositions, while x 127 gives 7, which waits.
                    // The absolute value makes x = -3.4 also give 3.
                    int issue = (int)Mathf.Abs(carPosition % distanceTravelledToUpdatePositions);

                    // While car is null this path never repositions, whether or not useCar is set.
                    if (issue <= 5 && car != null)
                    {
                        if (useCar && Mathf.Abs(car.velocitySqrMagnitude) < 5f)
                        {
                            //Doesn't reposition if the car is nearly stopped
                            return;
                        }
                        RepositionAll();
                    }
                    else
                    {
                        //Doesn't reposition until the next sequence
                    }
                }
            }
        }

        /// <summary>
        /// When forceReposition is set, every child moves forward one wrap length without any
        /// distance check. The calls in this class pass nothing, so they always take the distance
        /// path.
        /// </summary>
        void RepositionAll(bool forceReposition = false)
        {
            if (car == null && useCar)
            {
                car = Managers.DataRoadworks.GetCar();
                if (car == null)
                {
                    return;
                }
            }

            // Without a car, distances are measured from x = 0.
            float positionOfCheckingCar = car != null && useCar ? car.transform.position.x : 0f;
            int arraySize = listOfObjects.Count;

            if (forceReposition)
            {
                for (int i = 0; i < arraySize; i++)
                {
                    RepositionInstance(listOfObjects[i], true);
                }
            }
            else
            {
                // The car counts as moving forward when its x hasn't dropped, or when it is nearly
                // stopped. For example, car x 500, a child at 390 and a threshold of 100 give a
                // distance of -110, so the child jumps to 390 + 594 = 984.
                if (previousXPos <= positionOfCheckingCar || (useCar && car.velocitySqrMagnitude < 2f))
                {
                    //Forwards
                    for (int i = 0; i < arraySize; i++)
                    {
                        distances[i] = listOfObjects[i].transform.position.x - positionOfCheckingCar;
                        if (distances[i] < -Mathf.Abs(repositionIfDistanceFromCarIsBigerThan))
                        {
                            RepositionInstance(listOfObjects[i], true);
                        }
                    }
                }
                else
                {
                    //Backwards
                    for (int i = 0; i < arraySize; i++)
                    {
                        distances[i] = listOfObjects[i].transform.position.x - positionOfCheckingCar;
                        // When the car moves backward, children more than the threshold ahead of
                        // it jump back by one wrap length.
                        if (distances[i] > Mathf.Abs(repositionIfDistanceFromCarIsBigerThan))
                        {
                            RepositionInstance(listOfObjects[i], false);
                        }
                    }
                }
            }
            // Without a car this stores -1000, so the next check (0 >= -1000) is treated as
            // forward.
            previousXPos = car != null && useCar ? car.transform.position.x : -1000f;
        }

        /// <summary>
        /// Waits 0.12 s, then moves the parallax origin 200 units behind the car's x, keeping y and
        /// z. For example, a car at x 1000 gives an origin x of 800.
        /// </summary>
        IEnumerator PlaceStartOffsetDependingOnCar()
        {
            if (car == null || !useCar)
            {
                yield break;
            }
            WaitForSeconds wfs = new WaitForSeconds(0.12f);
            yield return wfs;
            Vector3 pos = transform.position;
            pos.x = car.transform.position.x - 200f;
            parallaxStartPos = pos;
        }

        /// <summary>
        /// Moves only x, by the full wrap length, so the child lands at the opposite end of the
        /// row.
        /// </summary>
        void RepositionInstance(GameObject go, bool goingForward)
        {
            Vector3 newPosition = go.transform.position;

            if (goingForward)
            {
                newPosition.x += distanceBetweenAllBlocks;
            }
            else
            {
                newPosition.x -= distanceBetweenAllBlocks;
            }

            go.transform.position = newPosition;
        }
    }
}
