/*
 * Places and sizes a RectTransform as fractions of either the screen or its parent's world-space
 * rectangle, recomputing every frame, and in the editor as well through ExecuteAlways. Anchors and
 * pivot are pinned to the top-left, so topLeftCorner counts rightwards and downwards from the
 * parent's top-left corner.
 */
using UnityEngine;

[ExecuteAlways] [RequireComponent(typeof(RectTransform))]

public class UIObjectScalerType2 : MonoBehaviour
{
    public Vector2 topLeftCorner = new Vector2(0,0);
    public Vector2 size = new Vector2(1,1);
    public float heightToWidthRatio = 1;
    public bool globalScale = true;
    public bool keepHeightRatio = false;

    private RectTransform rect;
    private RectTransform parentRect;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        if (transform.parent)
        {
            parentRect = transform.parent.GetComponent<RectTransform>();
        }


        Update();
    }

    void Update()
    {
        if (parentRect == null && transform.parent != null)
        {
            parentRect = transform.parent.GetComponent<RectTransform>();
        }
        if (parentRect)
        {
            float width = Screen.width;
            float height = Screen.height;
            if (!globalScale)
            {
                Vector3[] corners = new Vector3[4];
                parentRect.GetWorldCorners(corners);
                // Corners 0 and 2 are bottom-left and top-right, giving the parent's world size;
                // with globalScale the screen size is used instead.
                height = Mathf.Abs(corners[2].y - corners[0].y);
                width = Mathf.Abs(corners[2].x - corners[0].x);
                
            }
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            float newWidth = width * size.x;
            float newHeight;
            // For example, size.x 0.5 on an 800-wide area gives width 400, and heightToWidthRatio
            // 1.5 then gives height 600 whatever size.y holds.
            if (keepHeightRatio)
            {
                newHeight = newWidth * heightToWidthRatio;
            }
            else
            {
                newHeight = height * size.y;
            }
            // Y is negated because the anchor is the top edge; topLeftCorner (0.1, 0.2) on 800 by
            // 600 gives (80, -120).
            rect.anchoredPosition = new Vector2(topLeftCorner.x * width, -topLeftCorner.y * height);
            rect.sizeDelta = new Vector2(newWidth, newHeight);
        }
    }
}
