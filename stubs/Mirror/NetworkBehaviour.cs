// Stand-in for Mirror's NetworkBehaviour: state read from the object's NetworkIdentity, and the virtual
// callbacks that NetworkServer runs on spawn and unspawn (in Mirror's host-mode order).
using System;
using UnityEngine;

namespace Mirror
{
	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		public struct NetworkBehaviourSyncVar : IEquatable<NetworkBehaviourSyncVar>
		{
			public uint netId;
			public byte componentIndex;

			public NetworkBehaviourSyncVar(uint netId, int componentIndex)
			{
				this.netId = netId;
				this.componentIndex = (byte)componentIndex;
			}

			public bool Equals(NetworkBehaviourSyncVar other) => netId == other.netId && componentIndex == other.componentIndex;
		}

		NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();

		public bool isServer => netIdentity != null && netIdentity.isServer;
		public bool isClient => netIdentity != null && netIdentity.isClient;
		public bool isClientOnly => isClient && !isServer;
		public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
		public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;
		public uint netId => netIdentity != null ? netIdentity.netId : 0;
		public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;

		/// <summary>
		/// This stub finds the index by searching the object's behaviours on every read, whereas in
		/// Mirror the NetworkIdentity assigns it once during setup.
		/// </summary>
		internal int ComponentIndex => Array.IndexOf(GetComponents<NetworkBehaviour>(), this);

		public virtual void OnStartServer()
		{
		}

		public virtual void OnStopServer()
		{
		}

		public virtual void OnStartClient()
		{
		}

		public virtual void OnStopClient()
		{
		}

		public virtual void OnStartLocalPlayer()
		{
		}

		public virtual void OnStartAuthority()
		{
		}

		public virtual void DeserializeSyncVars(NetworkReader reader, bool initialState)
		{
		}
	}
}
