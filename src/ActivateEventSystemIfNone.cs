/*
 * Keeps a single EventSystem in the scene: this object's own EventSystem, assigned or found among
 * its children, is switched off in Awake and then turned back on in Start only if no other one
 * exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ActivateEventSystemIfNone : MonoBehaviour 
{
	public GameObject evSystem;
	EventSystem[] events;

	void Awake () 
	{
		if (evSystem == null)
		{
			EventSystem childSystem = GetComponentInChildren<EventSystem>(true);
			if (childSystem != null)
			{
				evSystem = childSystem.gameObject;
			}
		}

		if (evSystem == null)
		{
			Destroy(this);
			return;
		}

		evSystem.SetActive(false);
		
	}

	void Start () 
	{
		// FindObjectsOfType skips inactive objects, so the EventSystem disabled in Awake is not
		// counted; any result means another scene already has one, and this whole object is
		// removed.
		events = FindObjectsOfType<EventSystem>();
		if (events.Length <= 0)
		{
			evSystem.SetActive(true);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
