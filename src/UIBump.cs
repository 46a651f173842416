/*
 * Loops a ping-pong scale between one and targetScale on a RectTransform. Setting startTween or
 * stopTween runs StartTween or EndTween on the next Update.
 */
using UnityEngine;
using EvraLio.Functions;

public class UIBump : MonoBehaviour
{
	public Vector3 targetScale = Vector3.one;
	public float bumpTime = 1;

    public bool stopTween;
    public bool startTween;

	int id;

	private void Update()
	{
		if(startTween){
			StartTween();
			startTween = false;
		}

		if(stopTween){
			EndTween();
            stopTween = false;
		}
	}

	public void StartTween(){

		if (id != 0) LeanTween.cancel(id);

		GetComponent<RectTransform>().localScale = Vector3.one;

		id = CCTween.Launch(LeanTween.scale(GetComponent<RectTransform>(), targetScale, bumpTime)
		                .setEaseInOutSine().setLoopPingPong(-1).setDelay(0.051f), null ).id;

        startTween = false;
    }

	public void EndTween(){

        // Zero means no tween is running, so a second EndTween call cancels nothing.
        if (id != 0) LeanTween.cancel(id);

		GetComponent<RectTransform>().localScale = Vector3.one;
		id = 0;
	}
}
