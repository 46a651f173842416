/*
 * Drives a _YClip float on a main renderer and on optional secondary renderers through one shared
 * property block, in edit and play mode. Update pushes the value only when yCastleAmount differs
 * from the last value it pushed. SetYPosition pushes immediately. AnimateCastle tweens the value
 * from 0 to 1 through SetYPosition.
 */
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class SandCastleShaderController : MonoBehaviour
{
    public Renderer rend;
    public Renderer[] secondaryRenderers;
    [Range(0, 1)]
    public float yCastleAmount;
    private float lastYCastle;
    private MaterialPropertyBlock mpb;
    public bool startHidden;

    void Start()
    {
        mpb = new MaterialPropertyBlock();
        // Start replaces any inspector-assigned rend with this object's own Renderer.
        rend = GetComponent<Renderer>();
    }

    void Update()
    {
        // lastYCastle is updated only here, so after SetYPosition the next Update pushes the same
        // value once more.
        if (lastYCastle != yCastleAmount)
        {
            if (rend == null)
            {
                Debug.LogError("No sprite renderer found for sandcastle", gameObject);
                return;
            }

            UpdateYPosition();

            lastYCastle = yCastleAmount;
        }
    }

    public void SetYPosition(float y)
    {
        yCastleAmount = y;
        UpdateYPosition();
    }

    public void AnimateCastle(float time, float delay, UnityAction onComplete = null)
    {
        Debug.Log("ANIMATING");
        Debug.Log("delay: " + delay);
        // Runs from 0 to 1 over time seconds after delay; the second lambda is handed to
        // Tween.Launch and calls onComplete when one was given.
        ELLEDEX.Tween.Launch(LeanTween.value(gameObject, 0, 1, time).setDelay(delay)
            .setOnUpdate((float value) =>
            {
                SetYPosition(value);
            }),
            () =>
            {
                if (onComplete != null)
                {
                    onComplete.Invoke();
                }
            });
    }

    public void UpdateYPosition()
    {
        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }

        // Each renderer's block is reloaded into the shared mpb before writing, so other
        // properties on that renderer are kept.
        rend.GetPropertyBlock(mpb);
        mpb.SetFloat("_YClip", yCastleAmount);
        rend.SetPropertyBlock(mpb);

        for (int i = 0; i < secondaryRenderers.Length; i++)
        {
            // Unassigned entries are skipped.
            if (secondaryRenderers[i] == null)
            {
                continue;
            }

            secondaryRenderers[i].GetPropertyBlock(mpb);
            mpb.SetFloat("_YClip", yCastleAmount);
            secondaryRenderers[i].SetPropertyBlock(mpb);
        }


    }
}
