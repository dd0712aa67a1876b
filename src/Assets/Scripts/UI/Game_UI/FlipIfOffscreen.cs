/*
 * Keeps a popup on screen by moving its pivot each frame. From the default pivot it checks the
 * world corners against the screen edges, and on any edge that overflows it flips the pivot to the
 * opposite side.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlipIfOffscreen : MonoBehaviour
{
    RectTransform rect;

    public bool swapYPivot;
    public bool centerXPivot;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    void Update()
    {
        float xPivot = 0.0f;
        if(centerXPivot)
        {
            xPivot = 0.5f;
        }
        float yPivot = swapYPivot ? 1:0;
        // The default pivot is restored before measuring, so the test always uses the unflipped
        // placement.
        rect.pivot = new Vector2(xPivot, yPivot);


        Vector3[] corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        if(corners[3].x > Screen.width)
        {
            //too far right
            xPivot = 1.0f;
        }
        // Checked after the right edge, so a rect that overflows both sides ends with pivot x at
        // 0.
        if(corners[0].x < 0.0f)
        {
            //too far left
            xPivot = 0.0f;
        }


        if(swapYPivot)
        {
            //y is lower than screen
            if(corners[3].y < 0.0f)
            {
                yPivot = 0.0f;
            }
        }
        else
        {
            //y is higher than screen
            if(corners[2].y > Screen.height)
            {
                yPivot = 1.0f;
            }
        }


        rect.pivot = new Vector2(xPivot, yPivot);
    }
}
