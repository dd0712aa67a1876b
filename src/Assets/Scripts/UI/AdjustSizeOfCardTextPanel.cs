/*
 * Every late frame, sets this panel's scaler top offset to the card image's height divided by the
 * parent's height, keeping x; an image of 300 in a 600 parent gives 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdjustSizeOfCardTextPanel : MonoBehaviour
{
    public RectTransform cardImage;
    UIObjectScaler scaler;

    void Start()
    {
        scaler = GetComponent<UIObjectScaler>();
    }

    void LateUpdate()
    {
        float oppHeight = transform.parent.GetComponent<RectTransform>().sizeDelta.y;
        float imgHeight = cardImage.sizeDelta.y;
        float val = imgHeight / oppHeight;
        scaler.topLeftCorner = new Vector2(scaler.topLeftCorner.x,val);
    }
}
