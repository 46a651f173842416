/*
 * Draws editor gizmo outlines of the main camera's orthographic view at the two reference aspect
 * ratios held in ScreenInfo. The first color draws the whole narrow-ratio rectangle. The second
 * color then draws the wider rectangle's side edges and extends its top and bottom edges out to
 * them. The extra area a wider screen shows therefore appears as bands on either side.
 */
using ELLEDEX.Functions;
using UnityEngine;


public class DrawCameraRatioGizmos : MonoBehaviour
{
    public Color iPadColor = Color.red;
    public Color galaxyColor = Color.yellow;

    void OnDrawGizmos()
    {

        Camera cam = Camera.main;
        Vector3 camPosition = cam.transform.position;

        float ratio = ScreenInfo.kSmallRatioReferenceSize;

        float height = cam.orthographicSize;
        // Width here is a half-width, because orthographicSize is already the half-height: with
        // size 5 and ratio 1.33333 the box reaches 6.67 units each side of the camera.
        float width = height * ratio;

        float minX = camPosition.x - width;
        float minY = camPosition.y - height;

        float maxX = camPosition.x + width;
        float maxY = camPosition.y + height;

        Vector3 topLeft = new Vector3(minX, maxY, 0);
        Vector3 topRight = new Vector3(maxX, maxY, 0);
        Vector3 downLeft = new Vector3(minX, minY, 0);
        Vector3 downRight = new Vector3(maxX, minY, 0);


        Gizmos.color = iPadColor;

        Gizmos.DrawLine(topLeft, topRight);
        Gizmos.DrawLine(downLeft, downRight);
        Gizmos.DrawLine(topLeft, downLeft);
        Gizmos.DrawLine(topRight, downRight);


        ratio = ScreenInfo.kBigRatioReferenceSize;

        height = cam.orthographicSize;
        width = height * ratio;

        minX = camPosition.x - width;
        minY = camPosition.y - height;

        maxX = camPosition.x + width;
        maxY = camPosition.y + height;

        Vector3 topLeft2 = new Vector3(minX, maxY, 0);
        Vector3 topRight2 = new Vector3(maxX, maxY, 0);
        Vector3 downLeft2 = new Vector3(minX, minY, 0);
        Vector3 downRight2 = new Vector3(maxX, minY, 0);

        Gizmos.color = galaxyColor;

        Gizmos.DrawLine(topLeft, topLeft2);
        Gizmos.DrawLine(downLeft, downLeft2);
        Gizmos.DrawLine(topLeft2, downLeft2);
        Gizmos.DrawLine(topRight, topRight2);
        Gizmos.DrawLine(downRight, downRight2);
        Gizmos.DrawLine(topRight2, downRight2);


    }
}
