// Stand-in for Mirror's NetworkClient. Clients run in this process next to the server (host mode), so the client
// is active while the host's client is; every spawned object exists once and is seen by all in-process clients.
using System.Linq;

namespace Mirror
{
	public static class NetworkClient
	{
		public static bool active { get; internal set; }

		public static void Shutdown()
		{
			if (!active)
			{
				return;
			}
			active = false;
			foreach (NetworkIdentity identity in NetworkServer.spawned.Values.ToList())
			{
				if (identity != null && identity.isClient)
				{
					identity.InvokeOnBehaviours(b => b.OnStopClient());
					identity.isClient = false;
				}
			}
		}
	}
}
