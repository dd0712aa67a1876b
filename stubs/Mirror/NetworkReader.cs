// Stand-in for Mirror's NetworkReader, NetworkReaderExtensions and Reader<T>: reads what NetworkWriter wrote.
// Network objects (identities, behaviours, game objects, transforms) are looked up by netId among the spawned ones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
	public static class Reader<T>
	{
		public static Func<NetworkReader, T> read;
	}

	public class NetworkReader
	{
		readonly ArraySegment<byte> buffer;
		int position;

		public NetworkReader(byte[] bytes)
		{
			buffer = new ArraySegment<byte>(bytes);
		}

		public NetworkReader(ArraySegment<byte> segment)
		{
			buffer = segment;
		}

		internal ArraySegment<byte> ReadBytesSegment(int count)
		{
			if (count < 0 || position + count > buffer.Count)
			{
				throw new EndOfStreamException("ReadBytesSegment can't read " + count + " bytes because it would read past the end of the stream.");
			}
			ArraySegment<byte> result = new ArraySegment<byte>(buffer.Array, buffer.Offset + position, count);
			position += count;
			return result;
		}

		internal byte[] ReadBytes(int count)
		{
			ArraySegment<byte> segment = ReadBytesSegment(count);
			byte[] data = new byte[count];
			Array.Copy(segment.Array, segment.Offset, data, 0, count);
			return data;
		}

		internal T Read<T>()
		{
			// A missing reader throws InvalidOperationException in this stub, whereas Mirror logs
			// an error and returns default.
			Func<NetworkReader, T> readerDelegate = Reader<T>.read;
			if (readerDelegate == null)
			{
				throw new InvalidOperationException("No reader found for " + typeof(T) + ". Use a type supported by Mirror.");
			}
			return readerDelegate(this);
		}
	}

	public static class NetworkReaderExtensions
	{
		public static byte ReadByte(this NetworkReader reader) => reader.ReadBytes(1)[0];
		public static sbyte ReadSByte(this NetworkReader reader) => (sbyte)reader.ReadByte();
		public static char ReadChar(this NetworkReader reader) => (char)reader.ReadUInt16();
		public static bool ReadBoolean(this NetworkReader reader) => reader.ReadByte() != 0;
		public static ushort ReadUInt16(this NetworkReader reader) => BitConverter.ToUInt16(reader.ReadBytes(2), 0);
		public static short ReadInt16(this NetworkReader reader) => BitConverter.ToInt16(reader.ReadBytes(2), 0);
		public static uint ReadUInt32(this NetworkReader reader) => BitConverter.ToUInt32(reader.ReadBytes(4), 0);
		public static int ReadInt32(this NetworkReader reader) => BitConverter.ToInt32(reader.ReadBytes(4), 0);
		public static ulong ReadUInt64(this NetworkReader reader) => BitConverter.ToUInt64(reader.ReadBytes(8), 0);
		public static long ReadInt64(this NetworkReader reader) => BitConverter.ToInt64(reader.ReadBytes(8), 0);
		public static float ReadSingle(this NetworkReader reader) => BitConverter.ToSingle(reader.ReadBytes(4), 0);
		public static double ReadDouble(this NetworkReader reader) => BitConverter.ToDouble(reader.ReadBytes(8), 0);

		public static decimal ReadDecimal(this NetworkReader reader)
		{
			return new decimal(new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
		}

		public static string ReadString(this NetworkReader reader)
		{
			ushort size = reader.ReadUInt16();
			if (size == 0)
			{
				return null;
			}
			// Mirror also throws when the length is above its maximum string size; this stub
			// accepts anything up to 65534 bytes.
			ArraySegment<byte> data = reader.ReadBytesSegment(size - 1);
			return Encoding.UTF8.GetString(data.Array, data.Offset, data.Count);
		}

		public static ArraySegment<byte> ReadBytesAndSizeSegment(this NetworkReader reader)
		{
			uint count = reader.ReadUInt32();
			return count == 0 ? default : reader.ReadBytesSegment(checked((int)(count - 1u)));
		}

		public static byte[] ReadBytesAndSize(this NetworkReader reader)
		{
			uint count = reader.ReadUInt32();
			return count == 0 ? null : reader.ReadBytes(checked((int)(count - 1u)));
		}

		public static Vector2 ReadVector2(this NetworkReader reader) => new Vector2(reader.ReadSingle(), reader.ReadSingle());
		public static Vector3 ReadVector3(this NetworkReader reader) => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		public static Vector4 ReadVector4(this NetworkReader reader) => new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		public static Vector2Int ReadVector2Int(this NetworkReader reader) => new Vector2Int(reader.ReadInt32(), reader.ReadInt32());
		public static Vector3Int ReadVector3Int(this NetworkReader reader) => new Vector3Int(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
		public static Color ReadColor(this NetworkReader reader) => new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		public static Color32 ReadColor32(this NetworkReader reader) => new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
		public static Quaternion ReadQuaternion(this NetworkReader reader) => new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		public static Rect ReadRect(this NetworkReader reader) => new Rect(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		public static Plane ReadPlane(this NetworkReader reader) => new Plane(reader.ReadVector3(), reader.ReadSingle());
		public static Ray ReadRay(this NetworkReader reader) => new Ray(reader.ReadVector3(), reader.ReadVector3());

		public static Matrix4x4 ReadMatrix4x4(this NetworkReader reader)
		{
			return new Matrix4x4
			{
				m00 = reader.ReadSingle(),
				m01 = reader.ReadSingle(),
				m02 = reader.ReadSingle(),
				m03 = reader.ReadSingle(),
				m10 = reader.ReadSingle(),
				m11 = reader.ReadSingle(),
				m12 = reader.ReadSingle(),
				m13 = reader.ReadSingle(),
				m20 = reader.ReadSingle(),
				m21 = reader.ReadSingle(),
				m22 = reader.ReadSingle(),
				m23 = reader.ReadSingle(),
				m30 = reader.ReadSingle(),
				m31 = reader.ReadSingle(),
				m32 = reader.ReadSingle(),
				m33 = reader.ReadSingle(),
			};
		}

		public static Guid ReadGuid(this NetworkReader reader) => new Guid(reader.ReadBytes(16));

		public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader)
		{
			uint netId = reader.ReadUInt32();
			// This stub searches only NetworkServer's spawned objects, whereas Mirror uses the
			// server's table when the server is active and the client's table when only the client
			// is.
			return netId == 0 ? null : NetworkServer.FindSpawned(netId);
		}

		public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader reader)
		{
			uint netId = reader.ReadUInt32();
			if (netId == 0)
			{
				return null;
			}
			byte componentIndex = reader.ReadByte();
			// Uses the same server-only lookup as ReadNetworkIdentity.
			NetworkIdentity identity = NetworkServer.FindSpawned(netId);
			if (identity == null)
			{
				return null;
			}
			NetworkBehaviour[] components = identity.GetComponents<NetworkBehaviour>();
			return componentIndex < components.Length ? components[componentIndex] : null;
		}

		public static T ReadNetworkBehaviour<T>(this NetworkReader reader) where T : NetworkBehaviour
		{
			return reader.ReadNetworkBehaviour() as T;
		}

		public static NetworkBehaviour.NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader reader)
		{
			uint netId = reader.ReadUInt32();
			byte componentIndex = default;
			if (netId != 0)
			{
				componentIndex = reader.ReadByte();
			}
			return new NetworkBehaviour.NetworkBehaviourSyncVar(netId, componentIndex);
		}

		public static Transform ReadTransform(this NetworkReader reader)
		{
			NetworkIdentity identity = reader.ReadNetworkIdentity();
			return identity != null ? identity.transform : null;
		}

		public static GameObject ReadGameObject(this NetworkReader reader)
		{
			NetworkIdentity identity = reader.ReadNetworkIdentity();
			return identity != null ? identity.gameObject : null;
		}

		public static Uri ReadUri(this NetworkReader reader)
		{
			string uriString = reader.ReadString();
			return string.IsNullOrWhiteSpace(uriString) ? null : new Uri(uriString);
		}

		public static List<T> ReadList<T>(this NetworkReader reader)
		{
			int length = reader.ReadInt32();
			if (length < 0)
			{
				return null;
			}
			List<T> result = new List<T>(length);
			for (int i = 0; i < length; i++)
			{
				result.Add(reader.Read<T>());
			}
			return result;
		}

		public static T[] ReadArray<T>(this NetworkReader reader)
		{
			int length = reader.ReadInt32();
			if (length < 0)
			{
				return null;
			}
			T[] result = new T[length];
			for (int i = 0; i < length; i++)
			{
				result[i] = reader.Read<T>();
			}
			return result;
		}
	}
}
