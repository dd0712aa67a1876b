/*
 * Sets the height once at Awake to base size times screen height over 600, and leaves the width
 * alone.
 */
using UnityEngine;

public class ScaleRectHeightWithScreenHeight : MonoBehaviour
{
	public float baseSize = 20.0f;

	void Awake()
	{
		RectTransform rect = GetComponent<RectTransform>();

		if (rect)
		{
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, baseSize * Screen.height / 600.0f);
		}
	}
}
