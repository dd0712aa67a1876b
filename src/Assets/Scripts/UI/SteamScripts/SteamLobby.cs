/*
 * Connects Steam lobbies to the Mirror network manager on the same GameObject. Hosting asks Steam
 * for a friends-only lobby sized to maxConnections; once Steam reports success, the host starts
 * and publishes its own Steam ID under HostAddressKey, plus a lobby name. Accepting an invite
 * joins that lobby, and on entering, every peer records the lobby ID, while non-hosts use the
 * published Steam ID as the network address and start a client. ReturnToMainMenu leaves the lobby,
 * stops the host or client, and loads MainMenu.
 */
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SteamLobby : MonoBehaviour
{
    //Callbacks
    protected Callback<LobbyCreated_t> lobbyCreated;
    protected Callback<GameLobbyJoinRequested_t> joinRequest;
    protected Callback<LobbyEnter_t> lobbyEntered;

    public ulong currentLobbyID;
    private const string HostAddressKey = "HostAddress";
    private CustomNetworkManagerSteam manager;

    private void Start()
    {
        manager = GetComponent<CustomNetworkManagerSteam>();

        lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        joinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequest);
        lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
    }

    private void OnDestroy()
    {
        lobbyCreated.Dispose();
        joinRequest.Dispose();
        lobbyEntered.Dispose();
    }

    public void HostLobby()
    {
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, manager.maxConnections);
    }

    private void OnLobbyCreated(LobbyCreated_t callback)
    {
        if (callback.m_eResult != EResult.k_EResultOK)
        {
            return;
        }
        manager.StartHost();

        SteamMatchmaking.SetLobbyData(new CSteamID(callback.m_ulSteamIDLobby), HostAddressKey, SteamUser.GetSteamID().ToString());
        SteamMatchmaking.SetLobbyData(new CSteamID(callback.m_ulSteamIDLobby), "name", SteamFriends.GetPersonaName() + "'s lobby");
    }

    private void OnJoinRequest(GameLobbyJoinRequested_t callback)
    {
        SteamMatchmaking.JoinLobby(callback.m_steamIDLobby);
    }

    private void OnLobbyEntered(LobbyEnter_t callback)
    {
        //everyone
        currentLobbyID = callback.m_ulSteamIDLobby;

        //clients
        if (NetworkServer.active)
        {
            // The host also receives LobbyEnter_t for the lobby it just created, and it is already
            // hosting, so only joiners go on to start a client.
            return;
        }
        manager.networkAddress = SteamMatchmaking.GetLobbyData(new CSteamID(callback.m_ulSteamIDLobby), HostAddressKey);
        manager.StartClient();
    }

    public void ReturnToMainMenu()
    {
        SteamMatchmaking.LeaveLobby(new CSteamID(currentLobbyID));
        if (NetworkServer.active)
        {
            manager.StopHost();
        }
        else
        {
            manager.StopClient();
        }
        SceneManager.LoadScene("MainMenu");
    }
}
