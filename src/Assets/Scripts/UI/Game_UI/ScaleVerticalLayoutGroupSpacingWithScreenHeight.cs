/*
 * Sets the vertical layout group's spacing to base spacing times screen height over 600, at Start
 * and every frame. The default 9 becomes 13.5 at 900 pixels.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleVerticalLayoutGroupSpacingWithScreenHeight : MonoBehaviour
{
    public float baseSpacing = 9.0f;
    float originalXSize;
    float originalYSize;
    VerticalLayoutGroup layoutGroup;

    void Start()
    {
        layoutGroup = GetComponent<VerticalLayoutGroup>();
        ApplyScale();
    }

    // Update is called once per frame
    void Update()
    {
        ApplyScale();
    }

    void ApplyScale()
    {
        float screenscale = Screen.height / 600.0f;
        if (layoutGroup)
        {
            layoutGroup.spacing = baseSpacing * screenscale;
        }
    }
}
