/*
 * Serialized settings for a camera's title safe area: inner and outer tints, both at 0.15 alpha,
 * and horizontal and vertical sizes of 5, read under _sizeMode, which defaults to Percentage.
 */
using UnityEngine;

namespace UnityToolbag
{
	/**
	 * Holds the colors and size of an approximated "Title Safe" area for a Camera.
	 */
	[AddComponentMenu("UnityToolbag/Draw Title Safe Area")]
	[ExecuteInEditMode]
	public class DrawTitleSafeArea : MonoBehaviour
	{
		[UnityEngine.SerializeField]
		private Color _innerColor = new Color(1f, 1f, 0f, 0.15f);

		[UnityEngine.SerializeField]
		private Color _outerColor = new Color(1f, 0f, 0f, 0.15f);

		[UnityEngine.SerializeField]
		private TitleSafeSizeMode _sizeMode = TitleSafeSizeMode.Percentage;

		[UnityEngine.SerializeField]
		private int _sizeX = 5;

		[UnityEngine.SerializeField]
		private int _sizeY = 5;
	}
}
