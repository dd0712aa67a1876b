// Stand-in for Mirror's NetworkManager, running everything in one process as Mirror's host mode does:
// StartHost makes this process server and local client; StartClient while a host runs connects another in-process
// client over loopback. Scene changes (onlineScene, ServerChangeScene, offlineScene) go through SceneManager, and
// once a scene is loaded its networked objects are spawned and players are added for connections that have none.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton { get; internal set; }

		public bool dontDestroyOnLoad = true;
		public string networkAddress = "localhost";
		public string offlineScene = "";
		public string onlineScene = "";
		public GameObject playerPrefab;
		public bool autoCreatePlayer = true;
		public int maxConnections = 100;

		string loadingScene;
		bool sceneReady;
		readonly List<NetworkConnectionToClient> connecting = new List<NetworkConnectionToClient>();
		int nextConnectionId = 1;
		bool stoppingHost;

		public int numPlayers => NetworkServer.connections.Values.Count(conn => conn.identity != null);

		public virtual void Awake()
		{
			if (singleton != null && singleton != this && dontDestroyOnLoad)
			{
				Destroy(gameObject);
				return;
			}
			singleton = this;
			if (dontDestroyOnLoad)
			{
				transform.SetParent(null);
				DontDestroyOnLoad(gameObject);
			}
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		public virtual void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}

		public void StartServer()
		{
			if (NetworkServer.active)
			{
				Debug.LogWarning("Server already started.");
				return;
			}
			SetupServer();
			if (!ChangeToOnlineScene())
			{
				NetworkServer.SpawnObjects();
			}
		}

		public void StartHost()
		{
			if (NetworkServer.active || NetworkClient.active)
			{
				Debug.LogWarning("Server or Client already started.");
				return;
			}
			SetupServer();
			NetworkClient.active = true;
			NetworkServer.localConnection = new NetworkConnectionToClient(0);
			NetworkServer.AddConnection(NetworkServer.localConnection);
			OnStartClient();
			if (!ChangeToOnlineScene())
			{
				NetworkServer.SpawnObjects();
				connecting.Add(NetworkServer.localConnection);
			}
		}

		public void StartClient()
		{
			if (!NetworkServer.active || NetworkServer.localConnection == null)
			{
				Debug.LogWarning("Client could not connect to " + networkAddress + ": no host is running in this process.");
				return;
			}
			if (NetworkServer.connections.Count >= maxConnections)
			{
				Debug.LogWarning("Server full, client could not connect.");
				return;
			}
			NetworkConnectionToClient conn = new NetworkConnectionToClient(nextConnectionId++);
			NetworkServer.AddConnection(conn);
			OnStartClient();
			connecting.Add(conn);
		}

		public void StartClient(Uri uri)
		{
			networkAddress = uri.Host;
			StartClient();
		}

		// Stops the in-process client that connected last (the host's own client when it is the only one).
		public void StopClient()
		{
			NetworkConnectionToClient conn = NetworkServer.connections.Values.LastOrDefault(c => c != NetworkServer.localConnection);
			if (conn != null)
			{
				NetworkServer.RemoveConnection(conn);
				OnServerDisconnect(conn);
				OnClientDisconnect(conn);
				OnStopClient();
				return;
			}
			StopHostClient();
		}

		void StopHostClient()
		{
			NetworkConnectionToClient conn = NetworkServer.localConnection;
			if (conn == null)
			{
				return;
			}
			OnServerDisconnect(conn);
			NetworkServer.RemoveConnection(conn);
			OnClientDisconnect(conn);
			OnStopClient();
			NetworkClient.Shutdown();
		}

		public void StopHost()
		{
			if (stoppingHost || !NetworkServer.active)
			{
				return;
			}
			stoppingHost = true;
			StopHostClient();
			OnStopServer();
			NetworkServer.Shutdown();
			loadingScene = null;
			sceneReady = false;
			connecting.Clear();
			stoppingHost = false;
			if (!string.IsNullOrWhiteSpace(offlineScene) && SceneManager.GetActiveScene().name != offlineScene)
			{
				SceneManager.LoadScene(offlineScene);
			}
		}

		public virtual void ServerChangeScene(string newSceneName)
		{
			if (string.IsNullOrWhiteSpace(newSceneName))
			{
				Debug.LogError("ServerChangeScene empty scene name");
				return;
			}
			foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
			{
				conn.isReady = false;
			}
			loadingScene = newSceneName;
			// The scene loads through one synchronous SceneManager.LoadScene call that every
			// in-process client shares. Mirror loads it with LoadSceneAsync and sends remote
			// clients a message to load it too.
			SceneManager.LoadScene(newSceneName);
		}

		void SetupServer()
		{
			NetworkServer.active = true;
			NetworkServer.OnDisconnectedEvent = conn =>
			{
				OnServerDisconnect(conn);
				OnClientDisconnect(conn);
			};
			OnStartServer();
		}

		bool ChangeToOnlineScene()
		{
			if (string.IsNullOrWhiteSpace(onlineScene) || SceneManager.GetActiveScene().name == onlineScene)
			{
				return false;
			}
			ServerChangeScene(onlineScene);
			return true;
		}

		void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			if (this == null)
			{
				return;
			}
			NetworkServer.RecordSceneObjects();
			sceneReady = loadingScene != null && scene.name == loadingScene;
		}

		// As Mirror does in LateUpdate: finish a scene change once the new scene has started, then let
		// connected clients get ready and add their players.
		public virtual void LateUpdate()
		{
			if (sceneReady && NetworkServer.active)
			{
				string sceneName = loadingScene;
				sceneReady = false;
				loadingScene = null;
				NetworkServer.SpawnObjects();
				OnServerSceneChanged(sceneName);
				connecting.Clear();
				connecting.AddRange(NetworkServer.connections.Values.OrderBy(c => c.connectionId));
			}
			if (loadingScene != null)
			{
				return;
			}
			foreach (NetworkConnectionToClient conn in connecting.ToList())
			{
				connecting.Remove(conn);
				conn.isReady = true;
				if (autoCreatePlayer && conn.identity == null && NetworkServer.connections.ContainsKey(conn.connectionId))
				{
					OnServerAddPlayer(conn);
				}
			}
		}

		public virtual void OnServerAddPlayer(NetworkConnection conn)
		{
			// Start positions are ignored here. Mirror's default instantiates the player at the
			// transform that GetStartPosition returns, when one is registered. Here the player
			// always takes the prefab's own position and rotation.
			GameObject player = Instantiate(playerPrefab);
			player.name = playerPrefab.name + " [connId=" + conn.connectionId + "]";
			NetworkServer.AddPlayerForConnection(conn, player);
		}

		public virtual void OnServerDisconnect(NetworkConnection conn)
		{
			NetworkServer.DestroyPlayerForConnection(conn);
		}

		public virtual void OnClientDisconnect(NetworkConnection conn)
		{
		}

		public virtual void OnServerSceneChanged(string sceneName)
		{
		}

		public virtual void OnStartServer()
		{
		}

		public virtual void OnStartClient()
		{
		}

		public virtual void OnStopServer()
		{
		}

		public virtual void OnStopClient()
		{
		}
	}
}
