/*
 * Keeps mud particle children frozen until the linked GeneratePNJ raises onPNJGenerated, then
 * enables their physics, marks each FallingInHoleObject active, and can tint the ground through
 * the camera.
 */
using UnityEngine;

public class MudParticles : MonoBehaviour
{
    public GeneratePNJ pnjGenerator;
    public bool changeCamColor;
    public Color newColor = Color.white;

    private bool init;

    void Start()
    {
        if(!pnjGenerator)
            pnjGenerator = transform.parent.parent.GetComponentInChildren<GeneratePNJ>();

        if(pnjGenerator)
            pnjGenerator.onPNJGenerated += InitializeParticles;
        else
            Debug.LogError("No pnjGenerator, particles are not initialized");

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).GetComponent<Rigidbody2D>().simulated = false;
        }
    }

    void InitializeParticles()
    {
        // init makes later signals do nothing.
        if (init)
            return;

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).GetComponent<Rigidbody2D>().simulated = true;
            transform.GetChild(i).GetComponent<FallingInHoleObject>().active = true;

            if(changeCamColor)
                Camera.main.GetComponent<FollowCamera>().SetGroundColor(newColor);
        }
        
        init = true;
    }
}
