/*
 * Switches a list of GameObjects on in Awake and off again in the first Update, then removes
 * itself, so the objects stay active for about one frame.
 */
using UnityEngine;
using CR.Managers;

namespace CR {
	public class EnableAndThenDisableGameObjectOnStart : MonoBehaviour {
		public GameObject[] objectsToEnableAndDisable;

        /// <summary>
        /// Activating the objects lets their enabled components run Awake and OnEnable, even though
        /// the objects end up hidden.
        /// </summary>
        void Awake () {
            for (int i = 0; i < objectsToEnableAndDisable.Length; i++) {
                if (objectsToEnableAndDisable [i] != null) {
                    objectsToEnableAndDisable [i].SetActive (true);
                }
            } 
        }

	    void Start () {            
		}

        void GetCanvasOptions() {
            if (XMLSerializationManager.Instance == null)
                return;
            
            NotImplementedLogs.Log("What is this??");

            if (XMLSerializationManager.Instance.SalesCalculated && XMLSerializationManager.Instance.InSales) {                
                XMLSerializationManager.Instance.ShowCanvasIfInPromotionAndNotYetShowed();
            } else {
                XMLSerializationManager.onSalesCallback += new System.Action<LocalizedSalesData>(XMLSerializationManager.Instance.ShowCanvasIfInPromotionAndNotYetShowed);
            }
        }

        // Update is called once per frame
        void Update () {
			// The implicit bool check skips null entries and destroyed objects.
			for (int i = 0; i < objectsToEnableAndDisable.Length; i++) {
				if (objectsToEnableAndDisable [i])
					objectsToEnableAndDisable [i].SetActive (false);
			} 
			// Removing only this component stops the loop from running again on later frames.
			Destroy (this);
		}
	}
}
