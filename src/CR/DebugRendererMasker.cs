/*
 * Hides or shows this object's visuals by making an Image transparent or by disabling a Renderer;
 * isCanvas picks which one is tried first, and the other is the fallback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CR
{
    public class DebugRendererMasker : MonoBehaviour 
    {
        public bool isCanvas = true;

    	public void Awake () 
        {
    	    // Removes itself when neither component exists, because both branches of MaskRenderer
    	    // need one of them.
    	    if(GetComponent<Image>() == null && GetComponent<Renderer>() == null)
    	    {
                Debug.LogError("For DebugRenderer to work, please add an Image or a Renderer component. Destroying this");
    	        Destroy(this);
    	    }
    	}
    	
    	public void MaskRenderer(bool mask)
        {
            if (isCanvas)
            {
                // With no Image, the property access throws and the catch falls back to the
                // Renderer; the else branch mirrors this the other way round.
                try
                {
                    GetComponent<Image>().color = mask ? new Color(1,1,1,0) : new Color(1,1,1,1);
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
                    GetComponent<Image>().color = mask ? new Color(1,1,1,0) : new Color(1,1,1,1);
                }
            }
    	}
    }
}
