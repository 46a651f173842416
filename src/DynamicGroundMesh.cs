/*
 * Deformable 2D ground: a polygon with a flat bottom edge and a curved top edge, whose top
 * vertices ease toward target heights that digging, growing and erosion edit. Edits only change
 * desiredVerticesList. GroundPhysics moves verticesList toward it, UpdateMesh rebuilds the
 * rendered mesh from verticesList, and UpdateCollider passes a thinned copy to the
 * PolygonCollider2D. Setup waits 0.3 s to find the car through the main camera. Every edit reopens
 * a 50-call window during which Update animates the ground while it is on screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using EvraLio.Functions;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class DynamicGroundMesh : MonoBehaviour
{
    public float scaleFactor = 1;
    public bool updateOneFromOutOfTwo;

    public int width = 40;
    public int divisions = 40;

    public AnimationCurve meshCurve;
    public AnimationCurve meshCurveMax;

    public float erosionDistance = 1.3f;
    public int eatRadius = 8;
    public float eatForce = 3;
    public AnimationCurve eatCurve;
    public int growRadius = 3;
    public float growForce = 0.5f;

    public GameObject throwMudPrefab;
    public GameObject currentMudPrefab;
    public bool isForEvent;


    [Header("Sounds")]
    public string[] eatGroundSounds;
    private float eatSoundTimer = 1;

    //PRIVATE
    private int xTimes = 50;
    /// <summary>
    /// Both arrays hold the bottom-left corner, then the divisions top vertices, then the
    /// bottom-right corner; the edit loops run from 1 to Length - 2, so the corners keep y = 0.
    /// </summary>
    private Vector2[] verticesList;
    private Vector2[] desiredVerticesList;
    private Mesh mesh;
    private float currentTimerScroch = 0;
    private float maxTimerScroch = 1;
    private int currentScroch = 1;
    private float currentColliderUpdateTimer;
    /// <summary>
    /// Per-vertex velocity that Mathf.SmoothDamp reads and writes between calls.
    /// </summary>
    private float[] yVelocity;
    private FollowCamera cameraScript;
    private WheelJointCarMovement carScript;
    /// <summary>
    /// Counts Update calls since the last edit; every edit resets it to 0, and animation stops
    /// after xTimes calls.
    /// </summary>
    private int currentCallIndex = 0;
    private bool init = false;

    void Start()
    {
        SoundManager.LoadSounds(eatGroundSounds);
        StartCoroutine(TempStart());
    }

    IEnumerator TempStart(){
        yield return new WaitForSeconds(0.3f);
        cameraScript = Camera.main.GetComponent<FollowCamera>();
        carScript = cameraScript.target.GetComponent<WheelJointCarMovement>();
        // Update stays idle until init is set, after the first mesh, scorch step, physics step and
        // collider are in place.
        GenerateGroundMesh();
        GroundScorche();
        GroundPhysics();
        UpdateCollider();
        init = true;
    }

    // Update is called once per frame
    void Update()
    {
        if(!init)
            return;

        eatSoundTimer += Time.deltaTime;
        // Clamped so the timer cannot grow without bound; sounds need only 0.5 s of it.
        eatSoundTimer = Mathf.Clamp(eatSoundTimer, 0, 10);

        if (currentCallIndex < xTimes && CCScreenInfo.IsInsideScreen(transform, GetComponent<Collider2D>().bounds, true))
        {
            // With updateOneFromOutOfTwo the ground is stepped on even indexes only, so a 50-call
            // window gives 25 steps; the collider timer still counts on every call.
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

            currentColliderUpdateTimer -= 1 * Time.deltaTime;

            // Within the window the collider is rebuilt at most once per 0.8 s, so it can lag the
            // visible mesh.
            if (currentColliderUpdateTimer < 0)
            {
                UpdateCollider();
                currentColliderUpdateTimer = 0.8f;

            }

            currentCallIndex++;
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.layer == LayerMask.NameToLayer("Mud") || coll.gameObject.layer == LayerMask.NameToLayer("MudNoCol") || coll.gameObject.layer == LayerMask.NameToLayer("MudNoColNoBlur"))
        {
            // Plain ground absorbs any mud object: all top vertices rise by growForce and the
            // animation window reopens.
            if (!isForEvent)
            {
                currentCallIndex = 0;
                UniformGrow();
                Destroy(coll.gameObject);
            }
        }

        // On event ground, contacts count only while eventState is even; each handled contact
        // increments it, so a second contact is ignored until eventState becomes even again.
        if(carScript != null && carScript.currentEvent != null && carScript.currentEvent.eventState % 2 == 0 && isForEvent){
            if(coll.gameObject.name == "Pince"){
                CCTween.Launch(LeanTween.rotateZ(coll.transform.Find("Pince_right").gameObject, -42, 0.5f).setEaseInOutCirc(), null);
                CCTween.Launch(LeanTween.rotateZ(coll.transform.Find("Pince_left").gameObject, 42, 0.5f).setEaseInOutCirc(), null);

                // The looping ping-pong scale feedback starts only on the first step, while
                // eventState is still 0.
                if(carScript.currentEvent.bumpFeedbackTransform2 && carScript.currentEvent.eventState == 0){
                    carScript.currentEvent.bumpFeedbackTween2 = CCTween.Launch(LeanTween.scale(carScript.currentEvent.bumpFeedbackTransform2.gameObject, carScript.currentEvent.bumpFeedbackStartScale2 * carScript.currentEvent.bumpFeedbackForce, 0.5f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong(), null);
                }   
                
                EatGround(coll.transform.position, false);
                carScript.currentEvent.eventState++;
            }

            if(coll.gameObject.name == "BoutDePelle"){
                if(carScript.currentEvent.bumpFeedbackTransform2 && carScript.currentEvent.eventState == 0){
                    carScript.currentEvent.bumpFeedbackTween2 = CCTween.Launch(LeanTween.scale(carScript.currentEvent.bumpFeedbackTransform2.gameObject, carScript.currentEvent.bumpFeedbackStartScale2 * carScript.currentEvent.bumpFeedbackForce, 0.5f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong(), null);
                }   
                
                // Digs one world unit to the left of the contact point, then spawns mud parented
                // to the contact object and keeps it in currentMudPrefab.
                EatGround(coll.transform.position - new Vector3(1, 0, 0), false);
                CCTween.Launch(LeanTween.rotateZ(carScript.currentEvent.toolRB.gameObject, -123, 0.3f).setEaseInOutCirc(), null);

                carScript.currentEvent.eventState++;

                GameObject currentMud = Instantiate(throwMudPrefab, coll.transform.position, Quaternion.identity);
                currentMud.transform.parent = coll.transform;
                currentMud.gameObject.name = "Mud_Instance";

                Debug.Log("assigning mud");

                currentMudPrefab = currentMud;
            }
        }
    }

    //Call it outside this script
    public void EatGround(Vector2 posToEat, bool grow)
    {
        currentCallIndex = 0;
        // Converted to local space because vertex x values are local to this mesh.
        Vector2 localPosForEach = transform.InverseTransformPoint(posToEat);
        int howManyIndex;

        if (!grow)
            howManyIndex = eatRadius;
        else
            howManyIndex = growRadius;


        if(eatSoundTimer > 0.5f){
            SoundManager.PlayRandomSound(eatGroundSounds);
            eatSoundTimer = 0;
        }
        

        // Maps local x to a vertex index through the current mesh width; width 40, divisions 40
        // and scaleFactor 1 give a mesh 39 units wide, so x = 19.5 maps to 19.5 / 39 * 40 = 20.
        int posIndex = (int)((localPosForEach.x / GetComponent<MeshFilter>().mesh.bounds.size.x) * divisions);
        posIndex = Mathf.Clamp(posIndex, 1, desiredVerticesList.Length - 2);

        float localPosY;

        if (!grow)
            localPosY = desiredVerticesList[posIndex].y - (eatForce * scaleFactor);
        else
            localPosY = desiredVerticesList[posIndex].y + growForce;

        int currentIteration = 0;

        // Both bounds truncate toward zero, so eatRadius 8 covers offsets -4 to 3 (8 vertices),
        // but growRadius 3 covers only -1 and 0.
        for (int i = (int)-((float)howManyIndex / 2f); i < (int)((float)howManyIndex / 2f); i++)
        {
            int currentIndex = (int)((localPosForEach.x / GetComponent<MeshFilter>().mesh.bounds.size.x) * divisions + i);
            currentIndex = Mathf.Clamp(currentIndex, 1, desiredVerticesList.Length - 2);

            // The curve is sampled from 0 up to 0.15 * (n - 1) / n (about 0.13 for 8 vertices),
            // and each value times scaleFactor lowers that vertex's target further, left to right.
            float curveEffect = eatCurve.Evaluate(0.15f / (float)howManyIndex * (float)currentIteration) * scaleFactor;

            // This reads as (lower && !grow) || grow: digging only ever lowers a vertex, while
            // growing sets it outright, even when that lowers a higher neighbour.
            if ((localPosY - curveEffect) < desiredVerticesList[currentIndex].y && !grow || grow)
                desiredVerticesList[currentIndex] = new Vector2(desiredVerticesList[currentIndex].x, localPosY - curveEffect);

            currentIteration++;
        }
    }

    void UniformGrow()
    {
        if(eatSoundTimer > 0.5f){
            SoundManager.PlayRandomSound(eatGroundSounds).SetVolume(0.8f);
            eatSoundTimer = 0;
        }
        currentCallIndex = 0;

        // The two corner vertices are skipped so the bottom edge stays at y = 0.
        for (int i = 1; i < desiredVerticesList.Length - 1; i++)
        {
            desiredVerticesList[i] = new Vector2(desiredVerticesList[i].x, desiredVerticesList[i].y + growForce);
        }


    }


    void GroundPhysics()
    {
        for (int i = 1; i < verticesList.Length - 1; i++)
        {
            // Each height eases toward its target over about 0.2 s and is then clamped between 0.1
            // * scaleFactor and meshCurveMax at i / divisions; desiredVerticesList itself is not
            // clamped.
            verticesList[i] = new Vector2(desiredVerticesList[i].x, Mathf.SmoothDamp(verticesList[i].y, desiredVerticesList[i].y, ref yVelocity[i], 0.2f));
            verticesList[i] = new Vector2(desiredVerticesList[i].x, Mathf.Clamp(verticesList[i].y, 0.1f * scaleFactor, meshCurveMax.Evaluate(1f / (float)divisions * i) * scaleFactor));
        }
    }

    void GroundScorche()
    {
        // The countdown drops by 25 * divisions per second against a reset value of 1; with 40
        // divisions at 60 fps that is about 16.7 per frame, so each call handles one pair.
        currentTimerScroch -= 25 * divisions * Time.deltaTime;
        if (currentTimerScroch < 0)
        {
            // When neighbours differ by more than erosionDistance * scaleFactor, both move to
            // their average; heights 2 and 5 with 1.3 both become 3.5. The bound on currentScroch
            // + 1 keeps the bottom-right corner out.
            if ((currentScroch + 1) < desiredVerticesList.Length - 1 && Math.Abs(desiredVerticesList[currentScroch + 1].y - desiredVerticesList[currentScroch].y) > erosionDistance * scaleFactor)
            {
                float diff = desiredVerticesList[currentScroch + 1].y - desiredVerticesList[currentScroch].y;
                desiredVerticesList[currentScroch] = new Vector2(desiredVerticesList[currentScroch].x, desiredVerticesList[currentScroch].y + diff * 0.5f);
                desiredVerticesList[currentScroch + 1] = new Vector2(desiredVerticesList[currentScroch + 1].x, desiredVerticesList[currentScroch + 1].y - diff * 0.5f);
            }

            currentScroch++;

            // The cursor wraps to 1, so erosion sweeps the top edge from left to right again and
            // again.
            if (currentScroch >= (desiredVerticesList.Length - 1))
                currentScroch = 1;


            currentTimerScroch = maxTimerScroch;
        }
    }

    void UpdateMesh()
    {
        // The whole outline, corners included, is triangulated as one polygon.
        Triangulator tr = new Triangulator(verticesList);
        int[] indices = tr.Triangulate();

        Vector3[] vertices = new Vector3[verticesList.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = new Vector3(verticesList[i].x, verticesList[i].y, 0);
        }

        Mesh msh = new Mesh();
        msh.vertices = vertices;
        msh.triangles = indices;
        msh.RecalculateNormals();
        msh.RecalculateBounds();

        // Meshes made with new Mesh() persist until destroyed, so the previous one is freed before
        // the swap.
        if (mesh != null)
            Destroy(mesh);
        mesh = msh;

        GetComponent<MeshFilter>().mesh = msh;
    }

    void UpdateCollider()
    {
        List<Vector2> newVertices = new List<Vector2>();

        // Keeps every second vertex from index 0 below divisions, then adds the last top vertex
        // and the bottom-right corner; divisions 40 yields indices 0, 2, …, 38, 40, 41, which is
        // 22 points.
        for (int i = 0; i < divisions; i++, i++)
        {
            newVertices.Add(verticesList[i]);
        }
        newVertices.Add(verticesList[verticesList.Length - 2]);
        newVertices.Add(verticesList[verticesList.Length - 1]);

        transform.GetComponent<PolygonCollider2D>().SetPath(0, newVertices.ToArray());
    }

    void GenerateGroundMesh()
    {
        List<Vector2> newVertices = new List<Vector2>();
        verticesList = new Vector2[divisions];



        // Horizontal spacing before scaleFactor; width 40 and divisions 40 give 1, so top vertices
        // run from x = 0 to 39 and the array has 42 entries.
        float cut = (float)width / (float)divisions;

        //Add points
        //Firts - Ground Start
        newVertices.Add(new Vector2(0, 0));

        //2 - The flat ground
        for (int i = 0; i < divisions; i++)
        {
            newVertices.Add(new Vector2((cut * i) * scaleFactor, meshCurve.Evaluate(1f / (float)divisions * i) * scaleFactor));
        }

        //3 - Ground end
        newVertices.Add(new Vector2(newVertices[newVertices.Count - 1].x, 0));

        verticesList = newVertices.ToArray();

        //Duplicate vertlist
        desiredVerticesList = new Vector2[verticesList.Length];
        // A second ToArray gives an independent array, so edits to targets move nothing on screen
        // until GroundPhysics runs.
        desiredVerticesList = newVertices.ToArray();

        //Values for damp
        yVelocity = new float[verticesList.Length];


        //Instanciate the mesh
        UpdateMesh();
    }

}
