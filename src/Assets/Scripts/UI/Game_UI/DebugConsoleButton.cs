using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DebugConsoleButton : MonoBehaviour
{
    public TMP_Text text;

    CardEffect effect;
    Player playerRef;

    bool resolving;

    /// <summary>
    /// The name may carry surrounding whitespace, so it is trimmed before display.
    /// </summary>
    public void Setup(string name, string[] codeLines, Player player)
    {
        text.SetText(name.Trim());
        effect = CardLibrary.ParseSingleEffect(codeLines);
        playerRef = player;
    }

    public void Clicked()
    {
        //Make sure the board is in a valid state (i.e. presets have finished loading, no other effects are playing, etc.)
        if(!playerRef.busy && playerRef.game.QueueIsEmpty() && !resolving)
        {
            Debug.Log("debug button clicked");
            StartCoroutine(Routine());
        }
    }

    /// <summary>
    /// resolving stays true until the queue check finishes, which keeps this button disabled the
    /// whole time.
    /// </summary>
    IEnumerator Routine()
    {
        resolving = true;

        // The player's first card is the effect's source, so myCards must not be empty.
        playerRef.game.QueueAction(effect, playerRef, playerRef.myCards[0], EffectSpeedType.Normal);

        //Try to resolve the stack
        yield return StartCoroutine(playerRef.game.CheckQueue());

        resolving = false;
    }

    //Stop users from repeatedly clicking the button while playing to mess things up
    //Also restrict user to not press buttons if another effect is using the queue (i.e. "while this button effect is active, disable all other button clicks")
    public void Update()
    {
        GetComponent<Button>().interactable = !playerRef.busy && playerRef.game.QueueIsEmpty() && !resolving;
    }
}
