// Stand-in for Mirror's NetworkServer, running in this process: the spawned objects by netId, the client
// connections (all in this process), Spawn/AddPlayerForConnection with Mirror's callbacks, and Shutdown.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mirror
{
	public static class NetworkServer
	{
		public static bool active { get; internal set; }
		internal static NetworkConnectionToClient localConnection;
		internal static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
		internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
		internal static readonly List<NetworkIdentity> sceneObjects = new List<NetworkIdentity>();
		internal static Action<NetworkConnectionToClient> OnDisconnectedEvent;
		static uint nextNetworkId = 1;
		static bool shuttingDown;

		internal static NetworkIdentity FindSpawned(uint netId)
		{
			return spawned.TryGetValue(netId, out NetworkIdentity identity) && identity != null ? identity : null;
		}

		/// <summary>
		/// Spawn, AddPlayerForConnection and RecordSceneObjects add a NetworkIdentity to an object
		/// that lacks one. For such an object, Mirror's Spawn and AddPlayerForConnection instead
		/// log an error and spawn nothing.
		/// </summary>
		static NetworkIdentity GetOrAddIdentity(GameObject obj)
		{
			NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
			return identity != null ? identity : obj.AddComponent<NetworkIdentity>();
		}

		public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
		{
			if (!active)
			{
				Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
				return;
			}
			NetworkIdentity identity = GetOrAddIdentity(obj);
			if (identity.netId != 0 && FindSpawned(identity.netId) == identity)
			{
				return;
			}
			identity.connectionToClient = ownerConnection as NetworkConnectionToClient;
			ownerConnection?.clientOwnedObjects.Add(identity);
			identity.netId = nextNetworkId++;
			spawned[identity.netId] = identity;
			identity.isServer = true;
			identity.InvokeOnBehaviours(b => b.OnStartServer());
			if (NetworkClient.active)
			{
				identity.isClient = true;
				if (identity.hasAuthority)
				{
					identity.InvokeOnBehaviours(b => b.OnStartAuthority());
				}
				identity.InvokeOnBehaviours(b => b.OnStartClient());
				if (identity.isLocalPlayer)
				{
					identity.InvokeOnBehaviours(b => b.OnStartLocalPlayer());
				}
			}
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
		{
			if (conn.identity != null)
			{
				Debug.Log("AddPlayer: player object already exists");
				return false;
			}
			conn.identity = GetOrAddIdentity(player);
			conn.isReady = true;
			Spawn(player, conn);
			return true;
		}

		// The networked objects that a scene holds once loaded, as Mirror marks them with a scene id.
		internal static void RecordSceneObjects()
		{
			sceneObjects.Clear();
			foreach (NetworkBehaviour behaviour in Object.FindObjectsOfType<NetworkBehaviour>())
			{
				NetworkIdentity identity = GetOrAddIdentity(behaviour.gameObject);
				if (identity.netId == 0 && !sceneObjects.Contains(identity))
				{
					sceneObjects.Add(identity);
				}
			}
		}

		internal static void SpawnObjects()
		{
			foreach (NetworkIdentity identity in sceneObjects.ToList())
			{
				if (identity != null && identity.netId == 0)
				{
					identity.sceneObject = true;
					Spawn(identity.gameObject);
				}
			}
		}

		internal static void DestroyPlayerForConnection(NetworkConnection conn)
		{
			foreach (NetworkIdentity identity in conn.clientOwnedObjects.ToList())
			{
				if (identity != null)
				{
					DestroyObject(identity, true);
				}
			}
			conn.clientOwnedObjects.Clear();
			conn.identity = null;
		}

		internal static void DestroyObject(NetworkIdentity identity, bool destroyGameObject)
		{
			if (!spawned.Remove(identity.netId))
			{
				return;
			}
			identity.connectionToClient?.clientOwnedObjects.Remove(identity);
			if (identity.isClient)
			{
				identity.InvokeOnBehaviours(b => b.OnStopClient());
			}
			identity.InvokeOnBehaviours(b => b.OnStopServer());
			identity.netId = 0;
			identity.isServer = false;
			identity.isClient = false;
			identity.connectionToClient = null;
			if (destroyGameObject)
			{
				Object.Destroy(identity.gameObject);
			}
		}

		internal static void AddConnection(NetworkConnectionToClient conn)
		{
			connections[conn.connectionId] = conn;
		}

		internal static void RemoveConnection(NetworkConnectionToClient conn)
		{
			connections.Remove(conn.connectionId);
			if (localConnection == conn)
			{
				localConnection = null;
			}
		}

		public static void Shutdown()
		{
			if (shuttingDown)
			{
				return;
			}
			shuttingDown = true;
			foreach (NetworkConnectionToClient conn in connections.Values.ToList())
			{
				connections.Remove(conn.connectionId);
				if (conn != localConnection)
				{
					OnDisconnectedEvent?.Invoke(conn);
				}
			}
			localConnection = null;
			foreach (NetworkIdentity identity in spawned.Values.ToList())
			{
				if (identity != null)
				{
					DestroyObject(identity, !identity.sceneObject);
				}
			}
			spawned.Clear();
			active = false;
			OnDisconnectedEvent = null;
			shuttingDown = false;
		}
	}
}
