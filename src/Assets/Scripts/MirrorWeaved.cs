/*
 * Applies network state received for a card and exposes read-write wrappers over the synced fields
 * of cards and players. DeserializeSyncVars has two paths. A full snapshot reads all sixteen card
 * values in a fixed order. A delta reads a 64-bit mask and then only the values whose bits are
 * set, in that same order. The reader has no field tags, so the sender must write values in
 * exactly this sequence, or every later read is misaligned.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
public partial class DeckCard : NetworkBehaviour {

	/// <summary>
	/// The owner and the two zones are held as references to other networked objects, stored by
	/// network id rather than as direct object references.
	/// </summary>
	public NetworkBehaviour.NetworkBehaviourSyncVar ___ownerNetId;
	public NetworkBehaviour.NetworkBehaviourSyncVar ____locationNetId;
	public NetworkBehaviour.NetworkBehaviourSyncVar ____realLocationNetId;
	/// <summary>
	/// These wrappers only get or set the backing field; they add no change tracking or hooks here.
	/// </summary>
	public Player Networkowner { get { return owner; } set { owner = value; } }
	public bool NetworkonStage { get { return onStage; } set { onStage = value; } }
	public bool NetworkplayedThisTurn { get { return playedThisTurn; } set { playedThisTurn = value; } }
	public CardPosition Networkposition { get { return position; } set { position = value; } }
	public CardZone Network_location { get { return _location; } set { _location = value; } }
	public CardZone Network_realLocation { get { return _realLocation; } set { _realLocation = value; } }
	public bool Networkonline_visibleToOwner { get { return online_visibleToOwner; } set { online_visibleToOwner = value; } }
	public bool Networkonline_visibleToOpponent { get { return online_visibleToOpponent; } set { online_visibleToOpponent = value; } }
	public int NetworkstoredLevel { get { return storedLevel; } set { storedLevel = value; } }
	public bool NetworkspecialFaceDown { get { return specialFaceDown; } set { specialFaceDown = value; } }
	public CardColor NetworksavedColor { get { return savedColor; } set { savedColor = value; } }
	public int NetworksavedLevel { get { return savedLevel; } set { savedLevel = value; } }
	public int NetworksavedCost { get { return savedCost; } set { savedCost = value; } }
	public int NetworksavedPower { get { return savedPower; } set { savedPower = value; } }
	public int NetworksavedSoul { get { return savedSoul; } set { savedSoul = value; } }
	public string NetworksavedPreviewText { get { return savedPreviewText; } set { savedPreviewText = value; } }

	/// <summary>
	/// Decodes one update from the reader into this card's fields, either as a complete state or as
	/// a partial update chosen by the initialState flag.
	/// </summary>
	public override void DeserializeSyncVars(NetworkReader reader, bool initialState)
	{
		// The base class reads first, so whatever it consumes precedes this class's fields in the
		// stream.
		base.DeserializeSyncVars(reader, initialState);
		// A full snapshot carries every field with no mask, so all sixteen values are read back to
		// back.
		if (initialState)
		{
			NetworkBehaviour.NetworkBehaviourSyncVar ___ownerNetId_NetworkBehaviourSyncvar = ___ownerNetId;
			Player ___Networkowner_value = Networkowner;
			// Only the reference to the owner is read here; the Player object itself is not
			// assigned in this branch.
			___ownerNetId = reader.ReadNetworkBehaviourSyncVar();
			bool ___onStage_value = onStage;
			NetworkonStage = reader.ReadBoolean();
			bool ___playedThisTurn_value = playedThisTurn;
			NetworkplayedThisTurn = reader.ReadBoolean();
			CardPosition ___position_value = position;
			// Position and colour use custom readers that must consume exactly the bytes their
			// matching writers produced.
			Networkposition = GeneratedNetworkCode._Read_CardPosition(reader);
			NetworkBehaviour.NetworkBehaviourSyncVar ____locationNetId_NetworkBehaviourSyncvar = ____locationNetId;
			CardZone ___Network_location_value = Network_location;
			____locationNetId = reader.ReadNetworkBehaviourSyncVar();
			NetworkBehaviour.NetworkBehaviourSyncVar ____realLocationNetId_NetworkBehaviourSyncvar = ____realLocationNetId;
			CardZone ___Network_realLocation_value = Network_realLocation;
			____realLocationNetId = reader.ReadNetworkBehaviourSyncVar();
			bool ___online_visibleToOwner_value = online_visibleToOwner;
			Networkonline_visibleToOwner = reader.ReadBoolean();
			bool ___online_visibleToOpponent_value = online_visibleToOpponent;
			Networkonline_visibleToOpponent = reader.ReadBoolean();
			int ___storedLevel_value = storedLevel;
			NetworkstoredLevel = reader.ReadInt32();
			bool ___specialFaceDown_value = specialFaceDown;
			NetworkspecialFaceDown = reader.ReadBoolean();
			CardColor ___savedColor_value = savedColor;
			NetworksavedColor = GeneratedNetworkCode._Read_CardColor(reader);
			int ___savedLevel_value = savedLevel;
			NetworksavedLevel = reader.ReadInt32();
			int ___savedCost_value = savedCost;
			NetworksavedCost = reader.ReadInt32();
			int ___savedPower_value = savedPower;
			NetworksavedPower = reader.ReadInt32();
			int ___savedSoul_value = savedSoul;
			NetworksavedSoul = reader.ReadInt32();
			string ___savedPreviewText_value = savedPreviewText;
			NetworksavedPreviewText = reader.ReadString();
			// Returning here stops a full snapshot from reading the change mask that only partial
			// updates carry.
			return;
		}
		// The mask has one bit per field, in declaration order. For example, dirty = 10 (binary
		// 1010) sets bits 2 and 8, so only onStage and position are read and all other fields keep
		// their current values.
		long dirty = (long)reader.ReadUInt64();
		// Bit 1 marks the owner reference.
		if ((dirty & 1L) != 0L)
		{
			NetworkBehaviour.NetworkBehaviourSyncVar ___ownerNetId_NetworkBehaviourSyncvar = ___ownerNetId;
			Player ___Networkowner_value = Networkowner;
			___ownerNetId = reader.ReadNetworkBehaviourSyncVar();
		}
		if ((dirty & 2L) != 0L)
		{
			bool ___onStage_value = onStage;
			NetworkonStage = reader.ReadBoolean();
		}
		if ((dirty & 4L) != 0L)
		{
			bool ___playedThisTurn_value = playedThisTurn;
			NetworkplayedThisTurn = reader.ReadBoolean();
		}
		if ((dirty & 8L) != 0L)
		{
			CardPosition ___position_value = position;
			Networkposition = GeneratedNetworkCode._Read_CardPosition(reader);
		}
		// Bits 16 and 32 mark the displayed location and the real location. These are separate
		// references, so each one can change without the other.
		if ((dirty & 16L) != 0L)
		{
			NetworkBehaviour.NetworkBehaviourSyncVar ____locationNetId_NetworkBehaviourSyncvar = ____locationNetId;
			CardZone ___Network_location_value = Network_location;
			____locationNetId = reader.ReadNetworkBehaviourSyncVar();
		}
		if ((dirty & 32L) != 0L)
		{
			NetworkBehaviour.NetworkBehaviourSyncVar ____realLocationNetId_NetworkBehaviourSyncvar = ____realLocationNetId;
			CardZone ___Network_realLocation_value = Network_realLocation;
			____realLocationNetId = reader.ReadNetworkBehaviourSyncVar();
		}
		// Bits 64 and 128 mark whether the card is visible to its owner and to the opponent.
		if ((dirty & 64L) != 0L)
		{
			bool ___online_visibleToOwner_value = online_visibleToOwner;
			Networkonline_visibleToOwner = reader.ReadBoolean();
		}
		if ((dirty & 128L) != 0L)
		{
			bool ___online_visibleToOpponent_value = online_visibleToOpponent;
			Networkonline_visibleToOpponent = reader.ReadBoolean();
		}
		if ((dirty & 256L) != 0L)
		{
			int ___storedLevel_value = storedLevel;
			NetworkstoredLevel = reader.ReadInt32();
		}
		if ((dirty & 512L) != 0L)
		{
			bool ___specialFaceDown_value = specialFaceDown;
			NetworkspecialFaceDown = reader.ReadBoolean();
		}
		// Bits 1024 through 16384 mark the saved colour, level, cost, power and soul.
		if ((dirty & 1024L) != 0L)
		{
			CardColor ___savedColor_value = savedColor;
			NetworksavedColor = GeneratedNetworkCode._Read_CardColor(reader);
		}
		if ((dirty & 2048L) != 0L)
		{
			int ___savedLevel_value = savedLevel;
			NetworksavedLevel = reader.ReadInt32();
		}
		if ((dirty & 4096L) != 0L)
		{
			int ___savedCost_value = savedCost;
			NetworksavedCost = reader.ReadInt32();
		}
		if ((dirty & 8192L) != 0L)
		{
			int ___savedPower_value = savedPower;
			NetworksavedPower = reader.ReadInt32();
		}
		if ((dirty & 16384L) != 0L)
		{
			int ___savedSoul_value = savedSoul;
			NetworksavedSoul = reader.ReadInt32();
		}
		// Bit 32768 is the last one checked. Any higher bits set in the mask are ignored and read
		// no data.
		if ((dirty & 32768L) != 0L)
		{
			string ___savedPreviewText_value = savedPreviewText;
			NetworksavedPreviewText = reader.ReadString();
		}
	}
	
	/// <summary>
	/// Keeps track of resolving effects that have no order 
	/// </summary>
	private class ResolveInAnyOrderData
	{
		public int blockDepth; //How many nested blocks we are in
		public List<string> effectNames = new List<string>(); //The names of the effect blocks
		public List<int> effectStartLineNumbers = new List<int>(); //The starting line numbers of these effect blocks
	}
}

public partial class Player : NetworkBehaviour {

	/// <summary>
	/// Player's wrappers likewise only read or assign the underlying flags and limits. Examples are
	/// the busy and search states and the minimum and maximum counts for a choice.
	/// </summary>
	public bool Network_busy { get { return _busy; } set { _busy = value; } }
	public bool Network_searchOpen { get { return _searchOpen; } set { _searchOpen = value; } }
	public bool NetworkactionListOpen { get { return actionListOpen; } set { actionListOpen = value; } }
	public bool NetworkansweringQuestion { get { return answeringQuestion; } set { answeringQuestion = value; } }
	public bool NetworkchoiceFailed { get { return choiceFailed; } set { choiceFailed = value; } }
	public int NetworkchoiceMax { get { return choiceMax; } set { choiceMax = value; } }
	public int NetworkchoiceMin { get { return choiceMin; } set { choiceMin = value; } }
	public bool NetworkchoiceUsingDeckViewer { get { return choiceUsingDeckViewer; } set { choiceUsingDeckViewer = value; } }
	public bool NetworkchoosingSlot { get { return choosingSlot; } set { choosingSlot = value; } }
	public bool NetworkchosenCardsNeedDifferentNames { get { return chosenCardsNeedDifferentNames; } set { chosenCardsNeedDifferentNames = value; } }
	public bool NetworkisPlayer2 { get { return isPlayer2; } set { isPlayer2 = value; } }
	public bool NetworkmakingChoice { get { return makingChoice; } set { makingChoice = value; } }
}
