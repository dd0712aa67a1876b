/*
 * Runs in the editor too and each frame sets the text's largest auto-size font to base size times
 * screen height over 600.
 */
using UnityEngine;
using TMPro;

[ExecuteAlways]
public class ScaleTextMaxSizeWithScreenHeight : MonoBehaviour
{
    public float baseSize = 14.0f;
    

    // Update is called once per frame
    void Update()
    {
        TMP_Text text = GetComponent<TMP_Text>();

        if (text)
        {
            text.fontSizeMax = baseSize * Screen.height / 600.0f;
        }
    }
}
