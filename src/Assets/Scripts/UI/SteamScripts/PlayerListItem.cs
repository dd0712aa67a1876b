/*
 * A lobby list row holding a player's name and ids; SetPlayerValues shows only the name.
 */
using TMPro;
using UnityEngine;

public class PlayerListItem : MonoBehaviour
{
    public string playerName;
    public int connectionID;
    public ulong playerSteamID;

    public TMP_Text playerNameText;

    public void SetPlayerValues()
    {
        playerNameText.text = playerName;
    }
}
