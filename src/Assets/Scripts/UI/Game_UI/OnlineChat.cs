/*
 * Chat panel: a typed line ending in a newline is sent to the server through the local network
 * player, and PrintMessage adds received lines to a stack laid out newest first. The show and hide
 * buttons toggle the input and the message list, and UseAsAIDebug shows only the messages.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Mirror;

public class OnlineChat : MonoBehaviour
{
    public TMP_InputField input;
    public ChatMessage messagePrefab;

    public Button hideButton;
    public Button showButton;

    List<ChatMessage> allMessages = new List<ChatMessage>();

    public Transform messageParent;


    void Awake()
	{
        showButton.gameObject.SetActive(false);
	}

    public void ShowButtonPressed()
	{
        showButton.gameObject.SetActive(false);
        hideButton.gameObject.SetActive(true);
        input.gameObject.SetActive(true);
        messageParent.gameObject.SetActive(true);
    }

    public void HideButtonPressed()
    {
        showButton.gameObject.SetActive(true);
        hideButton.gameObject.SetActive(false);
        input.gameObject.SetActive(false);
        messageParent.gameObject.SetActive(false);
    }

    public void OnTextChanged()
	{
        var text = input.text;
        // A newline in the field is taken as Enter and ends the message.
        if(text.Contains("\n"))
		{
            text = text.Replace("\n", "");

            if(text.Trim().Length > 0)
			{
                // The field is cleared without raising the change event again, and blank lines are
                // not sent.
                input.SetTextWithoutNotify("");

                var playerUI = FindObjectOfType<PlayerUI>();
                if(playerUI && playerUI.player && playerUI.player.myNetworkPlayer)
				{
                    playerUI.player.myNetworkPlayer.Cmd_SendChat(text);
                }
            }
        }        
	}

    public void PrintMessage(string str)
	{
        var newMsg = Instantiate(messagePrefab, messageParent);
        newMsg.SetMessage(str);
        allMessages.Add(newMsg);
        UpdateMessagePositions();
	}

    void UpdateMessagePositions()
	{
        int linecount = 0;
        for(int i = allMessages.Count - 1; i >= 0; i--)
		{
            
            allMessages[i].SetPosition(linecount);
            linecount += allMessages[i].lineCount;
        }
	}

    public void DestroyMessage(ChatMessage msg)
	{
        // The message leaves the list before repositioning, so its lines no longer count.
        allMessages.Remove(msg);
        Destroy(msg.gameObject);
        UpdateMessagePositions();
    }

    public void UseAsAIDebug()
	{
        gameObject.SetActive(true);
        showButton.gameObject.SetActive(false);
        hideButton.gameObject.SetActive(false);
        input.gameObject.SetActive(false);
        messageParent.gameObject.SetActive(true);
    }
}
