/*
 * Hides or shows the object by making its Image transparent white or disabling its Renderer.
 * isCanvas picks which to try first, and the other is used when that attempt throws. Awake removes
 * the component when neither exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugRendererMasker : MonoBehaviour
{
	public bool isCanvas = true;

	public void Awake()
	{
		if (GetComponent<Image>() == null && GetComponent<Renderer>() == null)
		{
			Debug.LogError("For DebugRenderer to work, please add an Image or a Renderer component. Destroying this");
			UnityEngine.Object.Destroy(this);
		}
	}

	public void MaskRenderer(bool mask)
	{
		if (isCanvas)
		{
			try
			{
				GetComponent<Image>().color = (mask ? new Color(1f, 1f, 1f, 0f) : Color.white);
			}
			catch
			{
				GetComponent<Renderer>().enabled = !mask;
			}
		}
		else
		{
			try
			{
				GetComponent<Renderer>().enabled = !mask;
			}
			catch
			{
				GetComponent<Image>().color = (mask ? new Color(1f, 1f, 1f, 0f) : Color.white);
			}
		}
	}
}
