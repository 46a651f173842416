/*
 * Empty marker component that ActivateObjectsManager searches for and toggles by distance.
 */
using UnityEngine;

namespace CR
{
	public class ActivateOnDistance : MonoBehaviour 
	{
	}
}
