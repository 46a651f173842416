using UnityEngine;

public class DeleteParticles : MonoBehaviour
{
    private float startPosY;

    // Start is called before the first frame update
    void Start()
    {
        startPosY = transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        if (Mathf.Abs(transform.position.y - startPosY) > 125)
        {
            Destroy(this.gameObject);
        }
    }
}
