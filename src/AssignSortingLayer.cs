/*
 * On each enable, including in edit mode, copies the inspector sorting layer and order to this
 * object's TrailRenderer, or to its LineRenderer when there is no trail.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AssignSortingLayer : MonoBehaviour {

	public string layerName;
	public int sortOrder;
	TrailRenderer trailRend;
	LineRenderer lineRend;

	void OnEnable () 
	{
		trailRend = GetComponent<TrailRenderer>();
		lineRend = GetComponent<LineRenderer>();

		if(trailRend != null)
		{
			trailRend.sortingLayerName = layerName;
			trailRend.sortingOrder = sortOrder;
		}
		else if (lineRend != null) 
		{
			lineRend.sortingLayerName = layerName;
			lineRend.sortingOrder = sortOrder;
		}
	}

}
