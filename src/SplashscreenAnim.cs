/*
 * Fades a splash canvas group in, grows it elastically, then fades it out and destroys this
 * object. Start hides the group and waits half a second, and the fade-out is chained onto the end
 * of the growth tween.
 */
using UnityEngine;
using EvraLio.Functions;

public class SplashscreenAnim : MonoBehaviour
{
	public CanvasGroup splashscreenGroup;
	public System.Action onSplashScreenFinished;

	// Use this for initialization
	void Start () {
		splashscreenGroup.alpha = 0;
		onSplashScreenFinished += () => { Destroy(gameObject); };
        

		// Invoke finds StartAnim by its name, so renaming the method breaks this call.
		Invoke("StartAnim", 0.5f);
	}

	void StartAnim(){
		CCTween.Launch( LeanTween.alphaCanvas(splashscreenGroup, 1f, 0.1f).setEase(LeanTweenType.easeInSine), null );


		CCTween.Launch( LeanTween.scale(splashscreenGroup.gameObject, new Vector3(1.6f, 1.6f, 1.6f), 1f).setEase(LeanTweenType.easeOutElastic), 
					                  ()=>{ CCTween.Launch( LeanTween.alphaCanvas(splashscreenGroup, 0f, 0.3f).setEase( LeanTweenType.easeInSine ).setDelay(1.5f), onSplashScreenFinished);} ) ;

    }
}
