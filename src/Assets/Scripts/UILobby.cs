/*
 * Lobby panel that disables the join button, host button and match input once Host or Join runs;
 * nothing here turns them back on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UILobby : MonoBehaviour
{
    public TMP_InputField joinMatchInput;

    public Button joinButton;
    public Button hostButton;

    public void Host()
    {
        joinButton.interactable = false;
        hostButton.interactable = false;
        joinMatchInput.interactable = false;
    }

    public void Join()
    {
        joinButton.interactable = false;
        hostButton.interactable = false;
        joinMatchInput.interactable = false;
    }

}
