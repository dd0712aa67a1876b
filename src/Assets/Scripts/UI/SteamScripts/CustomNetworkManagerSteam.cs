/*
 * Gives each connection a player object stamped with its connection id, a player number and the
 * Steam ID of the lobby member at the matching index, all taken from the current size of
 * gamePlayers. StartGame switches the server scene, and after the switch any scene holding a
 * GameManagerNetworking triggers Target_SetupSteam for every listed player.
 */
using System.Collections.Generic;
using Mirror;
using Steamworks;

public class CustomNetworkManagerSteam : NetworkManager
{
    public List<SteamPlayerObjectController> gamePlayers { get; } = new List<SteamPlayerObjectController>();

    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        SteamPlayerObjectController gamePlayerInstance = Instantiate(playerPrefab).GetComponent<SteamPlayerObjectController>();
        gamePlayerInstance.connectionID = conn.connectionId;
        // With two players already in gamePlayers, the new one gets number 3 and reads lobby
        // member index 2, so numbers are 1-based while lobby indexes start at 0.
        gamePlayerInstance.playerIDNumber = gamePlayers.Count + 1;
        gamePlayerInstance.playerSteamID = (ulong)SteamMatchmaking.GetLobbyMemberByIndex(new CSteamID(GetComponent<SteamLobby>().currentLobbyID), gamePlayers.Count);

        NetworkServer.AddPlayerForConnection(conn, gamePlayerInstance.gameObject);
    }

    public void StartGame(string sceneName)
    {
        ServerChangeScene(sceneName);
    }

    //The lobby players (kept with DontDestroyOnLoad) join the duel once the server has loaded the game scene
    public override void OnServerSceneChanged(string sceneName)
    {
        base.OnServerSceneChanged(sceneName);
        if (FindObjectOfType<GameManagerNetworking>())
        {
            foreach (SteamPlayerObjectController player in gamePlayers)
            {
                player.Target_SetupSteam(player.connectionToClient);
            }
        }
    }
}
