/*
 * Keeps its GameObject across scene loads through DontDestroyExtension and removes it from that
 * list when it is destroyed.
 */
using UnityEngine;

/// <summary>
/// keeps this GameObject from destroying on scene unload
/// </summary>
public class Dontdestroyonload : MonoBehaviour
{
	[HideInInspector]
	public bool Saved_todontdestroy;

	void Awake()
	{
		// Set in Awake and never cleared.
		Saved_todontdestroy = true;
		DontDestroyExtension.DontDestroyOnLoad(gameObject);
	}
	public bool Return_Saved_todontdestroy()
	{
		return Saved_todontdestroy;
	}
	private void OnDestroy()
	{
		DontDestroyExtension.RemoveFromDontDestroyList(gameObject);
	}
}
