// Stand-in for Steamworks.NET: one signed-in local user, lobbies kept in memory, callbacks queued and
// dispatched by SteamAPI.RunCallbacks(), which a hidden "SteamManager" object calls every frame (as the
// SteamManager script of Steamworks.NET does) once a callback has been registered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
	public struct CSteamID : IEquatable<CSteamID>
	{
		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID)
		{
			m_SteamID = ulSteamID;
		}

		public static explicit operator ulong(CSteamID that) => that.m_SteamID;
		public static explicit operator CSteamID(ulong value) => new CSteamID(value);
		public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
		public static bool operator !=(CSteamID x, CSteamID y) => x.m_SteamID != y.m_SteamID;
		public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
		public override bool Equals(object other) => other is CSteamID id && Equals(id);
		public override int GetHashCode() => m_SteamID.GetHashCode();
		public override string ToString() => m_SteamID.ToString();
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
	}

	public enum ELobbyType
	{
		k_ELobbyTypePrivate = 0,
		k_ELobbyTypeFriendsOnly = 1,
		k_ELobbyTypePublic = 2,
		k_ELobbyTypeInvisible = 3,
	}

	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2,
	}

	public enum EChatRoomEnterResponse
	{
		k_EChatRoomEnterResponseSuccess = 1,
		k_EChatRoomEnterResponseDoesntExist = 2,
	}

	public struct LobbyCreated_t
	{
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}

	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		public uint m_EChatRoomEnterResponse;
	}

	public struct GameLobbyJoinRequested_t
	{
		public CSteamID m_steamIDLobby;
	}

	public sealed class Callback<T> : IDisposable where T : struct
	{
		public delegate void DispatchDelegate(T param);

		static readonly List<Callback<T>> registered = new List<Callback<T>>();
		readonly DispatchDelegate func;

		static Callback()
		{
			SteamAPI.onShutdown += registered.Clear;
		}

		Callback(DispatchDelegate func)
		{
			this.func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>(func);
			registered.Add(callback);
			SteamCallbackPump.Ensure();
			return callback;
		}

		public void Unregister()
		{
			registered.Remove(this);
		}

		public void Dispose()
		{
			Unregister();
		}

		internal static void Post(T param)
		{
			SteamAPI.pending.Enqueue(() =>
			{
				foreach (Callback<T> callback in registered.ToArray())
				{
					callback.func(param);
				}
			});
		}
	}

	public static class SteamAPI
	{
		internal static readonly Queue<Action> pending = new Queue<Action>();
		internal static Action onShutdown;

		// The end of the Steam session (the SteamManager goes with the process): callbacks, queued results and the
		// lobbies this process knew are gone.
		public static void Shutdown()
		{
			pending.Clear();
			onShutdown?.Invoke();
			SteamMatchmaking.lobbies.Clear();
			SteamStandIn.CurrentUser = SteamStandIn.LocalUser;
		}

		public static void RunCallbacks()
		{
			for (int n = pending.Count; n > 0; n--)
			{
				pending.Dequeue()();
			}
		}
	}

	internal class SteamCallbackPump : MonoBehaviour
	{
		static SteamCallbackPump instance;

		internal static void Ensure()
		{
			if (instance == null)
			{
				GameObject go = new GameObject("SteamManager");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<SteamCallbackPump>();
			}
		}

		void Update()
		{
			SteamAPI.RunCallbacks();
		}

		void OnDestroy()
		{
			SteamAPI.Shutdown();
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return SteamStandIn.CurrentUser;
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return SteamStandIn.CurrentUser == SteamStandIn.SecondUser ? SteamStandIn.SecondName : SteamStandIn.LocalName;
		}
	}

	public static class SteamMatchmaking
	{
		internal class Lobby
		{
			public CSteamID owner;
			public readonly List<CSteamID> members = new List<CSteamID>();
			public readonly Dictionary<string, string> data = new Dictionary<string, string>();
		}

		internal static readonly Dictionary<CSteamID, Lobby> lobbies = new Dictionary<CSteamID, Lobby>();
		static ulong nextLobbyId = 109775240000000001UL;
		static ulong nextCall = 1;

		/// <summary>
		/// Both eLobbyType and cMaxMembers are ignored, so lobbies have no visibility setting and
		/// no member limit, and JoinLobby never fails because a lobby is full, unlike Steam.
		/// </summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			CSteamID id = new CSteamID(nextLobbyId++);
			Lobby lobby = new Lobby { owner = SteamStandIn.CurrentUser };
			lobby.members.Add(SteamStandIn.CurrentUser);
			lobbies[id] = lobby;
			Callback<LobbyCreated_t>.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id.m_SteamID });
			Callback<LobbyEnter_t>.Post(Entered(id, true));
			return new SteamAPICall_t { m_SteamAPICall = nextCall++ };
		}

		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			bool exists = lobbies.TryGetValue(steamIDLobby, out Lobby lobby);
			if (exists && !lobby.members.Contains(SteamStandIn.CurrentUser))
			{
				lobby.members.Add(SteamStandIn.CurrentUser);
			}
			Callback<LobbyEnter_t>.Post(Entered(steamIDLobby, exists));
			return new SteamAPICall_t { m_SteamAPICall = nextCall++ };
		}

		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			if (!lobbies.TryGetValue(steamIDLobby, out Lobby lobby))
			{
				return;
			}
			lobby.members.Remove(SteamStandIn.CurrentUser);
			if (lobby.members.Count == 0)
			{
				lobbies.Remove(steamIDLobby);
			}
			else if (lobby.owner == SteamStandIn.CurrentUser)
			{
				lobby.owner = lobby.members[0];
			}
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			return lobbies.TryGetValue(steamIDLobby, out Lobby lobby) && lobby.data.TryGetValue(pchKey, out string value) ? value : "";
		}

		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			if (!lobbies.TryGetValue(steamIDLobby, out Lobby lobby) || lobby.owner != SteamStandIn.CurrentUser)
			{
				return false;
			}
			lobby.data[pchKey] = pchValue;
			return true;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			// Here any lobby this process knows gives its members, even to a user who is not in
			// it. Steam requires the caller to be a member of the lobby.
			return lobbies.TryGetValue(steamIDLobby, out Lobby lobby) && iMember >= 0 && iMember < lobby.members.Count ? lobby.members[iMember] : new CSteamID(0);
		}

		internal static LobbyEnter_t Entered(CSteamID lobby, bool success)
		{
			return new LobbyEnter_t
			{
				m_ulSteamIDLobby = lobby.m_SteamID,
				m_EChatRoomEnterResponse = (uint)(success ? EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess : EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist),
			};
		}
	}

	// Host/test control, not part of Steamworks.NET: the signed-in user, and a second (remote) user who can join a lobby.
	public static class SteamStandIn
	{
		public static readonly CSteamID LocalUser = new CSteamID(76561198000000001UL);
		public static readonly CSteamID SecondUser = new CSteamID(76561198000000002UL);
		public const string LocalName = "Player";
		public const string SecondName = "Player 2";

		// The user whose machine the running code stands for: the local user, or the second user while the host runs
		// that user's game in this process.
		public static CSteamID CurrentUser = LocalUser;

		// The second user enters the lobby; its LobbyEnter_t is raised in this process, where its game runs too.
		public static void JoinAsSecondUser(CSteamID lobby)
		{
			bool exists = SteamMatchmaking.lobbies.TryGetValue(lobby, out SteamMatchmaking.Lobby l);
			if (exists && !l.members.Contains(SecondUser))
			{
				l.members.Add(SecondUser);
			}
			Callback<LobbyEnter_t>.Post(SteamMatchmaking.Entered(lobby, exists));
		}
	}
}
