/*
 * Shows one chat message in a box that grows with its text and fades away. SetMessage sets the
 * text, counts its rendered lines to size the box, and schedules a fade. SetPosition stacks the
 * box above the lines of messages below it. Update then lowers the CanvasGroup alpha linearly over
 * two seconds once the delay has passed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatMessage : MonoBehaviour
{
    public TMP_Text textbox;
    public float fadeDelay = 10;

    UIObjectScalerType2 uiScaler;
    Image backgroundImage;
    float heightPerLine;
    CanvasGroup canvasGroup;

    [System.NonSerialized]
    public int lineCount;

    bool fading;
    float fadeStartTime, fadeEndTime;

    private void Awake()
    {
        uiScaler = GetComponent<UIObjectScalerType2>();
        backgroundImage = GetComponent<Image>();
        heightPerLine = uiScaler.size.y; //Assumes the height specified in the prefab is correct for ONE line
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void SetMessage(string msg)
    {
        textbox.SetText(msg);
        textbox.ForceMeshUpdate();
        if (textbox.textInfo != null)
        {
            lineCount = textbox.textInfo.lineCount;
            uiScaler.size.Set(uiScaler.size.x, lineCount * heightPerLine);
        }
        FadeOut(fadeDelay);
    }

    public void SetPosition(int linesBelowThis)
    {
        // The offset includes this message's own lines. With 3 lines below, 2 lines here and 20
        // units per line, the top sits 100 units down.
        float height = (linesBelowThis + lineCount) * heightPerLine;
        uiScaler.topLeftCorner.Set(uiScaler.topLeftCorner.x, -height); //Need the negative because of how canvas positions stuff (lol)
    }

    public void FadeOut(float delay)
    {
        fading = true;
        fadeStartTime = Time.time + delay;
        fadeEndTime = Time.time + 2 + delay; //Take 2 seconds to fade out
    }

    private void Update()
    {
        if (fading && Time.time > fadeStartTime)
        {
            if(Time.time < fadeEndTime) {
                // Alpha falls from 1 at fadeStartTime to 0 at fadeEndTime, so one second into the
                // two-second fade it is 0.5.
                canvasGroup.alpha = (fadeEndTime - Time.time) / (fadeEndTime - fadeStartTime);
            }
            else {
                canvasGroup.alpha = 0;
            }
        }
    }
}
