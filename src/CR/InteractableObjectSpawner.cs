using UnityEngine;

using ELLEDEX;
using MM.Constants;
using Common.Firebase;
using CR.Interfaces;
using CR.Managers;
namespace CR
{
    /// <summary>
    /// This tool spawns an object at the pos where it's clicked and applies touch to the new spawned object.
    /// </summary>
	public class InteractableObjectSpawner : MonoBehaviour, IInteractable
    {
        #region VARIABLES

        [Header("References and Values")]
        public GameObject spawnedObject;
        public BoxCollider2D constructionCol;
        public bool giveRandomRotationToSpawnedObject;

        public bool isTouchingTool;

        public Transform spawnedObjectsParent;
        [HideInInspector]
        public bool allowSpawner=true; //this is for the dynamite prefab. there are too many

        bool isInteractable = true;

        [Header("Firebase Logs")]
        public bool logObjectTaken;
        public string nameOfObject = string.Empty;

        public PizzaController pizzaController;
        public DestroyerSceneController destroyerController;

        /// <summary>
        /// Hide if we want to many of these objects in a scene and they dont work well with collision
        /// </summary>
        public bool makeDisappearWhenClicked;

        /// <summary>
        /// Seconds the spawner stays hidden before fading back in, counted after a 0.5 s fade out.
        /// </summary>
        public float timeToReapear = 3f;

        public string nameOfScene = "fireworks";

        //collider for the TOOL, not the reference to the spawned object's collider
        Collider2D col;
        #endregion

        #region PROPERTIES
        public bool IsInteractable
        {
            get { return isInteractable; }
            set { isInteractable = value; }
        }
        #endregion
        #region MONOBEHAVIOUR

        void Start()
        {
            col = GetComponent<Collider2D>();
            if(col==null)
            {
                // Falls back to a collider on a child; without either, an error is logged.
                col = GetComponentInChildren<Collider2D>();
                if (col == null)
                {
                    Debug.LogError("No collider2D detected in " + gameObject.name);
                }
            }

        }

        #endregion

        #region INTERACTABLE INTERFACE

        public void OnTouchBegan()
        {
			if (!IsInteractable)
                return;

            isTouchingTool = true;

            // A new object is created on every touch start, placed at the finger.
            GameObject obj = Instantiate(spawnedObject);
            obj.transform.position = CCTouchInfo.GetCurrentTouchPosition(transform);

            obj.transform.parent = spawnedObjectsParent;

            if (logObjectTaken)
            {
                // Logging needs a non-empty object and scene name; otherwise the log is skipped
                // silently.
                if (!string.IsNullOrEmpty(nameOfObject) && !string.IsNullOrEmpty(nameOfScene))
                {
                    GaManagerRoadworks.LogSelectedObject(nameOfScene, nameOfObject);
                }
            }

            if (pizzaController != null)
            {
                // The counter is raised before use, so each new ingredient is drawn above all
                // earlier ones; the prefab needs a SpriteRenderer in its children.
                pizzaController.sortingOrder++;
                obj.GetComponentInChildren<SpriteRenderer>().sortingOrder=pizzaController.sortingOrder;
            }


            //check if it's a dynamite to make the reciprocal assignments
            DynamiteSpawned ds =  obj.GetComponent<DynamiteSpawned>();
            // A spawned object is treated as either dynamite or a pizza ingredient, never both;
            // dynamite also gets the construction collider.
            if(ds)
            {
                ds.spawner=this;
                ds.constructionCol = constructionCol;
            }
            else
            {
                //check if it's a pizza ingredient to make the reciprocal assignments
                PizzaIngredientSpawned pis = obj.GetComponent<PizzaIngredientSpawned>();
                if (pis)
                {
                    pis.spawner = this;
                }
            }
            

            if (giveRandomRotationToSpawnedObject)
            {
                obj.transform.eulerAngles = new Vector3(obj.transform.eulerAngles.x, obj.transform.eulerAngles.y, Random.Range(0f, 360f));
            }

            if (makeDisappearWhenClicked)
            {
                // Interaction stops at once and returns only after the fade back in ends, roughly
                // 1 s plus timeToReapear.
                IsInteractable=false; //because when its invisible it can interfere with collisions at top of list
                //disappear this spawner and set to true after a while
                Tween.Launch(LeanTween.alpha(gameObject,0f,.5f),delegate {
                    
                    Tween.Launch(LeanTween.alpha(gameObject,1f,.5f).setDelay(timeToReapear),delegate {
                         IsInteractable=true;
                    });
                });
            }

            
            IInteractable obj_interactable = CCTouchInfo.GetInteractable(obj.transform);
            if (obj_interactable != null)
            {
                // The current touch is moved from the tool to the new object, so the same finger
                // goes on to drag it.
                CCTouchInfo.AssignTouchToNewInteractable(transform, obj_interactable, true);
            }
        }

        /// <summary>
        /// Whats done on fixed update
        /// </summary>
        public void OnTouchFixedUpdate()
        {
           
        }

        /// <summary>
        /// Whats done when we finish using the tool. Called by the touch manager
        /// </summary>
        public void OnTouchEnded()
        {
            isTouchingTool = false;
        }
        #endregion
    }
}
