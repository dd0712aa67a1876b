/*
 * Tooltip that follows the mouse 20 pixels to its right. Show sets its text and the object it
 * describes, and the tooltip hides itself once that object is cleared or destroyed, since a
 * destroyed Unity object compares equal to null.
 */
using UnityEngine;
using TMPro;

public class HoverDescription : MonoBehaviour
{
    public GameObject currentHover;
    public TextMeshProUGUI textbox;

    RectTransform rect;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    public void Show(GameObject hovering, string str)
    {
        currentHover = hovering;
        gameObject.SetActive(true);
        textbox.SetText(str);
    }

    public void Hide()
    {
        currentHover = null;
        gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        rect.position = Input.mousePosition + new Vector3(20, 0);

        if(currentHover == null)
        {
            gameObject.SetActive(false);
        }
    }
}
