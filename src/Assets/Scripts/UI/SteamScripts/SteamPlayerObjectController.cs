/*
 * Represents one player in the Steam lobby as a networked object. Its synced fields carry the
 * connection, Steam ID and display name. On client start it registers itself in the manager's
 * gamePlayers list and refreshes the lobby UI, and it unregisters when it stops. The owning client
 * sends its Steam persona name to the server, and the name hook refreshes the lobby list on
 * clients. Later, the server's TargetRpc makes the owner build its deck string and join the game.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Steamworks;

public class SteamPlayerObjectController : NetworkPlayer
{
    //player data

    [SyncVar]
    public int connectionID;

    [SyncVar]
    public int playerIDNumber;

    [SyncVar]
    public ulong playerSteamID;

    [SyncVar(hook = nameof(PlayerNameUpdate))]
    public string playerName;

    CustomNetworkManagerSteam _manager;

    CustomNetworkManagerSteam manager {
        get {
            if (_manager != null) {
                return _manager;
            }
            return _manager = CustomNetworkManagerSteam.singleton as CustomNetworkManagerSteam;
        }
    }


    private void Start()
    {
        //this code is when gameobject get spawned in host side will not be destroy
        DontDestroyOnLoad(gameObject);

    }

    /// <summary>
    /// The rename to "LocalGamePlayer" must happen before FindLocalPlayer, which looks the object
    /// up by that name.
    /// </summary>
    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        CmdSetPlayerName(SteamFriends.GetPersonaName());
        gameObject.name = "LocalGamePlayer";

        SteamLobbyController.instance.FindLocalPlayer();
        SteamLobbyController.instance.UpdateLobbyName();

    }


    /// <summary>
    /// Registration comes before UpdatePlayerList so the list counts include this player.
    /// </summary>
    public override void OnStartClient()
    {
        manager.gamePlayers.Add(this);

        SteamLobbyController.instance.UpdateLobbyName();
        SteamLobbyController.instance.UpdatePlayerList();
        base.OnStartClient();
    }

    public override void OnStopClient()
    {
        // Any exception while unregistering is caught and ignored, so base.OnStopClient still
        // runs.
        try
        {
            manager.gamePlayers.Remove(this);
            SteamLobbyController.instance.UpdatePlayerList();
        }
        catch
        {
        }

        base.OnStopClient();
    }

    public override void OnStartLocalPlayer()
    {
    }

    //////////
    ///Client Code
    //////////
    [Command]
    private void CmdSetPlayerName(string name)
    {
        // Runs on the server. The hook is called directly with the old and new name; it assigns
        // the SyncVar there, and the change then reaches clients.
        this.PlayerNameUpdate(this.playerName, name);
        //here is where we can add more information about the specific player that we need
    }

    /// <summary>
    /// On the server this stores the name. On clients, including a host, it rebuilds the lobby list
    /// so the new name is shown.
    /// </summary>
    public void PlayerNameUpdate(string oldValue, string newValue)
    {
        if (isServer)
        {
            this.playerName = newValue;//this comes from sync 
        }

        if(isClient)
        {
            SteamLobbyController.instance.UpdatePlayerList();
        }
    }

    public void CanStartGame(string sceneName)
    {
        // Only the owning client may ask to start, and only when the manager reports at least two
        // players.
        if (base.hasAuthority)
        {
            Debug.Log("starting with " + manager.numPlayers + " players.");
            if (manager.numPlayers >= 2)
            {
                Cmd_CanStartGame(sceneName);
            }
        }
    }

    [Command]
    public void Cmd_CanStartGame(string sceneName)
    {
        manager.StartGame(sceneName);
    }

    public void SetupSoundsSteam() {
        soundEffectFactory = FindObjectOfType<SoundEffectFactory>();
        bgmPlayer = FindObjectOfType<BGMLoader>();
    }

    /// <summary>
    /// Runs on the target client. The deck comes from the menu's chosen deck name when one is set;
    /// otherwise it is built from the Player's deckFile with one card id per line, and the sleeve
    /// name stays empty. Sounds are set up before Cmd_Join sends the deck and sleeve to the server.
    /// </summary>
    [TargetRpc]
    public void Target_SetupSteam(NetworkConnection target)
    {
        netManager = FindObjectOfType<GameManagerNetworking>();
        Debug.Log("Setup called");

        string deckString;
        string sleeveString = "";

        MainMenuSingleton menuSingleton = FindObjectOfType<MainMenuSingleton>();
        if (menuSingleton && menuSingleton.myDeckName != "") {
            string deckToLoad = menuSingleton.myDeckName;
            deckString = DeckSavingAndLoading.GetDeckFileString(deckToLoad);
            sleeveString = DeckSavingAndLoading.GetSleeveName(deckToLoad);
        }
        else {
            //Retrieve deck file
            List<WeissCard> playerDeck = CardLibrary.ReadDeck(FindObjectOfType<Player>().deckFile);
            //Convert deck file to string
            deckString = "";
            foreach (WeissCard card in playerDeck) {
                deckString += card.id + "\n";
            }
        }

        SetupSoundsSteam();

        //SetupPlayer is now on Cmd_Join
        Cmd_Join(this, deckString, sleeveString);
        
    }
}
