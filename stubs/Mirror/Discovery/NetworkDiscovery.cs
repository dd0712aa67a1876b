// Stand-in for Mirror.Discovery (NetworkDiscoveryBase, NetworkDiscovery, ServerRequest, ServerResponse).
// Instead of UDP broadcasts, servers that advertise are kept in a process-wide list; a discovering component
// finds each of them on a following frame and raises OnServerFound.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Mirror.Discovery
{
	public struct ServerRequest
	{
	}

	public struct ServerResponse
	{
		public Uri uri;
		public long serverId;
	}

	[Serializable]
	public class ServerFoundUnityEvent : UnityEvent<ServerResponse>
	{
	}

	public abstract class NetworkDiscoveryBase<Request, Response> : MonoBehaviour
	{
		static readonly List<NetworkDiscoveryBase<Request, Response>> advertising = new List<NetworkDiscoveryBase<Request, Response>>();
		readonly List<NetworkDiscoveryBase<Request, Response>> answered = new List<NetworkDiscoveryBase<Request, Response>>();
		bool discovering;

		public void AdvertiseServer()
		{
			if (!advertising.Contains(this))
			{
				advertising.Add(this);
			}
		}

		public void StartDiscovery()
		{
			discovering = true;
			answered.Clear();
		}

		public void StopDiscovery()
		{
			discovering = false;
			advertising.Remove(this);
		}

		protected void Update()
		{
			if (!discovering)
			{
				return;
			}
			foreach (NetworkDiscoveryBase<Request, Response> server in advertising.ToArray())
			{
				if (server != null && !answered.Contains(server))
				{
					answered.Add(server);
					// In this stub, each advertiser answers once per StartDiscovery, through a
					// direct call. Mirror instead repeats UDP broadcasts and can report the same
					// server many times.
					ProcessResponse(server.ProcessRequest(GetRequest()));
				}
			}
		}

		protected void OnDestroy()
		{
			advertising.Remove(this);
		}

		protected virtual Request GetRequest() => default;

		protected abstract Response ProcessRequest(Request request);

		protected abstract void ProcessResponse(Response response);
	}

	[DisallowMultipleComponent]
	public class NetworkDiscovery : NetworkDiscoveryBase<ServerRequest, ServerResponse>
	{
		public ServerFoundUnityEvent OnServerFound = new ServerFoundUnityEvent();
		readonly long serverId = new System.Random().NextInt64();

		protected override ServerResponse ProcessRequest(ServerRequest request)
		{
			// The host comes from this process's NetworkManager, not from the responder's network
			// endpoint as in Mirror.
			return new ServerResponse { serverId = serverId, uri = new Uri("kcp://" + (NetworkManager.singleton != null ? NetworkManager.singleton.networkAddress : "localhost")) };
		}

		protected override void ProcessResponse(ServerResponse response)
		{
			OnServerFound.Invoke(response);
		}
	}
}
