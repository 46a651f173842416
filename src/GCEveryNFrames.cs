/*
 * Forces a garbage collection every frameRate frames and logs the total memory.
 */
using System;
using UnityEngine;

public class GCEveryNFrames : MonoBehaviour
{
	public int frameRate = 30;

	private void Update()
	{
		if (Time.frameCount % frameRate == 0)
		{
			GC.Collect();
			Debug.Log(GC.GetTotalMemory(true));
		}
	}
}
