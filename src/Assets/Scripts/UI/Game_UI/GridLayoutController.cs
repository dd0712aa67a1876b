/*
 * Each frame sizes the grid's cells to keep their authored aspect ratio while the parent's width
 * fits 7.1 cells. A parent 710 units wide with 88x125 cells gives cells of about 100x142.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutController : MonoBehaviour
{
    public int originalWidth = 88;
    public int originalHeight = 125;

    GridLayoutGroup group;
    RectTransform parentRect;

    void Awake()
    {
        group = GetComponent<GridLayoutGroup>();
        parentRect = transform.parent.GetComponent<RectTransform>();
    }

    void LateUpdate()
    {
        Vector3[] corners = new Vector3[4];
        parentRect.GetWorldCorners(corners);
        float width = (corners[2].x - corners[0].x)/7.1f/originalWidth;
        group.cellSize = new Vector2(originalWidth, originalHeight) * width;
    }
}
