/*
 * Keeps an ordered, network-synchronised list of cards for one board area, with index 0 as the
 * bottom card and the last index as the top. It works out where each card should sit from the
 * zone's arrangement. The static coroutines move cards between zones in a fixed order: remove the
 * card from its old list, add it to the destination, set its location, update the owner's record
 * of known deck cards, flip it, animate it into its slot, and then run the owner's timing checks.
 * After any change to the contents, OnSomethingChanged must run so the synced top-card fields
 * match the list again. Mouse handlers send clicks and hovers to the local player, or to a network
 * command when playing online.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using Random = UnityEngine.Random;


public class CardZone : NetworkBehaviour {
	public bool searchable;
	[SerializeField]
	protected CardArrangement arrangement;
	/// <summary>
	/// Chooses the layout formula that GetSlotPosition uses.
	/// </summary>
	protected enum CardArrangement { Stage, Stack, Spread, Clock }
	[SerializeField]
	public float cardSpacingRight;
	[SerializeField]
	public float cardSpacingUp = 0.02f;
	[SerializeField]
	protected float spreadMaxWidth = 2.5f;
	public bool normallyFaceUp = true;
	public bool hiddenFromOpponent;

	public Player owner;
	/// <summary>
	/// When set, topCard returns theoreticalTop even if the list is not empty; bottomCard and size
	/// still read the real list.
	/// </summary>
	public bool theoreticalMode;
	public DeckCard theoreticalTop;
	/// <summary>
	/// Mirror SyncList ordered bottom (index 0) to top (last index); the move coroutines edit it
	/// directly.
	/// </summary>
	protected SyncList<DeckCard> contents = new SyncList<DeckCard>();
	/// <summary>
	/// Snapshot of the top card that OnSomethingChanged refreshes; the online hover preview reads
	/// these instead of the list.
	/// </summary>
	[SyncVar]
	public string topCardId = "";
	[SyncVar]
	public string topCardDescription = "";
	[SyncVar]
	public string topCardImageID = "";
	[SyncVar]
	public DeckCard savedTopCard;

	public bool canBeChosen;

	public MeshRenderer visualQuad;
	/// <summary>
	/// Captured in Awake so Update can switch back from glowMaterial.
	/// </summary>
	private Material normalMaterial;
	public Material glowMaterial;
	public bool highlighted;

	public SoundEffectFactory soundEffectFactory;

	private void Awake() {
		if (visualQuad) {
			normalMaterial = visualQuad.material;
		}
		soundEffectFactory = FindObjectOfType<SoundEffectFactory>();
	}

	/// <summary>
	/// Sets the quad's material every frame from highlighted, but only when both the quad and
	/// glowMaterial are assigned.
	/// </summary>
	private void Update() {
		if (visualQuad && glowMaterial) {
			if (highlighted) {
				visualQuad.material = glowMaterial;
			} else {
				visualQuad.material = normalMaterial;
			}
		}
	}

	/// <summary>
	/// Spread example: spreadMaxWidth 2.5 and size 4 give spacing 0.5 and minX -1.0, so slots 0 to
	/// 3 sit at x -1.0, -0.5, 0, 0.5. Stage places the top card at the zone origin and moves each
	/// lower card further right by cardSpacingRight. Stack and Clock shrink the spacing so that
	/// size times spacing stays within spreadMaxWidth: spacing 0.4 with 8 cards (3.2 wide) becomes
	/// 2.5/8 = 0.3125.
	/// </summary>
	public Vector3 GetSlotPosition(int slot) {
		if (arrangement == CardArrangement.Spread) {
			if (size <= 1) {
				return transform.position;
			}
			float spacing = spreadMaxWidth / (size + 1);
			float minX = -spreadMaxWidth / 2 + spacing / 2;
			return transform.position + transform.right * (minX + spacing * slot) + Vector3.up * cardSpacingUp * slot;
		}
		if (arrangement == CardArrangement.Stage) {
			if (slot == size - 1) {
				return transform.position + cardSpacingUp * (slot + 1) * Vector3.up;
			}
			return transform.position + transform.right * cardSpacingRight * (size - 1 - slot) + Vector3.up * cardSpacingUp * (slot + 1);
		} else if (arrangement == CardArrangement.Stack || arrangement == CardArrangement.Clock) {
			float tempSpacing = cardSpacingRight;
			if (tempSpacing * size > spreadMaxWidth) {
				tempSpacing = spreadMaxWidth / size;
			}
			float xPos = tempSpacing * slot;
			Vector3 result = transform.position + transform.right * xPos + Vector3.up * cardSpacingUp * (slot + 1);
			// In a Clock zone, every slot from index 7 upward is also moved along the zone's up
			// axis.
			if (arrangement == CardArrangement.Clock && slot >= 7) {
				result += transform.up * cardSpacingRight;
			}
			return result;
		}
		return transform.position + transform.right * cardSpacingRight * slot + Vector3.up * cardSpacingUp * (slot + 1);
	}

	/// <summary>
	/// Returns a copy, so callers can move cards out of the zone while looping over the result.
	/// </summary>
	public List<DeckCard> GetContents() {
		return new List<DeckCard>(contents);
	}

	/// <summary>
	/// Draws a random remaining card each time (Random.Range's int upper bound is exclusive), which
	/// gives a uniform permutation. The cards are then appended back in that order and each one is
	/// animated to its new slot.
	/// </summary>
	public void Shuffle() {
		owner.playSoundAtPointHandler((int)SoundEffectNames.Shuffle);
		List<DeckCard> temp = new List<DeckCard>();
		while (contents.Count > 0) {
			int index = Random.Range(0, contents.Count);
			temp.Add(contents[index]);
			contents.RemoveAt(index);
		}
		foreach (DeckCard card in temp) {
			contents.Add(card);
		}
		for (int i = 0; i < contents.Count; i++) {
			StartCoroutine(contents[i].AnimateShuffle(GetSlotPosition(i)));
		}
		OnSomethingChanged();
	}

	/// <summary>
	/// Copies the top card's id, preview text and image id into the SyncVars; an empty zone sets
	/// all three to empty strings.
	/// </summary>
	private void OnSomethingChanged() {
		savedTopCard = topCard;
		if (topCard) {
			topCardId = topCard.id;
			topCardDescription = topCard.savedPreviewText;
			topCardImageID = topCard.GetIdentity().imageID;
		} else {
			topCardId = "";
			topCardDescription = "";
			topCardImageID = "";
		}
	}

	public DeckCard topCard {
		get {
			if (theoreticalMode) {
				return theoreticalTop;
			}
			if (contents.Count > 0) {
				return contents[contents.Count - 1];
			}
			return null;
		}
	}

	public DeckCard bottomCard {
		get {
			if (contents.Count > 0) {
				return contents[0];
			}
			return null;
		}
	}

	public int size {
		get { return contents.Count; }
	}

	public int CountClimax() {
		int count = 0;
		foreach (DeckCard card in contents) {
			if (card.IsClimax()) {
				count++;
			}
		}
		return count;
	}

	public int CountCard(WeissCard identity) {
		int count = 0;
		foreach (DeckCard card in GetContents()) {
			if (identity.SameCard(card.GetIdentity())) {
				count++;
			}
		}
		return count;
	}

	public int CountCard (string name) {
		int count = 0;
		foreach (DeckCard card in GetContents()) {
			// Names are compared case-insensitively.
			if (name.ToLower() == card.name.ToLower()) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Skips the card itself, so only other cards in the zone that combo with it are counted.
	/// </summary>
	public int CountFriends(DeckCard card) {
		int count = 0;
		foreach (DeckCard friend in contents) {
			if (friend != card && friend.IsComboWith(card)) {
				count++;
			}
		}
		return count;
	}

	// AI slot choice (AIVersion5.ChooseSlotToPlaceCard): 1 for a center stage slot a placed character can still attack from, i.e. empty or holding a character that is not standing
	public int GetNetOutput() {
		if (owner && (this == owner.leftCenterStage || this == owner.middleCenterStage || this == owner.rightCenterStage) && (topCard == null || topCard.position != CardPosition.Stand)) {
			return 1;
		}
		return 0;
	}

	// AI slot choice: 1 for an empty slot (placing there sends no character to the waiting room)
	public int GetActivateOutput() {
		return size == 0 ? 1 : 0;
	}

	/// <summary>
	/// Cards flagged as moving are skipped so that an animation already running is not overridden;
	/// other cards get a QuickMove only when they are away from their slot.
	/// </summary>
	private void QuickAdjustment() {
		for (int i = 0; i < contents.Count; i++) {
			DeckCard thisCard = contents[i];
			if (!thisCard.moving) {
				Vector3 idealPosition = GetSlotPosition(i);
				if (thisCard.transform.position != idealPosition) {
					thisCard.StartCoroutine(thisCard.QuickMove(idealPosition));
				}
			}
		}
	}

	/// <summary>
	/// Taking off the top card leaves every other card's index unchanged, so realignment is skipped
	/// then, except in Spread zones, where every slot's x depends on size.
	/// </summary>
	public static void RemoveCardFromOldLocation(DeckCard card) {
		CardZone location = card.location;
		if (location != null) {
			bool minorMovement = location.topCard == card;
			location.contents.Remove(card);
			if (!minorMovement || location.arrangement == CardArrangement.Spread) {
				location.QuickAdjustment();
			}
		}
	}

	/// <summary>
	/// Returns an empty string for zones without an owner and for zones not listed here.
	/// </summary>
	public string GetLocationName() {
		if (owner) {
			if (this == owner.clock) {
				return "Clock";
			} else if (this == owner.hand) {
				return "Hand";
			} else if (this == owner.stock) {
				return "Stock";
			} else if (this == owner.deck) {
				return "Deck";
			} else if (this == owner.waitingRoom) {
				return "WaitingRoom";
			} else if (this == owner.memory) {
				return "Memory";
			} else if (this == owner.climax) {
				return "Climax";
			}
		}
		return "";
	}

	/// <summary>
	/// Appends the card as the new top of the destination. If yielding is false, the animation
	/// starts but is not waited for.
	/// </summary>
	public static IEnumerator MoveCard(DeckCard card, CardZone destination, bool dontLift = false, bool forceFaceDown = false, bool forceFaceUp = false, bool yielding = true) {
		if (card == null) {
			yield break;
		}
		CardZone oldLocation = card.location;
		CardZone realLocation = card.realLocation;
		card.onStage = false;
		// May redirect the destination to the card owner's own zone of the same kind.
		MovementSafetyCheck(card, ref destination);
		// An applied effect can stop a character going from the waiting room to the hand; the card
		// is then sent back to the waiting room after a message and a 1.25 s pause.
		if (card.owner && destination == card.owner.hand && card.realLocation == card.owner.waitingRoom && card.IsCharacter() && card.owner.CheckForAppliedEffect(AppliedEffectType.CannotReturnCharactersFromWaitingRoomToHand)) {
			destination = card.owner.waitingRoom;
			card.owner.SetMessage("An effect is preventing you from returning characters from waiting room to hand.");
			yield return new WaitForSeconds(1.25f);
		}
		// A face-up card becomes known to both players. A face-down card leaving the hand stays
		// known to its owner, but the opponent knows it only if exactLocationIsKnowable is set.
		if (card.faceUp) {
			card.locationIsKnowable = true;
			card.locationIsKnowableToOpponent = true;
		} else if (oldLocation == card.owner.hand) {
			card.locationIsKnowable = true;
			card.locationIsKnowableToOpponent = card.exactLocationIsKnowable;
		} else {
			card.locationIsKnowable = card.exactLocationIsKnowable;
			card.locationIsKnowableToOpponent = card.exactLocationIsKnowable;
		}
		RemoveCardFromOldLocation(card);
		if (oldLocation) {
			oldLocation.OnSomethingChanged();
		}
		destination.contents.Add(card);
		card.SetLocation(destination);
		destination.OnSomethingChanged();
		if (card.owner != null) {
			// A card leaving the deck is dropped from knownCardsInDeck once it becomes visible or
			// goes to the hand or to a face-up zone.
			if (realLocation == card.owner.deck) {
				if (card.locationIsKnowable || destination == card.owner.hand || destination.normallyFaceUp) {
					card.owner.knownCardsInDeck.Remove(card);
				}
			}
			card.locationIsKnowable = card.location.normallyFaceUp || destination.normallyFaceUp;
			if (destination == card.owner.deck) {
				if (!card.owner.knownCardsInDeck.Contains(card)) {
					card.owner.knownCardsInDeck.Add(card);
				}
			} else {
				if (card.locationIsKnowable) {
					card.owner.knownCardsInDeck.Remove(card);
				}
			}
		}
		if (forceFaceDown) {
			if (card.faceUp) {
				card.StartCoroutine(card.Flip(false));
			}
		} else if (forceFaceUp) {
			if (!card.faceUp) {
				card.StartCoroutine(card.Flip(true));
			}
		} else if (!card.faceUp && destination.normallyFaceUp && !destination.hiddenFromOpponent) {
			yield return card.StartCoroutine(card.Flip(destination.normallyFaceUp));
		} else {
			card.StartCoroutine(card.Flip(destination.normallyFaceUp));
		}
		if (yielding) {
			// moving is set before realignment so that QuickAdjustment leaves this card for its
			// own Move animation.
			card.moving = true;
			destination.QuickAdjustment();
			yield return card.StartCoroutine(card.Move(destination.GetSlotPosition(destination.contents.IndexOf(card)), dontLift));
		} else {
			card.StartCoroutine(card.Move(destination.GetSlotPosition(destination.contents.IndexOf(card)), dontLift));
			destination.QuickAdjustment();
		}
		if (oldLocation != card.location && card.owner != null) {
			// No timing checks run for moves into the scry area or the flipped-cards area.
			if (card.location != card.owner.scryArea && card.location != card.owner.flippedCards) {
				card.owner.CheckTimingForCardMovement(card, realLocation, card.location);
			}
			if (oldLocation) {
				oldLocation.OnSomethingChanged();
			}
			destination.OnSomethingChanged();
			// The empty-deck check waits until the scry area is empty and no level-up is in
			// progress.
			if (card.owner.scryArea.size == 0 && !card.owner.doingLevelUp) {
				yield return card.owner.StartCoroutine(card.owner.CheckForEmptyDeck());
			}
		}
		// Only memory, clock and the level zone, or a marker card, keep the specialFaceDown flag.
		if (destination != card.owner.memory && destination != card.owner.clock && destination != card.owner.levelZone && !card.IsMarker()) {
			card.specialFaceDown = false;
		}
		// Leaving memory or the clock cancels the card's scheduled effects.
		if (oldLocation == card.owner.memory || oldLocation == card.owner.clock) {
			if (destination != oldLocation) {
				card.owner.RemoveScheduledEffectsForCard(card);
			}
		}
	}

	/// <summary>
	/// Inserting at index 0 shifts every existing card up one slot, so the zone is realigned before
	/// and after the card animates to slot 0.
	/// </summary>
	public static IEnumerator MoveCardToBottom(DeckCard card, CardZone destination, bool dontLift = false, bool forceFaceDown = false) {
		MovementSafetyCheck(card, ref destination);
		CardZone oldLocation = card.location;
		RemoveCardFromOldLocation(card);
		destination.contents.Insert(0, card);
		card.onStage = false;
		card.SetLocation(destination);
		if (card.owner != null) {
			if (oldLocation == card.owner.deck) {
				if (card.locationIsKnowable || destination == card.owner.hand || destination.normallyFaceUp) {
					card.owner.knownCardsInDeck.Remove(card);
				}
			}
			card.locationIsKnowable = card.location.normallyFaceUp || destination.normallyFaceUp;
			if (destination == card.owner.deck) {
				if (!card.owner.knownCardsInDeck.Contains(card)) {
					card.owner.knownCardsInDeck.Add(card);
				}
			} else {
				if (card.locationIsKnowable) {
					card.owner.knownCardsInDeck.Remove(card);
				}
			}
		}
		if (forceFaceDown) {
			if (card.faceUp) {
				card.StartCoroutine(card.Flip(false));
			}
		} else if (!card.faceUp && destination.normallyFaceUp && !destination.hiddenFromOpponent) {
			yield return card.StartCoroutine(card.Flip(true));
		} else {
			card.StartCoroutine(card.Flip(destination.normallyFaceUp));
		}
		destination.QuickAdjustment();
		yield return card.StartCoroutine(card.Move(destination.GetSlotPosition(0), dontLift));
		destination.QuickAdjustment();
		if (oldLocation) {
			oldLocation.OnSomethingChanged();
		}
		destination.OnSomethingChanged();
		if (oldLocation != card.location && card.owner != null) {
			card.owner.CheckTimingForCardMovement(card, oldLocation, card.location);
			oldLocation.OnSomethingChanged();
			destination.OnSomethingChanged();
		}
		if (destination != card.owner.memory && destination != card.owner.clock && destination != card.owner.levelZone && !card.IsMarker()) {
			card.specialFaceDown = false;
		}
		if (oldLocation == card.owner.memory || oldLocation == card.owner.clock) {
			if (destination != oldLocation) {
				card.owner.RemoveScheduledEffectsForCard(card);
			}
		}
	}

	/// <summary>
	/// Loops over a copy of the source, from bottom to top, and appends each card, so the cards
	/// stack on the destination in the same order. isRefresh turns off the per-card timing checks.
	/// </summary>
	public static IEnumerator MoveAllCards(CardZone from, CardZone destination, bool dontLift = false, bool isRefresh = false) {
		foreach (DeckCard card in from.GetContents()) {
			MovementSafetyCheck(card, ref destination);
			CardZone oldLocation = card.location;
			from.contents.Remove(card);
			destination.contents.Add(card);
			card.locationIsKnowable = from.normallyFaceUp || destination.normallyFaceUp;
			card.SetLocation(destination);
			card.StartCoroutine(card.Flip(destination.normallyFaceUp));
			// Each card is sent to the slot that is the top at that moment, which is the one it
			// was just added to.
			card.StartCoroutine(card.Move(destination.GetSlotPosition(destination.size - 1), dontLift));
			if (destination == card.owner.deck) {
				if (!card.owner.knownCardsInDeck.Contains(card)) {
					card.owner.knownCardsInDeck.Add(card);
				}
			} else {
				card.owner.knownCardsInDeck.Remove(card);
			}
			if (oldLocation != card.location && !isRefresh) {
				card.owner.CheckTimingForCardMovement(card, from, destination);
			}
		}
		from.OnSomethingChanged();
		destination.OnSomethingChanged();
		yield return new WaitForSeconds(0.3f);
		// Moving cards into the owner's clock starts a level check after a short pause.
		if (destination.owner != null && destination == destination.owner.clock) {
			yield return destination.owner.StartCoroutine(destination.owner.LevelCheck(false));
		}
	}

	/// <summary>
	/// Takes cards from index 0 until maxCards have moved or the source is empty. For example,
	/// maxCards 3 with a 2-card source moves 2. No flip or per-card animation happens; the
	/// QuickAdjustment calls afterwards put every card into its slot.
	/// </summary>
	public static IEnumerator MoveBottomFewCards(CardZone from, CardZone destination, int maxCards) {
		for (int i = 0; from.bottomCard != null && i < maxCards; i++) {
			DeckCard card = from.bottomCard;
			CardZone oldLocation = card.location;
			MovementSafetyCheck(card, ref destination);
			card.locationIsKnowable = from.normallyFaceUp || destination.normallyFaceUp;
			from.contents.RemoveAt(0);
			destination.contents.Add(card);
			card.SetLocation(destination);
			if (oldLocation != card.location) {
				card.owner.CheckTimingForCardMovement(card, from, destination);
			}
		}
		from.QuickAdjustment();
		destination.QuickAdjustment();
		from.OnSomethingChanged();
		destination.OnSomethingChanged();
		yield return new WaitForSeconds(0.2f);
		if (destination.owner != null && destination == destination.owner.clock) {
			yield return destination.owner.StartCoroutine(destination.owner.LevelCheck(false));
		}
	}

	/// <summary>
	/// Swaps the two list objects instead of moving cards one by one, then sends every card to its
	/// new slot and points its location at its new zone. zone1's cards animate with dontLift false
	/// and zone2's with dontLift true.
	/// </summary>
	public static IEnumerator SwapContents(CardZone zone1, CardZone zone2) {
		if (zone1 == zone2) {
			yield break;
		}
		SyncList<DeckCard> tempList = zone2.contents;
		zone2.contents = zone1.contents;
		zone1.contents = tempList;
		for (int i = 0; i < zone1.size; i++) {
			zone1.StartCoroutine(zone1.contents[i].Move(zone1.GetSlotPosition(i), false));
			zone1.contents[i].SetLocation(zone1);
		}
		for (int i = 0; i < zone2.size; i++) {
			zone2.StartCoroutine(zone2.contents[i].Move(zone2.GetSlotPosition(i), true));
			zone2.contents[i].SetLocation(zone2);
		}
		if (zone1.topCard && zone1.topCard.onStage && zone1.owner) {	// zone1 should be the stage
			DeckCard charCard = zone1.topCard;
			// OnCardMoves checks run for both players only when it is not the card owner's own
			// main phase.
			if (charCard.owner.game.turnPlayer != charCard.owner || charCard.owner.game.phase != Phase.Main) {
				charCard.owner.CheckTimingForAll(AutoEffectLabel.OnCardMoves, charCard);
				charCard.owner.opponent.CheckTimingForAll(AutoEffectLabel.OnCardMoves, charCard);
			}
		}
		if (zone2.topCard && zone2.topCard.onStage && zone2.owner) {	// zone2 should be the stage
			DeckCard charCard = zone2.topCard;
			if (charCard.owner.game.turnPlayer != charCard.owner || charCard.owner.game.phase != Phase.Main) {
				charCard.owner.CheckTimingForAll(AutoEffectLabel.OnCardMoves, charCard);
				charCard.owner.opponent.CheckTimingForAll(AutoEffectLabel.OnCardMoves, charCard);
			}
		}
		zone1.OnSomethingChanged();
		zone2.OnSomethingChanged();
		yield return new WaitForSeconds(0.2f);
		zone1.owner.UpdateStageStats();
	}

	/// <summary>
	/// Each card takes the other's index. Cards with different owners only produce an error
	/// message; swapping a card with itself does nothing.
	/// </summary>
	public static IEnumerator SwapIndividualCards(DeckCard card1, DeckCard card2) {
		if (card1.owner != card2.owner) {
			MainMenuSingleton.instance.ErrorMessage("Error: Attempting to exchange two cards with different owners");
			yield break;
		}
		if (card1 == card2) {
			yield break;
		}
		CardZone oldLocation = card1.location;
		CardZone otherLocation = card2.location;
		int oldIndex = oldLocation.contents.IndexOf(card1);
		int otherIndex = otherLocation.contents.IndexOf(card2);
		oldLocation.contents.Remove(card1);
		otherLocation.contents.Remove(card2);

		if (oldLocation == otherLocation) {
			// Same zone example: [A,B,C,D] with card1 B (index 1) and card2 D (index 3) shrinks to
			// [A,C]. Inserting at the lower index first gives [A,D,C], then [A,D,C,B], so both
			// cards land at the correct indices.
			if (oldIndex < otherIndex) {
				oldLocation.contents.Insert(oldIndex, card2);
				oldLocation.contents.Insert(otherIndex, card1);
			} else {
				oldLocation.contents.Insert(otherIndex, card1);
				oldLocation.contents.Insert(oldIndex, card2);
			}
			oldLocation.QuickAdjustment();
		} else {
			oldLocation.contents.Insert(oldIndex, card2);
			otherLocation.contents.Insert(otherIndex, card1);
			oldLocation.QuickAdjustment();
			otherLocation.QuickAdjustment();
			card1.SetLocation(otherLocation);
			card2.SetLocation(oldLocation);
			card1.owner.CheckTimingForCardMovement(card1, oldLocation, otherLocation);
			card2.owner.CheckTimingForCardMovement(card2, otherLocation, oldLocation);
		}
		oldLocation.OnSomethingChanged();
		otherLocation.OnSomethingChanged();
		// A card swapped into a face-up zone is turned face up unless it is specialFaceDown. The
		// hand and the waiting room turn it face up even when it is specialFaceDown.
		if (oldLocation.normallyFaceUp) {
			if (!card2.specialFaceDown || oldLocation == card2.owner.hand || oldLocation == card2.owner.waitingRoom) {
				if (!card2.faceUp) {
					card2.StartCoroutine(card2.Flip(true));
				}
			}
		}
		if (otherLocation.normallyFaceUp) {
			if (!card1.specialFaceDown || otherLocation == card1.owner.hand || otherLocation == card1.owner.waitingRoom) {
				if (!card1.faceUp) {
					card1.StartCoroutine(card1.Flip(true));
				}
			}
		}
		// A card swapped into the stock or the deck is turned face down and loses specialFaceDown.
		if (oldLocation == card2.owner.stock || oldLocation == card2.owner.deck) {
			if (card2.faceUp) {
				card2.StartCoroutine(card2.Flip(false));
				card2.specialFaceDown = false;
			}
		}
		if (otherLocation == card1.owner.stock || otherLocation == card1.owner.deck) {
			if (card1.faceUp) {
				card1.StartCoroutine(card1.Flip(false));
				card1.specialFaceDown = false;
			}
		}
		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// When clicks are not locked, online games send the zone as a network command. Offline, a
	/// click is handled for the top card first and then for the zone.
	/// </summary>
	private void OnMouseDown() {
		if (owner != null && !owner.game.localPlayer.clicksLocked) {
			if (owner.game.gameMode == GameManager.GameMode.Online) {
				owner.game.localPlayer.myNetworkPlayer.Cmd_ZoneClicked(this);
			} else {
				if (topCard != null) {
					owner.game.localPlayer.CardClicked(topCard);
				}
				owner.game.localPlayer.ZoneClicked(this);
			}
		}
	}
		
	private void OnMouseEnter() {
		// Holding Space previews the card even while the quick view or the search view is open.
		if (!Input.GetKey(KeyCode.Space)) {
			if (owner && owner.ui && owner.ui.quickViewOpen) {
				return;
			}
			if (owner && owner.game && owner.game.localPlayer) {
				if (owner.game.localPlayer.ui.quickViewOpen || owner.game.localPlayer.searchOpen) {
					return;
				}
			}
		}
		// Online games preview the synced savedTopCard, and any exception from the preview is
		// caught. Offline games preview only a face-up top card, and a zone hidden from the
		// opponent shows it only to its owner.
		if (owner && owner.game.gameMode == GameManager.GameMode.Online) {
			if (topCardId != "") {
				WeissCard identity = CardLibrary.FindCard(topCardId);
			}
			try {
				owner.game.localPlayer.myNetworkPlayer.ui.PreviewCardInGame(savedTopCard);
			} catch (Exception e) {}
		} else if (owner != null && topCard != null && topCard.faceUp) {
			if (owner.game.localPlayer == owner || !hiddenFromOpponent) {
				owner.game.localPlayer.ui.PreviewCardInGame(topCard);
			}
		}
	}

	/// <summary>
	/// Empties the list and resets the id, the description and the highlight before a rematch.
	/// </summary>
	public void ClearDataForRematch() {
		contents.Clear();
		topCardDescription = "";
		topCardId = "";
		highlighted = false;
	}

	// protects against server weirdness
	private static void MovementSafetyCheck(DeckCard card, ref CardZone destination) {
		// Acts only when both owners are set and differ. Each of the seven listed opponent zones
		// is mapped to the card owner's zone of the same kind; any other destination keeps its
		// value, and only the warning is logged.
		if (card.owner != null && destination.owner != null && card.owner != destination.owner) {
			Debug.LogWarning("Movement is trying to change card ownership");
			if (destination == card.owner.opponent.waitingRoom) {
				destination = card.owner.waitingRoom;
			}
			if (destination == card.owner.opponent.memory) {
				destination = card.owner.memory;
			}
			if (destination == card.owner.opponent.deck) {
				destination = card.owner.deck;
			}
			if (destination == card.owner.opponent.stock) {
				destination = card.owner.stock;
			}
			if (destination == card.owner.opponent.hand) {
				destination = card.owner.hand;
			}
			if (destination == card.owner.opponent.clock) {
				destination = card.owner.clock;
			}
			if (destination == card.owner.opponent.levelZone) {
				destination = card.owner.levelZone;
			}
		}
	}
}
