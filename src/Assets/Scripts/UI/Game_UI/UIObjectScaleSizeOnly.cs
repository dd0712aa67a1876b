/*
 * Runs in the editor too. The anchors stretch over the parent, so sizeDelta is the difference from
 * the parent's size, set to (size - 1) times a reference size. That reference size is the sum of
 * sizeDelta over the parent and each RectTransform ancestor above it.
 */
using UnityEngine;

//Scales size of object to parent's size.
[ExecuteAlways]
[RequireComponent(typeof(RectTransform))]
public class UIObjectScaleSizeOnly : MonoBehaviour
{
	public Vector2 size = new Vector2(1,1);

	RectTransform rect;
	RectTransform parentRect;
	
	void Awake()
	{
		rect = GetComponent<RectTransform>();
		if(transform.parent)
		{
			parentRect = transform.parent.GetComponent<RectTransform>();
		}
		// Called here so the size is correct before the first frame.
		Update();
	}

	void Update()
	{
		if(parentRect == null && transform.parent != null)
		{
			parentRect = transform.parent.GetComponent<RectTransform>();
		}

		if(parentRect)
		{
			Vector2 parentObj = parentRect.sizeDelta;
			RectTransform parent = parentRect;
			while(parent.transform.parent && parent.transform.parent.GetComponent<RectTransform>())
			{
				parent = parent.transform.parent.GetComponent<RectTransform>();
				parentObj = parentObj + parent.sizeDelta;
			}


			rect.anchorMin = new Vector2(0,0);
			rect.anchorMax = new Vector2(1,1);

			// With size (1,1) sizeDelta is zero, and with size 0.5 and a reference width of 200 it
			// is -100.
			rect.sizeDelta = new Vector2(size.x * parentObj.x - parentObj.x, size.y * parentObj.y - parentObj.y);
		}
	}
}
