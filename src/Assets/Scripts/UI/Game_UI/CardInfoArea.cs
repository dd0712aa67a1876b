/*
 * Every OnGUI call sizes this rect to the parent's full height and to the parent's width minus
 * playerUI's width, so a 1920 parent with a 400 playerUI gives 1520.
 */
using UnityEngine;

public class CardInfoArea : MonoBehaviour
{
    public RectTransform playerUI;
    private void OnGUI()
    {
        RectTransform rt = GetComponent<RectTransform>();
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, transform.parent.GetComponent<RectTransform>().rect.width - playerUI.rect.width);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, transform.parent.GetComponent<RectTransform>().rect.height);
    }
}
