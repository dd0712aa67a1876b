using System.Collections.Generic;
using UnityEngine;
using Mirror;
public partial class DeckCard : NetworkBehaviour {

	public override void DeserializeSyncVars(NetworkReader reader, bool initialState)
	{
		base.DeserializeSyncVars(reader, initialState);
		if (initialState)
		{
			NetworkBehaviour.NetworkBehaviourSyncVar ___ownerNetId_NetworkBehaviourSyncvar = ___ownerNetId;
			Player ___Networkowner_value = Networkowner;
			___ownerNetId = reader.ReadNetworkBehaviourSyncVar();
			bool ___onStage_value = onStage;
			NetworkonStage = reader.ReadBoolean();
			bool ___playedThisTurn_value = playedThisTurn;
			NetworkplayedThisTurn = reader.ReadBoolean();
			CardPosition ___position_value = position;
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
			return;
		}
		long dirty = (long)reader.ReadUInt64();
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
