/*
 * Refreshes the price label on each enable through the root's GetFullVersionCanvasOptions, or any
 * instance in the scene if the root has none.
 */
using UnityEngine;
using CompleteProject;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class RetrieveLocalizedPrice : MonoBehaviour
{
    private void OnEnable()
    {
        try
        {
            transform.root.GetComponent<GetFullVersionCanvasOptions>().SetLocalizedPriceText();
        }
        catch {
			if (FindObjectOfType<GetFullVersionCanvasOptions>() != null) {
				FindObjectOfType<GetFullVersionCanvasOptions>().SetLocalizedPriceText();
			}
        }
    }

}
