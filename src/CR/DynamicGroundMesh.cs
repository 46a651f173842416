/*
 * Builds a deformable 2D ground mesh from meshCurve and keeps two height arrays:
 * desiredVerticesList, the target shape changed by eating, growing and erosion, and verticesList,
 * the shown shape that eases toward it. After 0.3 s TempStart generates the arrays, mesh and
 * collider and sets init; from then Update runs erosion, easing and mesh refresh only while on
 * screen and for xTimes frames after the last edit, rebuilding the polygon collider on a slower
 * timer. EatGround, UniformGrow and the trigger handler reset that frame count. In edit mode,
 * ticking calculate regenerates the ground.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CR
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [ExecuteInEditMode]
    public class DynamicGroundMesh : MonoBehaviour
    {
        /// <summary>
        /// When set, erosion, easing and mesh refresh run only on even currentCallIndex values,
        /// while the collider timer and the frame count still advance on every qualifying frame.
        /// </summary>
        public bool updateOneFromOutOfTwo;


        //Ground curve to create mesh
        public float scaleFactor = 1;
        public int width = 40;
        /// <summary>
        /// Number of surface samples; the vertex arrays hold divisions + 2 points, with a base
        /// corner at each end that no edit loop moves.
        /// </summary>
        public int divisions = 40;
        public AnimationCurve meshCurve;
        /// <summary>
        /// Upper bound for each shown height, sampled like meshCurve; the lower bound is 0.1 ×
        /// scaleFactor.
        /// </summary>
        public AnimationCurve meshCurveMax;

        //Deformable ground
        public float erosionDistance = 1.3f;
        /// <summary>
        /// EatGround touches i from -(int)(r/2) up to but excluding (int)(r/2): r = 8 covers 8
        /// samples, r = 3 only 2.
        /// </summary>
        public int eatRadius = 8;
        public float eatForce = 3;
        public int growRadius = 3;
        public float growForce = .5f;
        /// <summary>
        /// Sampled at j × 0.15 / radius, so only the curve's inputs from 0 to just under 0.15 are
        /// used.
        /// </summary>
        public AnimationCurve eatCurve;

        public GameObject throwMudPrefab;
        public GameObject currentMudPrefab;

        /// <summary>
        /// Event grounds ignore the fill objects and react only to the named tool colliders while
        /// an event runs.
        /// </summary>
        public bool isForEvent;

        //Private var
        Vector2[] verticesList;
        Vector2[] desiredVerticesList;
        Mesh mesh;

        /// <summary>
        /// Erosion timer; it falls by 25 × divisions per second, so with 40 divisions at 60 fps it
        /// drops about 16.7 per frame and a pair is checked every frame.
        /// </summary>
        float currentTimerScroch;
        float maxTimerScroch = 1;
        int currentScroch = 1;

        float currentColliderUpdateTimer;
        float[] yVelocity;

        WheelJointCarMovement carScript;

        /// <summary>
        /// Frames processed since the last edit; Update stops the work once it reaches xTimes (50).
        /// </summary>
        int currentCallIndex;

        [Header("Sounds")]
        public string[] eatGroundSounds;
        /// <summary>
        /// Starting above 0.5 lets the first edit play a sound at once; the clamp in Update keeps
        /// it from growing without bound.
        /// </summary>
        float eatSoundTimer = 1;

        /// <summary>
        /// Also selects UpdateMesh's path: while false it builds a new mesh with triangles,
        /// afterwards it only moves vertices.
        /// </summary>
        bool init;

        int xTimes = 50;

        public bool calculate;

        // Use this for initialization
        void Start()
        {
            if (Application.isPlaying)
            {
                ELLEDEX.SoundManager.LoadSounds(eatGroundSounds);
                StartCoroutine(TempStart());
            }
        }

        IEnumerator TempStart()
        {
            yield return new WaitForSeconds(0.3f);
            carScript = Managers.DataRoadworks.GetCar();
            // Generation runs first because the later steps index the arrays it creates; init is
            // set afterwards so that the first UpdateMesh triangulates.
            GenerateGroundMesh();
            GroundScorche();
            GroundPhysics();
            UpdateCollider();
            init = true;

            if (Singleton<Managers.DataRoadworks>.Instance.gameData != null)
            {
                Color groundColor = Singleton<Managers.DataRoadworks>.Instance.gameData.isChristmas ? Singleton<Managers.DataRoadworks>.Instance.gameData.christmasGroundColor : Singleton<Managers.DataRoadworks>.Instance.gameData.groundColor;
                // sharedMaterial is the asset shared by every renderer using it, so the colour
                // applies to all of them.
                GetComponent<Renderer>().sharedMaterial.SetColor("_Diffusecolor", groundColor);
            }
        }

        // Update is called once per frame
        void Update()
        {

            if (!Application.isPlaying)
            {
                if (calculate)
                {
                    ResetGround();
                    calculate = false;
                }
                return;
            }


            if (!init)
                return;

            eatSoundTimer += Time.deltaTime;
            eatSoundTimer = Mathf.Clamp(eatSoundTimer, 0, 10);

            if (currentCallIndex < xTimes && ELLEDEX.Functions.ScreenInfo.IsInsideScreen(transform, transform.GetComponent<Collider2D>().bounds, true))
            {
                if (updateOneFromOutOfTwo && currentCallIndex % 2 == 0)
                {
                    GroundScorche();
                    GroundPhysics();
                    UpdateMesh();
                }
                else if (!updateOneFromOutOfTwo)
                {
                    GroundScorche();
                    GroundPhysics();
                    UpdateMesh();
                }
                // The collider path is rebuilt at most about every 0.8 s, and only while the mesh
                // is still being updated.
                currentColliderUpdateTimer -= 1 * Time.deltaTime;
                if (currentColliderUpdateTimer < 0)
                {
                    UpdateCollider();
                    currentColliderUpdateTimer = .8f;
                }
                currentCallIndex++;
            }
        }

        public void ResetGround()
        {
            GenerateGroundMesh();
            GroundScorche();
            GroundPhysics();
            UpdateCollider();
        }


        void OnTriggerEnter2D(Collider2D coll)
        {

            // On a non-event ground, a tool, plank or mud-check object raises the whole surface
            // and is destroyed.
            if (coll.gameObject.layer == (int)CustomLayers.TOOL || coll.gameObject.layer == (int)CustomLayers.WOOD_PLANK || coll.gameObject.layer == (int)CustomLayers.MUD_CHECK)
            {
                if (!isForEvent)
                {
                    currentCallIndex = 0;
                    UniformGrow();
                    Destroy(coll.gameObject);
                }
            }

            if (Managers.DataRoadworks.GetCar() == null)
                return;
            if (carScript == null)
                carScript = Managers.DataRoadworks.GetCar();

            // Event hits count only while eventState is even; each handled hit increments it, so
            // from 0 one hit moves it to 1 and later hits are ignored until it is even again.
            if (carScript.currentEvent != null && carScript.currentEvent.eventState % 2 == 0 && isForEvent)
            {
                if (coll.gameObject.name == "Pince")
                {
                    ELLEDEX.Tween.Launch(LeanTween.rotateZ(coll.transform.Find("Pince_right").gameObject, -42, 0.5f).setEaseInOutCirc());
                    ELLEDEX.Tween.Launch(LeanTween.rotateZ(coll.transform.Find("Pince_left").gameObject, 42, 0.5f).setEaseInOutCirc());
                    // The looping ping-pong scale on bumpFeedbackTransform2 starts only on the
                    // first hit, when eventState is 0.
                    if (carScript.currentEvent.bumpFeedbackTransform2 != null && carScript.currentEvent.eventState == 0)
                    {
                        carScript.currentEvent.bumpFeedbackTween2 = ELLEDEX.Tween.Launch(LeanTween.scale(carScript.currentEvent.bumpFeedbackTransform2.gameObject, carScript.currentEvent.bumpFeedbackStartScale2 * carScript.currentEvent.bumpFeedbackForce, 0.5f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong());
                    }
                    EatGround(coll.transform.position, false);
                    carScript.currentEvent.eventState++;
                }
                if (coll.gameObject.name == "BoutDePelle")
                {
                    if (carScript.currentEvent.bumpFeedbackTransform2 != null && carScript.currentEvent.eventState == 0)
                    {
                        carScript.currentEvent.bumpFeedbackTween2 = ELLEDEX.Tween.Launch(LeanTween.scale(carScript.currentEvent.bumpFeedbackTransform2.gameObject, carScript.currentEvent.bumpFeedbackStartScale2 * carScript.currentEvent.bumpFeedbackForce, 0.5f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong());
                    }
                    // Eats one unit to the left of the contact point, rotates the event tool, then
                    // spawns mud parented to the colliding object so it moves with it.
                    EatGround(coll.transform.position - new Vector3(1, 0, 0), false);
                    ELLEDEX.Tween.Launch(LeanTween.rotateZ(carScript.currentEvent.toolRB.gameObject, -123, 0.3f).setEaseInOutCirc());
                    carScript.currentEvent.eventState++;

                    GameObject throwMud = Instantiate(throwMudPrefab, coll.transform.position, Quaternion.identity);
                    throwMud.transform.parent = coll.transform;
                    throwMud.gameObject.name = "Mud_Instance";
                    Debug.Log("assigning mud");
                    currentMudPrefab = throwMud;
                }
            }
        }
        /// <summary>
        /// The contact is turned into a sample index by its share of the local mesh width: with
        /// width 40, divisions 40 and scaleFactor 1 the mesh spans x 0..39, so local x 10 maps to
        /// (int)(10 / 39 × 40) = 10. Eating only ever lowers a sample; growing overwrites it.
        /// </summary>
        public void EatGround(Vector2 posToEat, bool grow)
        {
            currentCallIndex = 0;

            Vector2 transformedPos = transform.InverseTransformPoint(posToEat);

            int modRadius;
            if (!grow)
                modRadius = eatRadius;
            else
                modRadius = growRadius;

            if (eatSoundTimer > .5f)
            {
                ELLEDEX.SoundManager.PlayRandomSound(eatGroundSounds);
                eatSoundTimer = 0;
            }

            int x = (int)(((transformedPos.x) / GetComponent<MeshFilter>().mesh.bounds.size.x) * divisions);

            // Index 0 and the last index are base corners, so the clamp keeps edits on surface
            // samples.
            x = Mathf.Clamp(x, 1, desiredVerticesList.Length - 2);


            float startPos;

            // Every sample in the radius is measured from this one height taken at the centre
            // sample.
            if (!grow)
                startPos = desiredVerticesList[x].y - eatForce * scaleFactor;
            else
                startPos = desiredVerticesList[x].y + growForce;

            int j = 0;
            for (int i = -(int)(modRadius / 2f); i < (int)(modRadius / 2f); i++)
            {

                x = (int)(((transformedPos.x) / GetComponent<MeshFilter>().mesh.bounds.size.x) * divisions + i);

                x = Mathf.Clamp(x, 1, desiredVerticesList.Length - 2);

                float valueToRemove = (eatCurve.Evaluate((.15f / modRadius) * j)) * scaleFactor;

                if ((startPos - valueToRemove < desiredVerticesList[x].y && !grow) || grow)
                {
                    desiredVerticesList[x] = new Vector2(desiredVerticesList[x].x, startPos - valueToRemove);
                }
                j++;
            }
        }

        /// <summary>
        /// Raises every surface target by growForce; the shown surface follows over later frames
        /// and stays capped by meshCurveMax in GroundPhysics.
        /// </summary>
        void UniformGrow()
        {
            if (eatSoundTimer > .5f)
            {
                ELLEDEX.SoundManager.PlayRandomSound(eatGroundSounds).SetVolume(.8f);
                eatSoundTimer = 0;
            }
            currentCallIndex = 0;
            for (int k = 1; k < desiredVerticesList.Length - 1; k++)
            {
                desiredVerticesList[k] = new Vector2(desiredVerticesList[k].x, desiredVerticesList[k].y + growForce);
            }
        }

        void GroundPhysics()
        {
            for (int i = 1; i < verticesList.Length - 1; i++)
            {
                // SmoothDamp with a 0.2 s smoothing time eases each shown height toward its
                // target; the clamp bounds only the shown height, so targets can sit outside the
                // band.
                verticesList[i] = new Vector2(desiredVerticesList[i].x, Mathf.SmoothDamp(verticesList[i].y, desiredVerticesList[i].y, ref yVelocity[i], .2f));
                verticesList[i] = new Vector2(desiredVerticesList[i].x, Mathf.Clamp(verticesList[i].y, .1f * scaleFactor, meshCurveMax.Evaluate((1f / divisions) * i) * scaleFactor));
            }
        }

        /// <summary>
        /// Checks one adjacent pair per firing, stepping from index 1 to the last surface pair and
        /// then back to 1. If the gap exceeds erosionDistance × scaleFactor, both heights move
        /// halfway toward each other: 5 and 2 with limit 1.3 give distance -3, and both become 3.5.
        /// </summary>
        void GroundScorche()
        {
            currentTimerScroch -= (25 * divisions) * Time.deltaTime;
            if (currentTimerScroch < 0)
            {
                if ((currentScroch + 1 < desiredVerticesList.Length - 1) && (System.Math.Abs(desiredVerticesList[currentScroch + 1].y - desiredVerticesList[currentScroch].y) > erosionDistance * scaleFactor))
                {
                    float distance = desiredVerticesList[currentScroch + 1].y - desiredVerticesList[currentScroch].y;
                    desiredVerticesList[currentScroch] = new Vector2(desiredVerticesList[currentScroch].x, desiredVerticesList[currentScroch].y + distance * .5f);
                    desiredVerticesList[currentScroch + 1] = new Vector2(desiredVerticesList[currentScroch + 1].x, desiredVerticesList[currentScroch + 1].y - distance * .5f);

                }
                currentScroch++;
                if (currentScroch >= desiredVerticesList.Length - 1)
                {
                    currentScroch = 1;
                }
                currentTimerScroch = maxTimerScroch;
            }
        }

        void UpdateMesh()
        {
            Mesh mesh;
            int[] tabTriangle = null;
            if (!init)
            {
                mesh = new Mesh();
            }
            else
            {
                // After init the existing mesh keeps its triangles and only positions change,
                // which relies on the vertex count and order matching those triangles.
                mesh = GetComponent<MeshFilter>().mesh;
            }
            if (!init)
            {
                Triangulator tr = new Triangulator(verticesList);
                tabTriangle = tr.Triangulate();
            }

            Vector3[] tabVertices = new Vector3[verticesList.Length];
            for (int i = 0; i < tabVertices.Length; i++)
            {
                tabVertices[i] = new Vector3(verticesList[i].x, verticesList[i].y, 0);
            }
            mesh.vertices = tabVertices;
            if (!init)
            {
                mesh.triangles = tabTriangle;
            }
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            GetComponent<MeshFilter>().mesh = mesh;
        }


        void UpdateCollider()
        {
            //Create list for polycollider shape
            List<Vector2> path = new List<Vector2>();
            // Takes every second vertex to halve the collider point count; the loop stops below
            // divisions, so the last surface point and base corner are added after it.
            for (int i = 0; i < divisions; i++, i++)
            {
                path.Add(verticesList[i]);
            }
            // With divisions 40 the array has 42 points: the loop takes indices 0, 2, … 38, then
            // 40 and 41 close the outline, 22 points in all.
            path.Add(verticesList[verticesList.Length - 2]);
            path.Add(verticesList[verticesList.Length - 1]);

            transform.GetComponent<PolygonCollider2D>().SetPath(0, path.ToArray());
        }


        /// <summary>
        /// Points run: base-left (0, 0), then divisions samples at x = xStep × i × scaleFactor with
        /// heights from meshCurve at i / divisions, so the curve's input never reaches 1, then
        /// base-right under the last sample.
        /// </summary>
        void GenerateGroundMesh()
        {
            List<Vector2> tabP = new List<Vector2>();
            verticesList = new Vector2[divisions];
            float xStep = width / (float)divisions;

            tabP.Add(new Vector2(0, 0));
            for (int i = 0; i < divisions; i++)
            {
                tabP.Add(new Vector2(xStep * i * scaleFactor, meshCurve.Evaluate((1f / divisions) * i) * scaleFactor));
            }
            tabP.Add(new Vector2(tabP[tabP.Count - 1].x, 0));

            verticesList = tabP.ToArray();
            desiredVerticesList = new Vector2[verticesList.Length];
            // ToArray returns a new array on each call, so the target and shown heights are
            // independent copies.
            desiredVerticesList = tabP.ToArray();

            yVelocity = new float[verticesList.Length];

            UpdateMesh();

        }
    }
}
