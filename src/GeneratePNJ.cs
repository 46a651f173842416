/*
 * A trigger zone spawns one PNJ through PNJManager when the selected car's root enters it. The
 * spawn can add DigginWheel to each wheel and hide named children, and can set eat-ground sounds
 * on a DynamicGroundMesh. After the spawn, onPNJGenerated is invoked and the zone's collider is
 * disabled. Awake forces the collider to be a trigger and sets z to -0.17.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class GeneratePNJ : MonoBehaviour
{
	public GameObject generatedPNJ;

	public Transform PNJWithRemorqueTransform;

	public float scaleMultiplier = 1f;

	public bool withCache;

	public bool diggingCar;

	public bool setDynamicMeshSounds;

	public string[] eatGroundSounds;

	public Action onPNJGenerated;

	private void Awake()
	{
		GetComponent<Collider2D>().isTrigger = true;
		Vector3 position = base.transform.position;
		position.z = -0.17f;
		base.transform.position = position;
	}

	private void OnTriggerEnter2D(Collider2D col)
	{
		// Checking that generatedPNJ is null, and disabling the collider below, keeps the spawn to
		// one.
		if (generatedPNJ == null && col.transform.root.Equals(SaveParams.GetCar().transform))
		{
			generatedPNJ = PNJManager.GeneratePNJ(base.transform, withCache, scaleMultiplier, PNJWithRemorqueTransform);
			if (diggingCar)
			{
				AddDiggingProperties();
			}
			if (withCache && setDynamicMeshSounds)
			{
				try
				{
					generatedPNJ.GetComponentInChildren<DynamicGroundMesh>().eatGroundSounds = eatGroundSounds;
				}
				catch
				{
					Debug.LogWarning("No Dynamic Mesh found in car object");
				}
			}
			if (onPNJGenerated != null)
			{
				onPNJGenerated();
			}
			GetComponent<Collider2D>().enabled = false;
		}
	}

	private void AddDiggingProperties()
	{
		WheelJointCarMovement component = generatedPNJ.GetComponent<WheelJointCarMovement>();
		for (int i = 0; i < component.wheels.Length; i++)
		{
			// Each wheel gets a DigginWheel wired to the spawned car, since the wheel cannot find
			// it alone before Start.
			DigginWheel digginWheel = component.wheels[i].gameObject.AddComponent<DigginWheel>();
			digginWheel.carScript = component;
		}
		try
		{
			DeactivateChild("Pince");
			DeactivateChild("Rope");
			DeactivateChild("Poulie");
		}
		catch
		{
		}
	}

	private void DeactivateChild(string childName)
	{
		// A missing child is skipped, so each name is optional.
		Transform child = generatedPNJ.transform.Find(childName);
		if (child != null)
		{
			child.gameObject.SetActive(false);
		}
	}
}
