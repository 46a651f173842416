/*
 * Tracks smoothed frame time in milliseconds and frames per second.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
	private float deltaTime;

	public float fps;

	public float msec;

	private void Update()
	{
		// Exponential average with 10% weight; with a stored 0.020 and a 0.030 frame, it becomes
		// 0.021.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
		msec = deltaTime * 1000f;
		fps = 1f / deltaTime;
	}
}
