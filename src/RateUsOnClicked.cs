/*
 * Sends each click on the attached button to UIManager.WriteGoodFeedback; the listener is hooked
 * in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using ELLEDEX;

[RequireComponent(typeof(Button))]
public class RateUsOnClicked : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        UIManager.WriteGoodFeedback();
    }
}
