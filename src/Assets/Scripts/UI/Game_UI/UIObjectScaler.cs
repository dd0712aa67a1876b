/*
 * Runs in the editor too and places the rect by fractions of its parent's world-space size, or of
 * the screen when globalScale is set. The top-left and bottom-right corners give position and
 * size, and addedOffset shifts only the position. keepHeightRatio derives height from width, or
 * width from height when useYForHeightRatio is also set.
 */
using UnityEngine;

[ExecuteAlways]
[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
public class UIObjectScaler : MonoBehaviour
{
	public Vector2 topLeftCorner = new Vector2(0,0);
	public Vector2 bottomRightCorner = new Vector2(1,1);
	public Vector2 addedOffset = new Vector2(0,0);
	public float heightToWidthRatio = 1.0f;
	public bool keepHeightRatio = false;
	public bool useYForHeightRatio = false;

	RectTransform rect;
	RectTransform parentRect;

	public bool globalScale;
	
	void Awake()
	{
		rect = GetComponent<RectTransform>();
		if(transform.parent)
		{
			parentRect = transform.parent.GetComponent<RectTransform>();
		}
		UpdateSize();
	}

	void Update()
	{
		UpdateSize();
	}

	void UpdateSize()
	{
		// Picks up a parent that was added after Awake.
		if(parentRect == null && transform.parent != null)
		{
			parentRect = transform.parent.GetComponent<RectTransform>();
		}

		if(parentRect)
		{
			float screenWidth = Screen.width;
			float screenHeight = Screen.height;

			if(!globalScale)
			{
				Vector3[] corners = new Vector3[4];
				parentRect.GetWorldCorners(corners);
				screenHeight = Mathf.Abs(corners[2].y - corners[0].y);
				screenWidth = Mathf.Abs(corners[2].x - corners[0].x);
			
			}

			rect.anchorMin = new Vector2(0,1);
			rect.anchorMax = new Vector2(0,1);

			float width = Mathf.Abs(bottomRightCorner.x - topLeftCorner.x)*screenWidth;
			float height;
			if(keepHeightRatio)
			{
				height = width * heightToWidthRatio;
			}
			else
			{
				height = Mathf.Abs(topLeftCorner.y - bottomRightCorner.y)*screenHeight;
			}
			if(keepHeightRatio && useYForHeightRatio)
			{
				height = Mathf.Abs(topLeftCorner.y - bottomRightCorner.y)*screenHeight;
				width = height / heightToWidthRatio;
			}
			// Anchored at the parent's top-left with a centre pivot, so the position is the corner
			// plus half the size, negated in y to go downward. In an 800x600 parent, corners
			// (0.1,0.2) and (0.5,0.6) give a 320x240 rect at (240, -240).
			rect.pivot = new Vector2(0.5f,0.5f);
			rect.anchoredPosition = new Vector2((topLeftCorner.x + addedOffset.x) * screenWidth + width/2, -((topLeftCorner.y + addedOffset.y) * screenHeight + height/2));
			rect.sizeDelta = new Vector2(width, height);
		}
	}
}
