/*
 * Acts as a tool source that spawns a copy of spawnedObject under the finger when touched. It then
 * hands the ongoing touch to that copy, so the same gesture keeps dragging it. Along the way it
 * can log the pick, raise the pizza sorting order and link itself into a spawned dynamite or pizza
 * ingredient. It can also give the copy a random rotation and fade itself out and back in as a
 * cooldown. isTouchingTool is true from the touch's start until it ends.
 */
using UnityEngine;
using EvraLio.Functions;
using EvraLio.Interfaces;

public class InteractableObjectSpawner : MonoBehaviour, IInteractable
{
	[Header("References and Values")]
	public GameObject spawnedObject;
	public BoxCollider2D constructionCol;
	public bool giveRandomRotationToSpawnedObject;
	public bool isTouchingTool = false;
	public Transform spawnedObjectsParent;
	public PizzaController pizzaController;
	public DestroyerSceneController destroyerController;
	public bool makeDisappearWhenClicked;
	[Header("Firebase Logs")]
	public bool logObjectTaken;

	#region IInteractable Implementation
	public bool IsInteractable { get { return isInteractable; } set { isInteractable = value; } }
	#endregion

	[HideInInspector]
	public bool allowSpawner = true;

	public float timeToReapear = 3.0f;
	public string nameOfObject = string.Empty;
	public string nameOfScene = "fireworks";

	Collider2D col = null;

	bool isInteractable = true;

	// Use this for initialization
	void Start()
	{
		col = GetComponent<Collider2D>();
		// The collider is looked for on this object first, then on its children. If neither has
		// one, an error is logged.
		if (col == null)
		{
			col = GetComponentInChildren<Collider2D>();
			if (col == null)
			{
				Debug.LogError("No collider2D detected in " + gameObject.name);
			}
		}
	}

	#region IInteractable Implementation
	public void OnTouchBegan()
	{
		if(!IsInteractable) return;

		isTouchingTool = true;
		GameObject newInteractable = GameObject.Instantiate(spawnedObject);
		newInteractable.transform.position = CCTouchInfo.GetCurrentTouchPosition(transform);
		newInteractable.transform.parent = spawnedObjectsParent;

		// Logging needs the flag set and both names to be non-empty.
		if(logObjectTaken && !string.IsNullOrEmpty(nameOfObject) && !string.IsNullOrEmpty(nameOfScene))
		{
			FirebaseManager.LogSelectedObject(nameOfScene, nameOfObject);
		}

		if(pizzaController != null)
		{
			// The shared counter on the controller goes up with each spawn, for example from 3 to
			// 4. This lets the newest piece draw above the earlier ones.
			pizzaController.sortingOrder++;
			newInteractable.GetComponentInChildren<SpriteRenderer>().sortingOrder = pizzaController.sortingOrder;
		}
		DynamiteSpawned dynamite = newInteractable.GetComponent<DynamiteSpawned> ();
		// A dynamite component takes precedence; the ingredient component is checked only when
		// there is no dynamite.
		if (dynamite)
		{
			dynamite.spawner = this;
			dynamite.constructionCol = constructionCol;
		}
		else
		{
			PizzaIngredientSpawned ingredient = newInteractable.GetComponent<PizzaIngredientSpawned> ();
			if (ingredient)
				ingredient.spawner = this;
		}

		if(giveRandomRotationToSpawnedObject)
		{
			// The x and y angles are kept, and only z gets a random value from 0 to 360 degrees.
			newInteractable.transform.eulerAngles = new Vector3(newInteractable.transform.eulerAngles.x, newInteractable.transform.eulerAngles.y, UnityEngine.Random.Range(0f, 360f));
		}

		if(makeDisappearWhenClicked)
		{
			// While this is false, OnTouchBegan returns at once. With the defaults, the spawner
			// fades out in 0.5 s, waits 3 s, fades in for 0.5 s and only then accepts touches
			// again.
			IsInteractable = false;
			CCTween.Launch(LeanTween.alpha(gameObject, 0, 0.5f), ()=> 
			{
				CCTween.Launch(LeanTween.alpha(gameObject, 1, 0.5f).setDelay(timeToReapear), ()=>
				{
					IsInteractable = true;
				});

			});
		}


		IInteractable interactable = CCTouchInfo.GetInteractable(newInteractable.transform);
		// The touch that began on the spawner is reassigned to the new object's interactable, so
		// later moves and the release go to the spawned piece.
		if(interactable != null)
		CCTouchInfo.AssignTouchToNewInteractable(transform, interactable, true);
	}

	public void OnTouchFixedUpdate()
	{

	}

	public void OnTouchEnded()
	{
		// This has no interactable check, so the flag clears even during the fade cooldown.
		isTouchingTool = false;
	}
	#endregion
}
