// The host's scene file for SteamEntry, the Steam lobby: the NetworkManager object (CustomNetworkManagerSteam with
// SteamLobby; playerPrefab = the SteamPlayerObjectController prefab, offlineScene = MainMenu) and a Canvas with the
// lobby (SteamLobbyController: the lobby name, the player list with its PlayerListItem prefab, and the buttons the
// Inspector wires: Host = SteamLobby.HostLobby, StartGame = StartGame(OnlineDuel), MainMenu = MainMenuButtonClicked).
// JoinSecondPlayer is the host's, not the scene's: it stands for another machine whose user joins the lobby through
// Steam (SteamStandIn.JoinAsSecondUser) and whose game then connects to the lobby's host (StartClient). That machine's
// client runs in this process (the Mirror stand-in), so SteamLobby.OnLobbyEntered, seeing the server running here,
// leaves the StartClient to this button; while that client starts, Steam answers for the second user (Player 2).
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void RegisterSteam()
	{
		Runtime.RegisterScene("SteamEntry", BuildSteamEntry);
	}

	public static void BuildSteamEntry()
	{
		GameObject network = new GameObject("NetworkManager");
		CustomNetworkManagerSteam manager = network.AddComponent<CustomNetworkManagerSteam>();
		SteamLobby steamLobby = network.AddComponent<SteamLobby>();
		manager.playerPrefab = SteamPlayerPrefab().gameObject;
		manager.offlineScene = "MainMenu";

		Canvas canvas = UIObject<Canvas>("Canvas", null);
		SteamLobbyController lobby = UIObject<SteamLobbyController>("Lobby", canvas.transform);
		Transform t = lobby.transform;
		lobby.lobbyNameText = Text("lobbyNameText", t, "");
		lobby.playerListViewContent = UIObject("playerListViewContent", t);
		lobby.playerListItemPrefab = PlayerListItemPrefab().gameObject;
		MakeButton("Host", t, "Host", steamLobby.HostLobby);
		lobby.startGameButton = MakeButton("StartGame", t, "Start Game", () => lobby.StartGame(OnlineDuelScene));
		lobby.mainMenuButton = MakeButton("MainMenu", t, "Main Menu", lobby.MainMenuButtonClicked);

		Button join = MakeButton("JoinSecondPlayer", canvas.transform, "Join Second Player", null);
		join.onClick.AddListener(() =>
		{
			join.interactable = false;
			SteamStandIn.CurrentUser = SteamStandIn.SecondUser;
			try
			{
				SteamStandIn.JoinAsSecondUser(new CSteamID(NetworkManager.singleton.GetComponent<SteamLobby>().currentLobbyID));
				NetworkManager.singleton.StartClient();
				// The second machine's player is added and starts (it sends its user's persona name) in these frames.
				Runtime.RunFrames(Host.SettleFrames);
			}
			finally
			{
				SteamStandIn.CurrentUser = SteamStandIn.LocalUser;
			}
		});
	}

	// NetworkManager.playerPrefab: the SteamPlayerObjectController.
	static SteamPlayerObjectController SteamPlayerPrefab()
	{
		GameObject go = Runtime.NewPrefab("SteamPlayer");
		go.AddComponent<NetworkIdentity>();
		return go.AddComponent<SteamPlayerObjectController>();
	}

	// SteamLobbyController.playerListItemPrefab: one player of the list, showing the player's name.
	static PlayerListItem PlayerListItemPrefab()
	{
		PlayerListItem item = UIPrefab<PlayerListItem>("PlayerListItem");
		Runtime.FillSerializedFields(item);
		return item;
	}
}
