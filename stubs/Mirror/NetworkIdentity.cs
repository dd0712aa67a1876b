// Stand-in for Mirror's NetworkIdentity: the netId, the owner connection and the server/client state of one
// networked object. In one process an object is "local player" for the connection that owns it as its player.
using System;
using UnityEngine;

namespace Mirror
{
	[DisallowMultipleComponent]
	public sealed class NetworkIdentity : MonoBehaviour
	{
		public NetworkConnectionToClient connectionToClient { get; internal set; }
		internal uint netId;
		internal bool isServer;
		internal bool isClient;
		internal bool sceneObject;

		internal bool hasAuthority => isClient && connectionToClient != null;
		internal bool isLocalPlayer => isClient && connectionToClient != null && connectionToClient.identity == this;

		void Awake()
		{
			// Instantiate copies fields; a clone of a spawned object is a new, not yet spawned object.
			if (netId != 0 && NetworkServer.FindSpawned(netId) == this)
			{
				return;
			}
			netId = 0;
			isServer = false;
			isClient = false;
			sceneObject = false;
			connectionToClient = null;
		}

		void OnDestroy()
		{
			if (netId != 0 && isServer)
			{
				NetworkServer.DestroyObject(this, false);
			}
		}

		internal void InvokeOnBehaviours(Action<NetworkBehaviour> callback)
		{
			foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>())
			{
				try
				{
					callback(behaviour);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
