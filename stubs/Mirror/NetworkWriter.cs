// Stand-in for Mirror's NetworkWriter, NetworkWriterExtensions and Writer<T>: a growing byte buffer, little-endian,
// with the same encodings as Mirror (strings and byte arrays are length+1 prefixed, 0 meaning null).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mirror
{
	public static class Writer<T>
	{
		public static Action<NetworkWriter, T> write;
	}

	public class NetworkWriter
	{
		byte[] buffer = new byte[1500];
		int position;

		public byte[] ToArray()
		{
			byte[] data = new byte[position];
			Array.Copy(buffer, data, position);
			return data;
		}

		internal void WriteBytes(byte[] bytes, int offset, int count)
		{
			if (position + count > buffer.Length)
			{
				Array.Resize(ref buffer, Math.Max(buffer.Length * 2, position + count));
			}
			Array.Copy(bytes, offset, buffer, position, count);
			position += count;
		}

		internal void Write<T>(T value)
		{
			// A missing writer throws InvalidOperationException in this stub, whereas Mirror logs
			// an error and writes nothing.
			Action<NetworkWriter, T> writeDelegate = Writer<T>.write;
			if (writeDelegate == null)
			{
				throw new InvalidOperationException("No writer found for " + typeof(T) + ". Use a type supported by Mirror.");
			}
			writeDelegate(this, value);
		}
	}

	public static class NetworkWriterExtensions
	{
		public static void WriteByte(this NetworkWriter writer, byte value) => writer.WriteBytes(new[] { value }, 0, 1);
		public static void WriteSByte(this NetworkWriter writer, sbyte value) => writer.WriteByte((byte)value);
		public static void WriteChar(this NetworkWriter writer, char value) => writer.WriteUInt16(value);
		public static void WriteBoolean(this NetworkWriter writer, bool value) => writer.WriteByte((byte)(value ? 1 : 0));
		public static void WriteUInt16(this NetworkWriter writer, ushort value) => writer.WriteBytes(BitConverter.GetBytes(value), 0, 2);
		public static void WriteInt16(this NetworkWriter writer, short value) => writer.WriteBytes(BitConverter.GetBytes(value), 0, 2);
		public static void WriteUInt32(this NetworkWriter writer, uint value) => writer.WriteBytes(BitConverter.GetBytes(value), 0, 4);
		public static void WriteInt32(this NetworkWriter writer, int value) => writer.WriteBytes(BitConverter.GetBytes(value), 0, 4);
		public static void WriteUInt64(this NetworkWriter writer, ulong value) => writer.WriteBytes(BitConverter.GetBytes(value), 0, 8);
		public static void WriteInt64(this NetworkWriter writer, long value) => writer.WriteBytes(BitConverter.GetBytes(value), 0, 8);
		public static void WriteSingle(this NetworkWriter writer, float value) => writer.WriteBytes(BitConverter.GetBytes(value), 0, 4);
		public static void WriteDouble(this NetworkWriter writer, double value) => writer.WriteBytes(BitConverter.GetBytes(value), 0, 8);

		public static void WriteDecimal(this NetworkWriter writer, decimal value)
		{
			foreach (int part in decimal.GetBits(value))
			{
				writer.WriteInt32(part);
			}
		}

		/// <summary>
		/// Mirror rejects strings longer than its maximum string length; here only the checked cast
		/// limits size, throwing OverflowException above 65534 UTF-8 bytes.
		/// </summary>
		public static void WriteString(this NetworkWriter writer, string value)
		{
			if (value == null)
			{
				writer.WriteUInt16(0);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			writer.WriteUInt16(checked((ushort)(bytes.Length + 1)));
			writer.WriteBytes(bytes, 0, bytes.Length);
		}

		public static void WriteBytesAndSizeSegment(this NetworkWriter writer, ArraySegment<byte> buffer)
		{
			if (buffer.Array == null)
			{
				writer.WriteUInt32(0);
				return;
			}
			writer.WriteUInt32(checked((uint)buffer.Count) + 1u);
			writer.WriteBytes(buffer.Array, buffer.Offset, buffer.Count);
		}

		public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer)
		{
			writer.WriteBytesAndSizeSegment(buffer == null ? default : new ArraySegment<byte>(buffer));
		}

		public static void WriteVector2(this NetworkWriter writer, Vector2 value)
		{
			writer.WriteSingle(value.x);
			writer.WriteSingle(value.y);
		}

		public static void WriteVector3(this NetworkWriter writer, Vector3 value)
		{
			writer.WriteSingle(value.x);
			writer.WriteSingle(value.y);
			writer.WriteSingle(value.z);
		}

		public static void WriteVector4(this NetworkWriter writer, Vector4 value)
		{
			writer.WriteSingle(value.x);
			writer.WriteSingle(value.y);
			writer.WriteSingle(value.z);
			writer.WriteSingle(value.w);
		}

		public static void WriteVector2Int(this NetworkWriter writer, Vector2Int value)
		{
			writer.WriteInt32(value.x);
			writer.WriteInt32(value.y);
		}

		public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value)
		{
			writer.WriteInt32(value.x);
			writer.WriteInt32(value.y);
			writer.WriteInt32(value.z);
		}

		public static void WriteColor(this NetworkWriter writer, Color value)
		{
			writer.WriteSingle(value.r);
			writer.WriteSingle(value.g);
			writer.WriteSingle(value.b);
			writer.WriteSingle(value.a);
		}

		public static void WriteColor32(this NetworkWriter writer, Color32 value)
		{
			writer.WriteByte(value.r);
			writer.WriteByte(value.g);
			writer.WriteByte(value.b);
			writer.WriteByte(value.a);
		}

		public static void WriteQuaternion(this NetworkWriter writer, Quaternion value)
		{
			writer.WriteSingle(value.x);
			writer.WriteSingle(value.y);
			writer.WriteSingle(value.z);
			writer.WriteSingle(value.w);
		}

		public static void WriteRect(this NetworkWriter writer, Rect value)
		{
			writer.WriteSingle(value.x);
			writer.WriteSingle(value.y);
			writer.WriteSingle(value.width);
			writer.WriteSingle(value.height);
		}

		public static void WritePlane(this NetworkWriter writer, Plane value)
		{
			writer.WriteVector3(value.normal);
			writer.WriteSingle(value.distance);
		}

		public static void WriteRay(this NetworkWriter writer, Ray value)
		{
			writer.WriteVector3(value.origin);
			writer.WriteVector3(value.direction);
		}

		public static void WriteMatrix4x4(this NetworkWriter writer, Matrix4x4 value)
		{
			writer.WriteSingle(value.m00);
			writer.WriteSingle(value.m01);
			writer.WriteSingle(value.m02);
			writer.WriteSingle(value.m03);
			writer.WriteSingle(value.m10);
			writer.WriteSingle(value.m11);
			writer.WriteSingle(value.m12);
			writer.WriteSingle(value.m13);
			writer.WriteSingle(value.m20);
			writer.WriteSingle(value.m21);
			writer.WriteSingle(value.m22);
			writer.WriteSingle(value.m23);
			writer.WriteSingle(value.m30);
			writer.WriteSingle(value.m31);
			writer.WriteSingle(value.m32);
			writer.WriteSingle(value.m33);
		}

		public static void WriteGuid(this NetworkWriter writer, Guid value)
		{
			byte[] data = value.ToByteArray();
			writer.WriteBytes(data, 0, data.Length);
		}

		public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity value)
		{
			writer.WriteUInt32(value == null ? 0 : value.netId);
		}

		public static void WriteNetworkBehaviour(this NetworkWriter writer, NetworkBehaviour value)
		{
			if (value == null || value.netId == 0)
			{
				writer.WriteUInt32(0);
				return;
			}
			writer.WriteUInt32(value.netId);
			writer.WriteByte((byte)value.ComponentIndex);
		}

		public static void WriteTransform(this NetworkWriter writer, Transform value)
		{
			// A transform without a NetworkIdentity is written as 0 silently here, whereas Mirror
			// logs a warning before writing 0.
			writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());
		}

		public static void WriteGameObject(this NetworkWriter writer, GameObject value)
		{
			// Same silent 0 as WriteTransform for a game object without a NetworkIdentity.
			writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());
		}

		public static void WriteUri(this NetworkWriter writer, Uri uri)
		{
			writer.WriteString(uri?.ToString());
		}

		public static void WriteList<T>(this NetworkWriter writer, List<T> list)
		{
			if (list == null)
			{
				writer.WriteInt32(-1);
				return;
			}
			writer.WriteInt32(list.Count);
			foreach (T item in list)
			{
				writer.Write(item);
			}
		}

		public static void WriteArray<T>(this NetworkWriter writer, T[] array)
		{
			if (array == null)
			{
				writer.WriteInt32(-1);
				return;
			}
			writer.WriteInt32(array.Length);
			foreach (T item in array)
			{
				writer.Write(item);
			}
		}
	}
}
