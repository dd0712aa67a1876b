// The host's scene files for LAN play. OnlineEntry: the NetworkManager object (CustomNetworkManager with NetworkDiscovery;
// playerPrefab = the NetworkPlayer prefab, onlineScene = OnlineDuel, offlineScene = MainMenu) and a Canvas with the lobby
// (UILobby, AutoHostClient, and the buttons the Inspector wires: Host = StartHost + AdvertiseServer, Find = StartDiscovery
// with the hosts found listed, Join = StartClient to the host found, JoinLocal, MainMenu = ReturnToMainMenu).
// OnlineDuel: the table of the Duel scene with gameMode Online (Manager, Player1, Player2, CameraPivot, BGMLoader,
// SoundEffectFactory), GameManagerNetworking, OnlineChat, RematchWindow (with its DeckSelector) and one screen per seat.
// Both clients run in this process (the Mirror stand-in): each seat has its own screen, as each client has its own scene:
// Screen1 (Player1, the host's user) and Screen2 (Player2, the second user, whose lobby waits there until that user joins).
// Clicking a screen gives that seat the mouse for the table (cards, zones) and for the rematch window; chat is typed into
// the one OnlineChat, which sends for the first screen's player (OnlineChat finds the first PlayerUI).
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Mirror.Discovery;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	public const string OnlineDuelScene = "OnlineDuel";

	static void RegisterOnline()
	{
		Runtime.RegisterScene("OnlineEntry", BuildOnlineEntry);
		Runtime.RegisterScene(OnlineDuelScene, BuildOnlineDuel);
	}

	public static void BuildOnlineEntry()
	{
		GameObject network = new GameObject("NetworkManager");
		CustomNetworkManager manager = network.AddComponent<CustomNetworkManager>();
		network.AddComponent<NetworkDiscovery>();
		manager.playerPrefab = NetworkPlayerPrefab().gameObject;
		manager.onlineScene = OnlineDuelScene;
		manager.offlineScene = "MainMenu";

		Canvas canvas = UIObject<Canvas>("Canvas", null);
		MakeLobby(canvas.transform, true);
	}

	// The lobby as OnlineEntry shows it; the second user's copy (in OnlineDuel) has no Host and no MainMenu button.
	static UILobby MakeLobby(Transform parent, bool entryScene)
	{
		UILobby lobby = UIObject<UILobby>("Lobby", parent);
		Transform t = lobby.transform;
		AutoHostClient auto = lobby.gameObject.AddComponent<AutoHostClient>();
		DiscoveredServers servers = UIObject<DiscoveredServers>("Servers", t);
		lobby.hostButton = MakeButton("Host", t, "Host", () =>
		{
			lobby.Host();
			NetworkManager.singleton.StartHost();
			NetworkManager.singleton.GetComponent<NetworkDiscovery>().AdvertiseServer();
		});
		MakeButton("Find", t, "Find Games", servers.Find);
		lobby.joinButton = MakeButton("Join", t, "Join", () =>
		{
			lobby.Join();
			servers.Join();
		});
		MakeButton("JoinLocal", t, "Join Local", auto.JoinLocal);
		if (entryScene)
		{
			MakeButton("MainMenu", t, "Main Menu", auto.ReturnToMainMenu);
		}
		else
		{
			lobby.hostButton.gameObject.SetActive(false);
		}
		Runtime.FillSerializedFields(lobby);
		return lobby;
	}

	// NetworkManager.playerPrefab: the NetworkPlayer.
	static NetworkPlayer NetworkPlayerPrefab()
	{
		GameObject go = Runtime.NewPrefab("NetworkPlayer");
		go.AddComponent<NetworkIdentity>();
		return go.AddComponent<NetworkPlayer>();
	}

	public static void BuildOnlineDuel()
	{
		GameObject managerObject = new GameObject("Manager");
		GameManager game = managerObject.AddComponent<GameManager>();
		game.gameMode = GameManager.GameMode.Online;
		game.fadingTextPrefab = FadingTextPrefab();
		game.pulseEffectPrefab = PulseEffectPrefab();
		new GameObject("GameManagerNetworking").AddComponent<GameManagerNetworking>();

		GameObject pivot = new GameObject("CameraPivot");
		Child("Main Camera", pivot.transform).AddComponent<Camera>().gameObject.AddComponent<CameraZoomAdjustment>();
		new GameObject("BGMLoader").AddComponent<BGMLoader>();
		MakeSoundEffectFactory();

		DeckCard cardPrefab = CardPrefab();
		Player player1 = MakePlayer("Player1", cardPrefab, 1);
		Player player2 = MakePlayer("Player2", cardPrefab, -1);
		game.turnPlayer = player1;
		game.defendingPlayer = player2;
		// The scene file holds Player._busy unticked: online, ChooseCards waits for !busy from the first choice on.
		SetField(player1, "_busy", false);
		SetField(player2, "_busy", false);

		Canvas canvas = UIObject<Canvas>("Canvas", null);
		Seats seats = canvas.gameObject.AddComponent<Seats>();
		seats.game = game;
		seats.players = new[] { player1, player2 };
		seats.screens = new PlayerUI[2];
		for (int i = 0; i < 2; i++)
		{
			int seat = i;
			Button screen = MakeButton("Screen" + (i + 1), canvas.transform, "Player " + (i + 1), () => seats.TakeMouse(seat));
			seats.screens[i] = MakePlayerUI(screen.transform);
		}
		seats.secondLobby = MakeLobby(seats.screens[1].transform.parent, false).gameObject;

		OnlineChat chat = UIObject<OnlineChat>("OnlineChat", canvas.transform);
		chat.input = UIObject<TMP_InputField>("input", chat.transform);
		chat.input.onValueChanged.AddListener(_ => chat.OnTextChanged());
		chat.messageParent = UIObject("messageParent", chat.transform).transform;
		chat.hideButton = MakeButton("Hide", chat.transform, "Hide Chat", chat.HideButtonPressed);
		chat.showButton = MakeButton("Show", chat.transform, "Show Chat", chat.ShowButtonPressed);
		chat.messagePrefab = ChatMessagePrefab();
		foreach (PlayerUI ui in seats.screens) ui.chat = chat;

		RematchWindow rematch = UIObject<RematchWindow>("RematchWindow", canvas.transform);
		Text("Text", rematch.transform, "Rematch?");
		rematch.yesButton = MakeButton("Yes", rematch.transform, "Rematch", rematch.YesClicked);
		MakeButton("No", rematch.transform, "Leave", rematch.NoClicked);
		MakeButton("ChangeDeck", rematch.transform, "Change Deck", rematch.ChangeDeckClicked);
		rematch.deckSelector = MakeDeckSelector(rematch.transform, seats.screens[0]);
		rematch.gameObject.SetActive(false);
		seats.rematch = rematch;
	}

	// OnlineChat.messagePrefab: one chat line.
	static ChatMessage ChatMessagePrefab()
	{
		ChatMessage message = UIPrefab<ChatMessage>("ChatMessage");
		message.gameObject.AddComponent<UIObjectScalerType2>();
		message.gameObject.AddComponent<Image>();
		message.gameObject.AddComponent<CanvasGroup>();
		message.textbox = Text("textbox", message.transform, "");
		return message;
	}
}

// Mirror's NetworkDiscoveryHUD part that the lobby's Inspector wiring stands for: Find starts discovery and lists each
// host found (its address), Join connects to the first host found.
public class DiscoveredServers : MonoBehaviour
{
	public readonly List<ServerResponse> found = new List<ServerResponse>();
	NetworkDiscovery discovery;

	void Start()
	{
		discovery = NetworkManager.singleton.GetComponent<NetworkDiscovery>();
		if (discovery) discovery.OnServerFound.AddListener(OnServerFound); // the Steam game's manager has none
	}

	void OnDestroy()
	{
		if (discovery) discovery.OnServerFound.RemoveListener(OnServerFound);
	}

	public void Find()
	{
		found.Clear();
		foreach (Transform entry in transform.Cast<Transform>().ToList()) Destroy(entry.gameObject);
		discovery.StartDiscovery();
	}

	void OnServerFound(ServerResponse response)
	{
		if (found.Any(r => r.serverId == response.serverId)) return;
		found.Add(response);
		Scenes.Text("Server", transform, response.uri.ToString());
	}

	public void Join()
	{
		if (found.Count == 0)
		{
			Debug.Log("No game found: Find Games first");
			return;
		}
		discovery.StopDiscovery();
		NetworkManager.singleton.StartClient(found[0].uri);
	}
}

// The two seats of the online duel in one process. Each client has its own scene, so its own PlayerUI; here
// NetworkPlayer.Target_CreateReferences binds every client to the first PlayerUI it finds and makes its Player the
// GameManager's localPlayer. Each frame a joined seat is bound to its own screen (PlayerUI.Setup on a screen cleared of
// the other client's listeners), and localPlayer is the seat that has the mouse (TakeMouse), as on that user's machine.
public class Seats : MonoBehaviour
{
	public GameManager game;
	public Player[] players;
	public PlayerUI[] screens;
	public GameObject secondLobby;
	public RematchWindow rematch;
	public int mouse;

	void Update()
	{
		for (int i = 0; i < players.Length; i++)
		{
			NetworkPlayer client = players[i].myNetworkPlayer;
			if (client != null && client.myPlayer == players[i] && client.ui != screens[i])
			{
				Rebind();
				break;
			}
		}
		if (secondLobby.activeSelf && players[1].myNetworkPlayer != null) secondLobby.SetActive(false);
	}

	void Rebind()
	{
		for (int i = 0; i < players.Length; i++)
		{
			NetworkPlayer client = players[i].myNetworkPlayer;
			PlayerUI ui = screens[i];
			ui.phaseChangeButton.onClick.RemoveAllListeners();
			ui.handDoneButton.onClick.RemoveAllListeners();
			ui.clockDoneButton.onClick.RemoveAllListeners();
			ui.cancelButton.onClick.RemoveAllListeners();
			foreach (Toggle toggle in new[] { ui.askBeforeOptionalToggle, ui.skipCounterStepToggle, ui.encoreOverlayToggle, ui.encore3Toggle, ui.selectEncoreOrderToggle })
				toggle.onValueChanged.RemoveAllListeners();
			if (client == null || client.myPlayer != players[i]) continue;
			client.ui = ui;
			players[i].ui = ui;
			ui.Setup(players[i]);
		}
		game.localPlayer = players[mouse];
	}

	// The user at screen `seat` takes the mouse.
	public void TakeMouse(int seat)
	{
		mouse = seat;
		game.localPlayer = players[seat];
		if (rematch.gameObject.activeSelf && players[seat].myNetworkPlayer != null) rematch.Open(players[seat].myNetworkPlayer);
		Debug.Log("Player " + (seat + 1) + " has the mouse");
	}
}
