/*
 * While editing outside play mode, ticking recalculate clears this object: when a line prefab is
 * assigned, every child is destroyed from the last index down and the flag is reset; without a
 * prefab the flag stays set.
 */
using UnityEngine;

namespace CR
{
    [ExecuteInEditMode]
    public class InstantiateLinesPaintshop : MonoBehaviour
    {
        public bool recalculate;
        public GameObject linePrefab;
        public int numberOfLines = 15;

        private void Update()
        {
            if (recalculate && !Application.isPlaying)
            {
                if(linePrefab == null)
                {
                    return;
                }

                Debug.Log(transform.childCount);
                for (int i = transform.childCount - 1; i >= 0; i--)
                {
                    Debug.Log("destroying child");
                    DestroyImmediate(transform.GetChild(i).gameObject);
                }

                recalculate = false;
            }
        }
    }
}
