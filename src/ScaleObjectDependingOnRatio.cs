/*
 * Gives the object a uniform scale of scaleInSmallRatio when the screen aspect ratio is below 1.55
 * and scaleInBigRatio otherwise. OnEnable records the current ratio class, and Update applies the
 * scale on its first run after enabling; in the editor, or with updateValuesInGame set, it
 * reapplies the scale every frame.
 */
using ELLEDEX.Constants;
using ELLEDEX.Functions;
using UnityEngine;

/// <summary>
/// Change l'échelle de l'objet selon le ratio de l'écran qui est sélectionné (selon l'agrandissement ou la réduction l'écran).<br></br>
/// Not the same as <see cref="ScaleObjectInScreenSpace"/>, as this is not taking screen size in account. (physical size or pixel wise)
/// </summary>
/// utilisé pour les couleures du background et les images qui en dépendent
[ExecuteInEditMode]
public class ScaleObjectDependingOnRatio : MonoBehaviour
{
	public bool updateValuesInGame;

	#region Serializable variables
	[SerializeField]
	bool m_currentlyInSmallRatio;
	[SerializeField]
	bool m_lastRatioIsSmall;
	public float scaleInBigRatio = 1.0f;
	public float scaleInSmallRatio = 1.0f;

	bool m_firstUpdateDone = false;

	#endregion

	void OnEnable()
	{
		m_firstUpdateDone = false;
		m_currentlyInSmallRatio = ScreenInfo.GetAspectRatio() < 1.55;
		m_lastRatioIsSmall = m_currentlyInSmallRatio;
	}

	void Update ()
	{
		// Example: a 4:3 screen gives 1.33 and counts as small, while 16:9 gives 1.78 and counts
		// as big.
		if (!m_firstUpdateDone || updateValuesInGame || Application.isEditor || m_lastRatioIsSmall != m_currentlyInSmallRatio)
		{
			m_currentlyInSmallRatio = ScreenInfo.GetAspectRatio () < 1.55;
			transform.localScale = m_currentlyInSmallRatio ? (Vectors.One * scaleInSmallRatio) : (Vectors.One * scaleInBigRatio);
            m_firstUpdateDone = true;
            m_lastRatioIsSmall = m_currentlyInSmallRatio;
        }
	}
}
