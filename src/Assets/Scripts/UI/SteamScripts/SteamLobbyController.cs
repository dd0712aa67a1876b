/*
 * Drives the Steam lobby screen. Player controllers register in the network manager's gamePlayers
 * list and call UpdateLobbyName and UpdatePlayerList here, which keep one PlayerListItem per
 * player, matched by connectionID. FindLocalPlayer must run before the start button can work.
 * Update enables that button only for the server-side local player when at least two players are
 * present. Starting a game is handed to the local controller, which sends the request to the
 * server.
 */
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SteamLobbyController : MonoBehaviour
{

    /// <summary>
    /// Set by the first instance to run Awake; any later instance leaves it unchanged, and player
    /// controllers reach the lobby through it.
    /// </summary>
    public static SteamLobbyController instance;

    public TMP_Text lobbyNameText;

    //player data game object
    public GameObject playerListViewContent;
    public GameObject playerListItemPrefab;
    public GameObject localPlayerObject;

    //Other data

    public ulong currentLobbyID;
    public bool playerItemCreated = false;
    private List<PlayerListItem> playerListItems = new List<PlayerListItem>();
    public SteamPlayerObjectController localPlayerController;



    CustomNetworkManagerSteam _manager;

    /// <summary>
    /// The cast of the network manager singleton is cached once it succeeds. While the cast yields
    /// null, each access tries again.
    /// </summary>
    CustomNetworkManagerSteam manager {
        get {
            if(_manager != null)
            {
                return _manager;
            }
            return _manager = CustomNetworkManagerSteam.singleton as CustomNetworkManagerSteam;
        }
    }

    public Button mainMenuButton;
    public Button startGameButton;

    private void Awake()
    {
        if (instance == null) instance = this;
    }




	private void Update()
    {
        //only if you are the host you can be able to start game
        if(localPlayerController != null)
        {
            if (localPlayerController.isServer)
            {
                // Two or more registered players are needed, which matches the check CanStartGame
                // makes on the controller side.
                startGameButton.interactable = manager.gamePlayers.Count >= 2;

            }else
            {
                startGameButton.interactable = false;
            }
        }else
        {
            startGameButton.interactable = false;
        }

    }

    private void Start()
    {
        startGameButton.interactable = false;
    }

    public void UpdateLobbyName()
    {
        currentLobbyID = manager.GetComponent<SteamLobby>().currentLobbyID;
        // The lobby's "name" metadata is read from Steam using the ID stored on the SteamLobby
        // component next to the manager.
        lobbyNameText.text = SteamMatchmaking.GetLobbyData(new CSteamID(currentLobbyID), "name");
    }


    /// <summary>
    /// The checks run in sequence against the updated counts. For example, with 1 item and 2
    /// players, a client item is added, the counts then match, and UpdatePlayerItem refreshes the
    /// names in the same call.
    /// </summary>
    public void UpdatePlayerList()
    {
        //only call only once
        if(!playerItemCreated)
        {
            CreateHostPlayerItem();
        }

        //if new player join
        if (playerListItems.Count < manager.gamePlayers.Count)
        {
            CreateClientPlayerItem();
        }

        //if we end up with with more players than in playerListItem
        if(playerListItems.Count > manager.gamePlayers.Count)
        {
            RemovePlayerItem();
        }

        //if we have exactly the amount of players
        if(playerListItems.Count == manager.gamePlayers.Count)
        {
            UpdatePlayerItem();
        }
    }

    /// <summary>
    /// Despite the name, this creates an item for every player currently in gamePlayers, then sets
    /// playerItemCreated so the bulk build runs only once.
    /// </summary>
    public void CreateHostPlayerItem()
    {
       
        foreach (SteamPlayerObjectController player in manager.gamePlayers)
        {
            //host
            GameObject newPlayerItem = Instantiate(playerListItemPrefab);
            PlayerListItem newPlayerItemScript = newPlayerItem.GetComponent<PlayerListItem>();

            newPlayerItemScript.playerName = player.playerName;
            newPlayerItemScript.connectionID = player.connectionID;
            newPlayerItemScript.playerSteamID = player.playerSteamID;
            newPlayerItemScript.SetPlayerValues();

            // The item is parented under the list content and its scale reset to one so it matches
            // the list's layout.
            newPlayerItem.transform.SetParent(playerListViewContent.transform);
            newPlayerItem.transform.localScale = Vector3.one;

            playerListItems.Add(newPlayerItemScript);
            //Done with hosting
        }

        playerItemCreated = true;
    }

    /// <summary>
    /// An item is added only for players whose connectionID has no item yet, so repeated calls do
    /// not create duplicates.
    /// </summary>
    public void CreateClientPlayerItem()
    {
        //client
        foreach (SteamPlayerObjectController player in manager.gamePlayers)
        {
            // add the extra new player all the list has not added yet 
            if (!playerListItems.Any(b => b.connectionID == player.connectionID))
            {
                GameObject newPlayerItem = Instantiate(playerListItemPrefab);
                PlayerListItem newPlayerItemScript = newPlayerItem.GetComponent<PlayerListItem>();

                newPlayerItemScript.playerName = player.playerName;
                newPlayerItemScript.connectionID = player.connectionID;
                newPlayerItemScript.playerSteamID = player.playerSteamID;
                newPlayerItemScript.SetPlayerValues();

                newPlayerItem.transform.SetParent(playerListViewContent.transform);
                newPlayerItem.transform.localScale = Vector3.one;

                playerListItems.Add(newPlayerItemScript);
            }
        }


    }

    /// <summary>
    /// Names are copied from each player onto the item with the same connectionID and redrawn,
    /// picking up names that arrived after the item was made.
    /// </summary>
    public void UpdatePlayerItem()
    {
        foreach (SteamPlayerObjectController player in manager.gamePlayers)
        {
            //match player .connectionID and playerListITem .connectionID
            foreach (PlayerListItem playerListItemScript in playerListItems)
            {
                if (playerListItemScript.connectionID == player.connectionID)
                {
                    playerListItemScript.playerName = player.playerName;
                    playerListItemScript.SetPlayerValues();
                }
            }
        }
    }


    /// <summary>
    /// Stale items are collected first and removed afterwards, because removing from
    /// playerListItems while iterating over it would break the foreach.
    /// </summary>
    public void RemovePlayerItem()
    {
        List<PlayerListItem> playerListItemToRemove = new List<PlayerListItem>();

        foreach (PlayerListItem listItem in playerListItems)
        {
            //making sure listitem still exist
            if (!manager.gamePlayers.Any(b => b.connectionID == listItem.connectionID))
            {
                playerListItemToRemove.Add(listItem);
            }
        }
        if (playerListItemToRemove.Count > 0)
        {
            foreach (PlayerListItem listItem in playerListItemToRemove)
            {
                GameObject objectToRemove = listItem.gameObject;
                playerListItems.Remove(listItem);
                Destroy(objectToRemove);
                objectToRemove = null;
            }
        }
    }


    /// <summary>
    /// This depends on the local controller having renamed its object to "LocalGamePlayer" first.
    /// The start button is shown only to the player with authority over that object.
    /// </summary>
    public void FindLocalPlayer()
    {
        localPlayerObject = GameObject.Find("LocalGamePlayer");
        localPlayerController = localPlayerObject.GetComponent<SteamPlayerObjectController>();
        startGameButton.gameObject.SetActive(localPlayerController.hasAuthority);
    }

    public void StartGame(string sceneName)
    {
        localPlayerController.CanStartGame(sceneName);


    }


    public void MainMenuButtonClicked()
    {
        FindObjectOfType<SteamLobby>().ReturnToMainMenu();
    }
}
