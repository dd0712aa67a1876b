/*
 * Defines matched write and read routines that turn Mirror network messages, game enums, string
 * arrays and card collections into bytes and back. Each writer sends fields in a fixed order, and
 * its reader takes them back in that same order, so the two must change together. Enums travel as
 * their numeric value. Cards, players and zones travel as references to networked components.
 * InitReadWriters runs before the first scene loads and puts every routine into the static
 * Writer<T>.write and Reader<T>.read fields, so code that only knows a type T can find its
 * serializer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// A static holder with no instance state. The only shared state it touches is the
    /// Writer&lt;T&gt; and Reader&lt;T&gt; fields assigned in InitReadWriters.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static class GeneratedNetworkCode
    {
        // ReadyMessage
        public static ReadyMessage _Read_Mirror_ReadyMessage(NetworkReader reader)
        {
            // ReadyMessage has no fields, so the reader consumes no bytes and returns a default
            // instance. The stream position stays where the caller left it.
            var message = new ReadyMessage
            {
            };
            return message;
        }

        /// <summary>
        /// Writes nothing, matching the reader above. If a field is ever added to ReadyMessage,
        /// both bodies need it in the same position.
        /// </summary>
        public static void _Write_Mirror_ReadyMessage(NetworkWriter writer, ReadyMessage message)
        {
        }

        // NotReadyMessage
        public static NotReadyMessage _Read_Mirror_NotReadyMessage(NetworkReader reader)
        {
            // Same empty pattern as ReadyMessage: nothing is read, so there are no bytes to fall
            // out of step with the writer.
            var message = new NotReadyMessage
            {
            };
            return message;
        }

        public static void _Write_Mirror_NotReadyMessage(NetworkWriter writer, NotReadyMessage message)
        {
        }

        // AddPlayerMessage
        public static AddPlayerMessage _Read_Mirror_AddPlayerMessage(NetworkReader reader)
        {
            // AddPlayerMessage carries no fields here, so both the read and the write side are
            // empty.
            var message = new AddPlayerMessage
            {
            };
            return message;
        }

        public static void _Write_Mirror_AddPlayerMessage(NetworkWriter writer, AddPlayerMessage message)
        {
        }

        // SceneMessage
        public static SceneMessage _Read_Mirror_SceneMessage(NetworkReader reader)
        {
            // C# evaluates object-initializer members in the order written, so the reads happen as
            // sceneName, then sceneOperation, then customHandling. This is exactly the order
            // _Write_Mirror_SceneMessage uses.
            var message = new SceneMessage
            {
                sceneName = reader.ReadString(),
                sceneOperation = _Read_Mirror_SceneOperation(reader),
                customHandling = reader.ReadBoolean()
            };
            return message;
        }

        public static SceneOperation _Read_Mirror_SceneOperation(NetworkReader reader)
        {
            // The operation arrives as a single byte. A C# enum cast does not check that the
            // number names a member, so an unlisted value comes through as that raw number.
            return (SceneOperation)reader.ReadByte();
        }

        public static void _Write_Mirror_SceneMessage(NetworkWriter writer, SceneMessage message)
        {
            // Field order here defines the wire layout: string, then one operation byte, then a
            // bool. Reordering any line breaks the reader.
            writer.WriteString(message.sceneName);
            _Write_Mirror_SceneOperation(writer, message.sceneOperation);
            writer.WriteBoolean(message.customHandling);
        }

        public static void _Write_Mirror_SceneOperation(NetworkWriter writer, SceneOperation enumValue)
        {
            // Narrowed to one byte to match the reader. The round trip holds only while every
            // SceneOperation value fits in a byte.
            writer.WriteByte((byte)enumValue);
        }

        // CommandMessage
        public static CommandMessage _Read_Mirror_CommandMessage(NetworkReader reader)
        {
            // Read order is netId, componentIndex, functionHash, then a length-prefixed payload
            // segment. The payload comes last because its size is only known from its own prefix.
            var message = new CommandMessage
            {
                netId = reader.ReadUInt32(),
                componentIndex = reader.ReadInt32(),
                functionHash = reader.ReadInt32(),
                payload = reader.ReadBytesAndSizeSegment()
            };
            return message;
        }

        /// <summary>
        /// Mirrors the read order above. The payload is written with its size so the reader knows
        /// where it ends.
        /// </summary>
        public static void _Write_Mirror_CommandMessage(NetworkWriter writer, CommandMessage message)
        {
            writer.WriteUInt32(message.netId);
            writer.WriteInt32(message.componentIndex);
            writer.WriteInt32(message.functionHash);
            writer.WriteBytesAndSizeSegment(message.payload);
        }

        // RpcMessage
        public static RpcMessage _Read_Mirror_RpcMessage(NetworkReader reader)
        {
            // RpcMessage uses the same four-field layout as CommandMessage. The two are separate
            // types, so a change to one layout has to be repeated in the other by hand.
            var message = new RpcMessage
            {
                netId = reader.ReadUInt32(),
                componentIndex = reader.ReadInt32(),
                functionHash = reader.ReadInt32(),
                payload = reader.ReadBytesAndSizeSegment()
            };
            return message;
        }

        public static void _Write_Mirror_RpcMessage(NetworkWriter writer, RpcMessage message)
        {
            writer.WriteUInt32(message.netId);
            writer.WriteInt32(message.componentIndex);
            writer.WriteInt32(message.functionHash);
            writer.WriteBytesAndSizeSegment(message.payload);
        }

        // SpawnMessage
        public static SpawnMessage _Read_Mirror_SpawnMessage(NetworkReader reader)
        {
            // Reads nine fields in order: netId, two ownership flags, sceneId, assetId, position,
            // rotation, scale, and the payload last. Every value before the payload has a type the
            // reader decodes on its own, so only the payload carries a size prefix.
            var message = new SpawnMessage
            {
                netId = reader.ReadUInt32(),
                isLocalPlayer = reader.ReadBoolean(),
                isOwner = reader.ReadBoolean(),
                sceneId = reader.ReadUInt64(),
                assetId = reader.ReadGuid(),
                position = reader.ReadVector3(),
                rotation = reader.ReadQuaternion(),
                scale = reader.ReadVector3(),
                payload = reader.ReadBytesAndSizeSegment()
            };
            return message;
        }

        /// <summary>
        /// Must keep the same nine-field sequence as _Read_Mirror_SpawnMessage. For example,
        /// swapping isLocalPlayer and isOwner here would silently swap the two flags on the
        /// receiving side.
        /// </summary>
        public static void _Write_Mirror_SpawnMessage(NetworkWriter writer, SpawnMessage message)
        {
            writer.WriteUInt32(message.netId);
            writer.WriteBoolean(message.isLocalPlayer);
            writer.WriteBoolean(message.isOwner);
            writer.WriteUInt64(message.sceneId);
            writer.WriteGuid(message.assetId);
            writer.WriteVector3(message.position);
            writer.WriteQuaternion(message.rotation);
            writer.WriteVector3(message.scale);
            writer.WriteBytesAndSizeSegment(message.payload);
        }

        // ObjectSpawnStartedMessage
        public static ObjectSpawnStartedMessage _Read_Mirror_ObjectSpawnStartedMessage(NetworkReader reader)
        {
            // An empty message type: no bytes are read.
            var message = new ObjectSpawnStartedMessage
            {
            };
            return message;
        }

        /// <summary>
        /// Writes nothing, in step with the empty reader.
        /// </summary>
        public static void _Write_Mirror_ObjectSpawnStartedMessage(NetworkWriter writer, ObjectSpawnStartedMessage message)
        {
        }

        // ObjectSpawnFinishedMessage
        public static ObjectSpawnFinishedMessage _Read_Mirror_ObjectSpawnFinishedMessage(NetworkReader reader)
        {
            // Also empty, so the reader returns a fresh default instance without reading anything.
            var message = new ObjectSpawnFinishedMessage
            {
            };
            return message;
        }

        public static void _Write_Mirror_ObjectSpawnFinishedMessage(NetworkWriter writer, ObjectSpawnFinishedMessage message)
        {
        }

        // ObjectDestroyMessage
        public static ObjectDestroyMessage _Read_Mirror_ObjectDestroyMessage(NetworkReader reader)
        {
            // ObjectDestroyMessage carries only the object's netId.
            var message = new ObjectDestroyMessage
            {
                netId = reader.ReadUInt32()
            };
            return message;
        }

        /// <summary>
        /// A single UInt32, matching the reader.
        /// </summary>
        public static void _Write_Mirror_ObjectDestroyMessage(NetworkWriter writer, ObjectDestroyMessage message)
        {
            writer.WriteUInt32(message.netId);
        }

        // ObjectHideMessage
        public static ObjectHideMessage _Read_Mirror_ObjectHideMessage(NetworkReader reader)
        {
            // ObjectHideMessage has the same one-field layout as ObjectDestroyMessage.
            var message = new ObjectHideMessage
            {
                netId = reader.ReadUInt32()
            };
            return message;
        }

        public static void _Write_Mirror_ObjectHideMessage(NetworkWriter writer, ObjectHideMessage message)
        {
            writer.WriteUInt32(message.netId);
        }

        // UpdateVarsMessage
        public static UpdateVarsMessage _Read_Mirror_UpdateVarsMessage(NetworkReader reader)
        {
            // A netId followed by a size-prefixed payload, read in that order.
            var message = new UpdateVarsMessage
            {
                netId = reader.ReadUInt32(),
                payload = reader.ReadBytesAndSizeSegment()
            };
            return message;
        }

        /// <summary>
        /// Writes the netId first, so the reader can take it before the variable-length payload.
        /// </summary>
        public static void _Write_Mirror_UpdateVarsMessage(NetworkWriter writer, UpdateVarsMessage message)
        {
            writer.WriteUInt32(message.netId);
            writer.WriteBytesAndSizeSegment(message.payload);
        }

        // NetworkPingMessage
        public static NetworkPingMessage _Read_Mirror_NetworkPingMessage(NetworkReader reader)
        {
            // A ping holds one double, clientTime.
            var message = new NetworkPingMessage
            {
                clientTime = reader.ReadDouble()
            };
            return message;
        }

        public static void _Write_Mirror_NetworkPingMessage(NetworkWriter writer, NetworkPingMessage message)
        {
            writer.WriteDouble(message.clientTime);
        }

        // NetworkPongMessage
        public static NetworkPongMessage _Read_Mirror_NetworkPongMessage(NetworkReader reader)
        {
            // A pong holds two doubles, clientTime then serverTime. Swapping them on either side
            // would swap the values without any error.
            var message = new NetworkPongMessage
            {
                clientTime = reader.ReadDouble(),
                serverTime = reader.ReadDouble()
            };
            return message;
        }

        /// <summary>
        /// Order matches the pong reader: clientTime first, serverTime second.
        /// </summary>
        public static void _Write_Mirror_NetworkPongMessage(NetworkWriter writer, NetworkPongMessage message)
        {
            writer.WriteDouble(message.clientTime);
            writer.WriteDouble(message.serverTime);
        }

        public static void _Write_CardPosition(NetworkWriter writer, CardPosition value)
        {
            // Game enums are sent as a full Int32, unlike SceneOperation's single byte. A
            // CardPosition member with value 2 goes out as int 2 and is read back as
            // (CardPosition)2.
            writer.WriteInt32((int)value);
        }

        public static CardPosition _Read_CardPosition(NetworkReader reader)
        {
            // No range check is made, so any int read here becomes a CardPosition, including
            // numbers with no named member.
            return (CardPosition)reader.ReadInt32();
        }

        public static void _Write_CardColor(NetworkWriter writer, CardColor value)
        {
            // CardColor uses the same Int32 encoding as CardPosition.
            writer.WriteInt32((int)value);
        }

        public static CardColor _Read_CardColor(NetworkReader reader)
        {
            return (CardColor)reader.ReadInt32();
        }

        public static void _Write_System_String__(NetworkWriter writer, string[] value)
        {
            // Delegates to the generic array writer, which handles the element strings by type.
            writer.WriteArray<string>(value);
        }

        public static string[] _Read_System_String__(NetworkReader reader)
        {
            // Counterpart of _Write_System_String__. Whatever WriteArray<string> produced,
            // ReadArray<string> must consume.
            return reader.ReadArray<string>();
        }

        public static void _Write_System_Collections_Generic_List_DeckCard_(NetworkWriter writer, System.Collections.Generic.List<DeckCard> value)
        {
            // Each DeckCard element is handled by the Writer<DeckCard> entry assigned in
            // InitReadWriters, which sends a component reference.
            writer.WriteList<DeckCard>(value);
        }

        public static System.Collections.Generic.List<DeckCard> _Read_System_Collections_Generic_List_DeckCard_(NetworkReader reader)
        {
            // Elements come back through the DeckCard reader, so each entry is resolved against
            // the receiver's own networked objects.
            return reader.ReadList<DeckCard>();
        }

        public static void _Write_DeckViewMode(NetworkWriter writer, DeckViewMode value)
        {
            // Encoded as Int32, like the other game enums.
            writer.WriteInt32((int)value);
        }

        public static DeckViewMode _Read_DeckViewMode(NetworkReader reader)
        {
            return (DeckViewMode)reader.ReadInt32();
        }

        public static void _Write_TriggerIcon(NetworkWriter writer, TriggerIcon value)
        {
            // TriggerIcon also travels as Int32.
            writer.WriteInt32((int)value);
        }

        public static TriggerIcon _Read_TriggerIcon(NetworkReader reader)
        {
            return (TriggerIcon)reader.ReadInt32();
        }

        public static void _Write_DeckCard__(NetworkWriter writer, DeckCard[] value)
        {
            // The array counterpart of the DeckCard list writer above. It uses the same
            // per-element DeckCard serializer.
            writer.WriteArray<DeckCard>(value);
        }

        public static void _Write_GameLocation__(NetworkWriter writer, GameLocation[] value)
        {
            // Elements are written through Writer<GameLocation>, which is assigned to
            // _Write_GameLocation below.
            writer.WriteArray<GameLocation>(value);
        }

        public static void _Write_GameLocation(NetworkWriter writer, GameLocation value)
        {
            // GameLocation is sent as an Int32, and _Read_GameLocation reverses the cast.
            writer.WriteInt32((int)value);
        }

        public static DeckCard[] _Read_DeckCard__(NetworkReader reader)
        {
            // Reads back an array written by _Write_DeckCard__.
            return reader.ReadArray<DeckCard>();
        }

        public static GameLocation[] _Read_GameLocation__(NetworkReader reader)
        {
            // Reads back an array written by _Write_GameLocation__, one Int32 per element.
            return reader.ReadArray<GameLocation>();
        }

        public static GameLocation _Read_GameLocation(NetworkReader reader)
        {
            // A plain cast with no check that the number is a defined GameLocation.
            return (GameLocation)reader.ReadInt32();
        }

        public static void _Write_PulseEffect_PulseEffectType(NetworkWriter writer, global::PulseEffect.PulseEffectType value)
        {
            // global:: makes the compiler look for PulseEffect outside the Mirror namespace, so a
            // same-named type inside Mirror cannot capture the reference.
            writer.WriteInt32((int)value);
        }

        public static global::PulseEffect.PulseEffectType _Read_PulseEffect_PulseEffectType(NetworkReader reader)
        {
            // Reverses the Int32 cast in the writer above.
            return (global::PulseEffect.PulseEffectType)reader.ReadInt32();
        }

        /// <summary>
        /// BeforeSceneLoad makes Unity call this before the first scene's objects wake up. Every
        /// serializer is therefore in place before any of them can send or receive.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void InitReadWriters()
        {
            // Built-in primitives map to the library's extension methods. Each write assignment
            // has a matching read assignment further down.
            Writer<byte>.write = NetworkWriterExtensions.WriteByte;
            Writer<sbyte>.write = NetworkWriterExtensions.WriteSByte;
            Writer<char>.write = NetworkWriterExtensions.WriteChar;
            Writer<bool>.write = NetworkWriterExtensions.WriteBoolean;
            Writer<ushort>.write = NetworkWriterExtensions.WriteUInt16;
            Writer<short>.write = NetworkWriterExtensions.WriteInt16;
            Writer<uint>.write = NetworkWriterExtensions.WriteUInt32;
            Writer<int>.write = NetworkWriterExtensions.WriteInt32;
            Writer<ulong>.write = NetworkWriterExtensions.WriteUInt64;
            Writer<long>.write = NetworkWriterExtensions.WriteInt64;
            Writer<float>.write = NetworkWriterExtensions.WriteSingle;
            Writer<double>.write = NetworkWriterExtensions.WriteDouble;
            Writer<decimal>.write = NetworkWriterExtensions.WriteDecimal;
            Writer<string>.write = NetworkWriterExtensions.WriteString;
            Writer<byte[]>.write = NetworkWriterExtensions.WriteBytesAndSize;
            Writer<ArraySegment<byte>>.write = NetworkWriterExtensions.WriteBytesAndSizeSegment;
            Writer<Vector2>.write = NetworkWriterExtensions.WriteVector2;
            Writer<Vector3>.write = NetworkWriterExtensions.WriteVector3;
            Writer<Vector4>.write = NetworkWriterExtensions.WriteVector4;
            Writer<Vector2Int>.write = NetworkWriterExtensions.WriteVector2Int;
            Writer<Vector3Int>.write = NetworkWriterExtensions.WriteVector3Int;
            Writer<Color>.write = NetworkWriterExtensions.WriteColor;
            Writer<Color32>.write = NetworkWriterExtensions.WriteColor32;
            Writer<Quaternion>.write = NetworkWriterExtensions.WriteQuaternion;
            Writer<Rect>.write = NetworkWriterExtensions.WriteRect;
            Writer<Plane>.write = NetworkWriterExtensions.WritePlane;
            Writer<Ray>.write = NetworkWriterExtensions.WriteRay;
            Writer<Matrix4x4>.write = NetworkWriterExtensions.WriteMatrix4x4;
            Writer<Guid>.write = NetworkWriterExtensions.WriteGuid;
            // Object-reference types. These entries serialize a reference to a networked object,
            // not the object's contents.
            Writer<NetworkIdentity>.write = NetworkWriterExtensions.WriteNetworkIdentity;
            Writer<NetworkBehaviour>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<Transform>.write = NetworkWriterExtensions.WriteTransform;
            Writer<GameObject>.write = NetworkWriterExtensions.WriteGameObject;
            Writer<System.Uri>.write = NetworkWriterExtensions.WriteUri;
            // Message types point at the paired routines defined above. Adding a message means
            // adding a writer, a reader, and both assignments here.
            Writer<ReadyMessage>.write = _Write_Mirror_ReadyMessage;
            Writer<NotReadyMessage>.write = _Write_Mirror_NotReadyMessage;
            Writer<AddPlayerMessage>.write = _Write_Mirror_AddPlayerMessage;
            Writer<SceneMessage>.write = _Write_Mirror_SceneMessage;
            Writer<SceneOperation>.write = _Write_Mirror_SceneOperation;
            Writer<CommandMessage>.write = _Write_Mirror_CommandMessage;
            Writer<RpcMessage>.write = _Write_Mirror_RpcMessage;
            Writer<SpawnMessage>.write = _Write_Mirror_SpawnMessage;
            Writer<ObjectSpawnStartedMessage>.write = _Write_Mirror_ObjectSpawnStartedMessage;
            Writer<ObjectSpawnFinishedMessage>.write = _Write_Mirror_ObjectSpawnFinishedMessage;
            Writer<ObjectDestroyMessage>.write = _Write_Mirror_ObjectDestroyMessage;
            Writer<ObjectHideMessage>.write = _Write_Mirror_ObjectHideMessage;
            Writer<UpdateVarsMessage>.write = _Write_Mirror_UpdateVarsMessage;
            Writer<NetworkPingMessage>.write = _Write_Mirror_NetworkPingMessage;
            Writer<NetworkPongMessage>.write = _Write_Mirror_NetworkPongMessage;
            // DeckCard, Player, CardZone and NetworkPlayer all reuse the non-generic
            // WriteNetworkBehaviour. Delegate parameter contravariance lets a method taking
            // NetworkBehaviour stand in for a DeckCard writer.
            Writer<DeckCard>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<CardPosition>.write = _Write_CardPosition;
            Writer<Player>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<CardZone>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<CardColor>.write = _Write_CardColor;
            Writer<NetworkPlayer>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            // Collection and enum types. Their element writers are set in this same method, so the
            // collection writers work once initialization has finished.
            Writer<string[]>.write = _Write_System_String__;
            Writer<System.Collections.Generic.List<DeckCard>>.write = _Write_System_Collections_Generic_List_DeckCard_;
            Writer<DeckViewMode>.write = _Write_DeckViewMode;
            Writer<TriggerIcon>.write = _Write_TriggerIcon;
            Writer<DeckCard[]>.write = _Write_DeckCard__;
            Writer<GameLocation[]>.write = _Write_GameLocation__;
            Writer<GameLocation>.write = _Write_GameLocation;
            Writer<global::PulseEffect.PulseEffectType>.write = _Write_PulseEffect_PulseEffectType;

            // The read side mirrors the write block. Each type registered above needs a reader
            // here, or the receiver has no way to decode it.
            Reader<byte>.read = NetworkReaderExtensions.ReadByte;
            Reader<sbyte>.read = NetworkReaderExtensions.ReadSByte;
            Reader<char>.read = NetworkReaderExtensions.ReadChar;
            Reader<bool>.read = NetworkReaderExtensions.ReadBoolean;
            Reader<short>.read = NetworkReaderExtensions.ReadInt16;
            Reader<ushort>.read = NetworkReaderExtensions.ReadUInt16;
            Reader<int>.read = NetworkReaderExtensions.ReadInt32;
            Reader<uint>.read = NetworkReaderExtensions.ReadUInt32;
            Reader<long>.read = NetworkReaderExtensions.ReadInt64;
            Reader<ulong>.read = NetworkReaderExtensions.ReadUInt64;
            Reader<float>.read = NetworkReaderExtensions.ReadSingle;
            Reader<double>.read = NetworkReaderExtensions.ReadDouble;
            Reader<decimal>.read = NetworkReaderExtensions.ReadDecimal;
            Reader<string>.read = NetworkReaderExtensions.ReadString;
            Reader<byte[]>.read = NetworkReaderExtensions.ReadBytesAndSize;
            Reader<ArraySegment<byte>>.read = NetworkReaderExtensions.ReadBytesAndSizeSegment;
            Reader<Vector2>.read = NetworkReaderExtensions.ReadVector2;
            Reader<Vector3>.read = NetworkReaderExtensions.ReadVector3;
            Reader<Vector4>.read = NetworkReaderExtensions.ReadVector4;
            Reader<Vector2Int>.read = NetworkReaderExtensions.ReadVector2Int;
            Reader<Vector3Int>.read = NetworkReaderExtensions.ReadVector3Int;
            Reader<Color>.read = NetworkReaderExtensions.ReadColor;
            Reader<Color32>.read = NetworkReaderExtensions.ReadColor32;
            Reader<Quaternion>.read = NetworkReaderExtensions.ReadQuaternion;
            Reader<Rect>.read = NetworkReaderExtensions.ReadRect;
            Reader<Plane>.read = NetworkReaderExtensions.ReadPlane;
            Reader<Ray>.read = NetworkReaderExtensions.ReadRay;
            Reader<Matrix4x4>.read = NetworkReaderExtensions.ReadMatrix4x4;
            Reader<Guid>.read = NetworkReaderExtensions.ReadGuid;
            Reader<Transform>.read = NetworkReaderExtensions.ReadTransform;
            Reader<GameObject>.read = NetworkReaderExtensions.ReadGameObject;
            Reader<NetworkIdentity>.read = NetworkReaderExtensions.ReadNetworkIdentity;
            Reader<NetworkBehaviour>.read = NetworkReaderExtensions.ReadNetworkBehaviour;
            Reader<NetworkBehaviour.NetworkBehaviourSyncVar>.read = NetworkReaderExtensions.ReadNetworkBehaviourSyncVar;
            Reader<System.Uri>.read = NetworkReaderExtensions.ReadUri;
            Reader<ReadyMessage>.read = _Read_Mirror_ReadyMessage;
            Reader<NotReadyMessage>.read = _Read_Mirror_NotReadyMessage;
            Reader<AddPlayerMessage>.read = _Read_Mirror_AddPlayerMessage;
            Reader<SceneMessage>.read = _Read_Mirror_SceneMessage;
            Reader<SceneOperation>.read = _Read_Mirror_SceneOperation;
            Reader<CommandMessage>.read = _Read_Mirror_CommandMessage;
            Reader<RpcMessage>.read = _Read_Mirror_RpcMessage;
            Reader<SpawnMessage>.read = _Read_Mirror_SpawnMessage;
            Reader<ObjectSpawnStartedMessage>.read = _Read_Mirror_ObjectSpawnStartedMessage;
            Reader<ObjectSpawnFinishedMessage>.read = _Read_Mirror_ObjectSpawnFinishedMessage;
            Reader<ObjectDestroyMessage>.read = _Read_Mirror_ObjectDestroyMessage;
            Reader<ObjectHideMessage>.read = _Read_Mirror_ObjectHideMessage;
            Reader<UpdateVarsMessage>.read = _Read_Mirror_UpdateVarsMessage;
            Reader<NetworkPingMessage>.read = _Read_Mirror_NetworkPingMessage;
            Reader<NetworkPongMessage>.read = _Read_Mirror_NetworkPongMessage;
            // The generic ReadNetworkBehaviour<T> is used so each reader returns the exact
            // component type, such as DeckCard, not the base NetworkBehaviour.
            Reader<DeckCard>.read = NetworkReaderExtensions.ReadNetworkBehaviour<DeckCard>;
            Reader<CardPosition>.read = _Read_CardPosition;
            Reader<CardColor>.read = _Read_CardColor;
            Reader<NetworkPlayer>.read = NetworkReaderExtensions.ReadNetworkBehaviour<NetworkPlayer>;
            Reader<Player>.read = NetworkReaderExtensions.ReadNetworkBehaviour<Player>;
            Reader<string[]>.read = _Read_System_String__;
            Reader<CardZone>.read = NetworkReaderExtensions.ReadNetworkBehaviour<CardZone>;
            // The list and array readers depend on Reader<DeckCard> and Reader<GameLocation> being
            // set, and both are assigned in this same method.
            Reader<System.Collections.Generic.List<DeckCard>>.read = _Read_System_Collections_Generic_List_DeckCard_;
            Reader<DeckViewMode>.read = _Read_DeckViewMode;
            Reader<TriggerIcon>.read = _Read_TriggerIcon;
            Reader<DeckCard[]>.read = _Read_DeckCard__;
            Reader<GameLocation[]>.read = _Read_GameLocation__;
            Reader<GameLocation>.read = _Read_GameLocation;
            Reader<global::PulseEffect.PulseEffectType>.read = _Read_PulseEffect_PulseEffectType;
        }
    }
}
