/*
 * Loops a hint: objectToMove fades in, moves to endPos, fades out and jumps back to its start.
 * Each cycle starts from Update, and the next one waits until the previous has finished.
 */
using UnityEngine;

namespace CR
{
	public class TutorialPlaceSpawnedObject : MonoBehaviour 
	{
		public bool		animate = false;
		public GameObject	objectToMove;
		public Transform 	endPos;
		public float		animationTime = 1;
		public float		delay = 0.25f;
		public float		alphaTime = 0.2f; 
		public float		minTimeToShowTutorial = 3f;

		Vector3 			startPos;

		float timer;
		/// <summary>
		/// Cleared when a cycle starts and set again in the last fade's completion, so only one
		/// chained cycle runs at a time.
		/// </summary>
		bool continueAnimation = true;

		// Use this for initialization
		void Start () 
		{
			// Captured once; each cycle puts the object back here.
			startPos = objectToMove.transform.position;
		}
		
		// Update is called once per frame
		void Update () 
		{
	        timer += Time.deltaTime;
	        timer = Mathf.Max(timer, 100);

			if(animate || timer < minTimeToShowTutorial)
			{
	            if (continueAnimation && objectToMove != null && endPos != null)
	            {
	                // With the defaults, a cycle takes a 0.25 s delay, a 0.2 s fade in, a 1 s move
	                // and a 0.2 s fade out, about 1.65 s in all.
	                ELLEDEX.Tween.Launch(LeanTween.alpha(objectToMove, 1, alphaTime).setEaseInSine().setDelay(delay), () => 
					{
						ELLEDEX.Tween.Launch(LeanTween.move(objectToMove, endPos.position, animationTime).setEaseInOutSine(), () =>
						{
							ELLEDEX.Tween.Launch(LeanTween.alpha(objectToMove, 0, alphaTime).setEaseInSine(), () =>
							{
								continueAnimation = true;
								objectToMove.transform.position = startPos;
							});
						});
					});

					continueAnimation = false;
					timer = 0;
				}
			}
		}
	}
}
