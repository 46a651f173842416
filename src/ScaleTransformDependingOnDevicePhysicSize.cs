/*
 * Sets a uniform scale of tabletScale or smartphoneScale from Device.IsTablet: in play mode on
 * enable, and once more in the first Update, after which the component disables itself until it is
 * enabled again.
 */
using ELLEDEX.Constants;
using ELLEDEX.Functions;
using UnityEngine;

/// <summary>
/// Change l'échelle de l'objet en fonction du type de device utilisés (smartphone ou tablette)
///
/// In editor, only work on Update
/// </summary>
[ExecuteInEditMode]
public class ScaleTransformDependingOnDevicePhysicSize : MonoBehaviour
{
	[Header("Values")]
	public float smartphoneScale = 1.0f;
	public float tabletScale = 1.0f;

	void OnEnable()
	{
		if (Application.isPlaying)
			transform.localScale = Device.IsTablet () ? (Vectors.One * tabletScale) : (Vectors.One * smartphoneScale);
	}

	void Update()
	{
		transform.localScale = Device.IsTablet () ? (Vectors.One * tabletScale) : (Vectors.One * smartphoneScale); 
		enabled = false;
	}
}
