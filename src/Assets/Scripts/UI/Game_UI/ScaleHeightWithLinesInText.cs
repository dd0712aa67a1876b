/*
 * Each frame resizes this object to the text's preferred height plus 10 units. It does this either
 * on the RectTransform directly or, for a globally scaled UIObjectScalerType2, as a fraction of
 * screen height: 40 units of text on an 800-pixel screen gives 50 / 800 = 0.0625.
 */
using UnityEngine;
using TMPro;

public class ScaleHeightWithLinesInText : MonoBehaviour
{
    public TMP_Text textBox;

    public enum ComponentType
	{
        RectTransform,
        UIObjectScalerType2
	}
    public ComponentType mode;

    void Start()
    {
        
    }

    void LateUpdate()
    {
        var preferredValues = textBox.GetPreferredValues();
        // Text with no preferred height leaves the size unchanged.
        if(preferredValues.y > 0)
        {
            if(mode == ComponentType.RectTransform)
			{
                var rect = GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, preferredValues.y + 10);
            }
            if(mode == ComponentType.UIObjectScalerType2)
            {
                var uiObj = GetComponent<UIObjectScalerType2>();
                if (uiObj.globalScale)
                {
                    float screenHeight = Screen.height;
                    uiObj.size = new Vector2(uiObj.size.x, (preferredValues.y + 10) / screenHeight);
                }
            }
        }        
    }
}
