// Stand-in for Mirror's NetworkConnection / NetworkConnectionToClient. Every client runs in this process:
// connection 0 is the host's own client, the others are in-process clients connected over loopback.
using System.Collections.Generic;

namespace Mirror
{
	public abstract class NetworkConnection
	{
		public readonly int connectionId;
		public NetworkIdentity identity { get; internal set; }
		internal bool isReady;
		internal readonly HashSet<NetworkIdentity> clientOwnedObjects = new HashSet<NetworkIdentity>();

		internal NetworkConnection(int networkConnectionId)
		{
			connectionId = networkConnectionId;
		}

		public override string ToString() => "connection(" + connectionId + ")";
	}

	public class NetworkConnectionToClient : NetworkConnection
	{
		internal NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId)
		{
		}
	}
}
