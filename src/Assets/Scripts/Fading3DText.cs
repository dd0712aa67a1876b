/*
 * Shows a text fully opaque for 0.8 s after SetText, then fades it to transparent over 0.5 s and
 * destroys its object.
 */
using TMPro;
using UnityEngine;

public class Fading3DText : MonoBehaviour
{
    TMP_Text text;
    float startTime;

    const float stayTime = 0.8f;
    const float fadeTime = 0.5f;

    public void SetText(string str)
    {
        text = GetComponentInChildren<TMP_Text>();
        text.SetText(str);
        startTime = Time.time;
    }

    void Update()
    {
        float time = Time.time - startTime;
        if (time > stayTime)
        {
            // Alpha falls linearly: at 1.05 s it is 1 - 0.25 / 0.5 = 0.5.
            text.alpha = 1 - (time - stayTime) / fadeTime;
        }

        if (time > (stayTime + fadeTime))
        {
            Destroy(gameObject);
        }
    }
}
