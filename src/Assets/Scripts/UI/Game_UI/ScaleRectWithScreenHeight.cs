/*
 * Scales the rect by screen height over 600, once at Awake when startOnly is set and otherwise
 * every frame.
 */
using UnityEngine;

public class ScaleRectWithScreenHeight : MonoBehaviour
{
	float originalXSize;
	float originalYSize;
	RectTransform rect;

	public bool startOnly;

	void Awake()
	{
		rect = GetComponent<RectTransform>();
		// The authored size is kept so that each frame scales from it instead of compounding.
		originalXSize = rect.sizeDelta.x;
		originalYSize = rect.sizeDelta.y;
		if(startOnly)
		{
			ApplyScale();
		}
	}

	// Update is called once per frame
	void Update()
	{
		if(!startOnly)
		{
			ApplyScale();
		}
	}

	void ApplyScale()
	{
		float screenscale = Screen.height / 600.0f;
		if(rect)
		{
			rect.sizeDelta = new Vector2(originalXSize * screenscale, originalYSize * screenscale);
		}
	}
}
