/*
 * Forces a garbage collection every frameRate frames (30 by default) and logs the managed heap
 * size afterwards.
 */
using UnityEngine;

namespace CR
{
    public class GCEveryNFrames : MonoBehaviour
    {
        public int frameRate = 30;

        void Update ()
        {
        	if ((Time.frameCount % frameRate) == 0)
        	{
                System.GC.Collect ();
                Debug.Log (System.GC.GetTotalMemory (true));
            }
        }
    }
}
