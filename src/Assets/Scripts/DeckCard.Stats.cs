/*
 * Works out a card's current game values (color, level, cost, power, soul, traits, names and
 * trigger icons) by starting from the printed values in identity and folding in the card's own
 * appliedEffects plus the effects other cards project onto it, gathered through
 * GetExtraAppliedEffects or the owner's GetAllAppliedEffectsOfType. Most results are cached in
 * saved* fields guarded by dirty* flags: the server recomputes only while a flag is set, and
 * client-only instances just return the saved value. The optional ignoredEffects list is passed
 * down so a caller can leave chosen card effects out of a calculation. The same card data also
 * drives whether a card may be played from hand, what happens on entering or leaving the stage,
 * which timed effects expire at each turn end, and the rich-text preview shown to players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using Mirror;

// This script actually gets added to hidden Network card prefabs at runtime to assign otherwise empty instances the details of a card.
// They are sent to various network clients to let them know what card is in play and where and in what position, etc.
public partial class DeckCard : NetworkBehaviour {

	/// <summary>
	/// Gives the effective color. On a client it returns savedColor, or the printed color while
	/// nothing has been saved. On the server, face-down cards have no color. A recompute starts
	/// from the printed color, and each ChangeColor effect overwrites it. The card's own effects
	/// are read first and those from other cards after, so the last matching effect from another
	/// card wins.
	/// </summary>
	public CardColor GetColor(List<CardEffect> ignoredEffects=null) {

		if (isClientOnly) { // Can skip all this logic on the client
			if (savedColor != CardColor.Undefined) {
				return savedColor;
			}
			return identity.color;
		}

		if (specialFaceDown) {
			return CardColor.Undefined;
		}

		if (dirtyColor) {
			CardColor tempColor = identity.color;

			// Swaps a null list for an empty one so the later calls always receive a list.
			if (ignoredEffects == null) {
				ignoredEffects = new List<CardEffect>();
			}

			List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.ChangesColor);

			foreach (AppliedEffect appliedEffect in appliedEffects) {
				if (appliedEffect.effectType == AppliedEffectType.ChangeColor) {
					Debug.Log("Found ChangeColor");
					// If the text does not parse, Enum.TryParse sets tempColor to the enum's
					// default value rather than keeping the color found so far.
					Enum.TryParse(appliedEffect.stringParam, true, out tempColor);
				}
			}

			foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
				if (appliedEffect.effectType == AppliedEffectType.ChangeColor) {
					Debug.Log("Found ChangeColor");
					Enum.TryParse(appliedEffect.stringParam, true, out tempColor);
				}
			}

			// Caching here means later calls return savedColor until something sets dirtyColor
			// again.
			savedColor = tempColor;
			dirtyColor = false;
			return tempColor;
		}

		return savedColor;
	}

	/// <summary>
	/// A card matches a color if its effective color is that color. It also matches if any
	/// GainColor effect, on itself or coming from another card, names the color, so a card can
	/// count as several colors at once while GetColor still reports only one.
	/// </summary>
	public bool IsColor(CardColor color, List<CardEffect> ignoredEffects=null) {

		if (specialFaceDown) {
			return false;
		}

		if (GetColor(ignoredEffects) == color) {
			return true;
		}

		List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.ChangesColor);

		foreach (AppliedEffect appliedEffect in appliedEffects) {
			if (appliedEffect.effectType == AppliedEffectType.GainColor) {
				Debug.Log("Found GainColor");
				CardColor parsedColor;
				Enum.TryParse(appliedEffect.stringParam, true, out parsedColor);

				if (parsedColor == color) {
					return true;
				}
			}
		}

		foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
			if (appliedEffect.effectType == AppliedEffectType.GainColor) {
				Debug.Log("Found GainColor");
				CardColor parsedColor;
				Enum.TryParse(appliedEffect.stringParam, true, out parsedColor);

				if (parsedColor == color) {
					return true;
				}
			}
		}

		return false;
	}

    /// <summary>
    /// Unlike GetPower, the face-down test comes before the client test, so a face-down card
    /// reports 0 even on clients.
    /// </summary>
    public int GetLevel(List<CardEffect> ignoredEffects = null) {

		if (specialFaceDown) {
			return 0;
		}

		if (isClientOnly) { // Can skip all this logic on the client
			return savedLevel;
		}

		if (dirtyLevel) {

			// SetLevel effects are applied first (the last one found wins), then every ChangeLevel
			// delta is added. For example, printed 2, SetLevel 0 and ChangeLevel +1 gives 1,
			// whatever order the two effects sit in the list.
			int tempLevel = identity.level;

			if (ignoredEffects == null) {
				ignoredEffects = new List<CardEffect>();
			}

			List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.ChangesLevel);
			
			foreach(AppliedEffect appliedEffect in appliedEffects) {
				if (appliedEffect.effectType == AppliedEffectType.SetLevel) {
					tempLevel = appliedEffect.amount;
				}
			}
			foreach(AppliedEffect appliedEffect in appliedEffectsOnOthers) {
				if (appliedEffect.effectType == AppliedEffectType.SetLevel) {
					tempLevel = appliedEffect.amount;
				}
			}
			foreach(AppliedEffect appliedEffect in appliedEffects) {
				if (appliedEffect.effectType == AppliedEffectType.ChangeLevel) {
					tempLevel += appliedEffect.amount;
				}
			}
			foreach(AppliedEffect appliedEffect in appliedEffectsOnOthers) {
				if (appliedEffect.effectType == AppliedEffectType.ChangeLevel) {
					tempLevel += appliedEffect.amount;
				}
			}

			savedLevel = tempLevel;
			dirtyLevel = false;
			return tempLevel;
		}

		return savedLevel;
	}

	/// <summary>
	/// The cost is the printed cost plus the sum of all ChangeCost amounts, on this card and from
	/// others. No bound is applied, so printed 0 with a -1 effect yields -1. The play checks in
	/// CanPlayFromHand compare stock against this value.
	/// </summary>
	public int GetCost(List<CardEffect> ignoredEffects=null) {

		if (specialFaceDown) {
			return 0;
		}

		if (isClientOnly) { // Can skip all this logic on the client
			return savedCost;
		}

		if (dirtyCost) {
			
			if (ignoredEffects == null) {
				ignoredEffects = new List<CardEffect>();
			}

			int tempCost = identity.cost;
			foreach(AppliedEffect appliedEffect in appliedEffects) {
				if (appliedEffect.effectType == AppliedEffectType.ChangeCost) {
					tempCost += appliedEffect.amount;
				}
			}

			List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.ChangesCost);

			foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
				if (appliedEffect.effectType == AppliedEffectType.ChangeCost) {
					tempCost += appliedEffect.amount;
				}
			}

			savedCost = tempCost;
			dirtyCost = false;
			return tempCost;
		}

		return savedCost;
	}

	/// <summary>
	/// The client test comes before the face-down test here, so a face-down card on a client
	/// returns whatever savedPower holds instead of 0.
	/// </summary>
	public int GetPower(List<CardEffect> ignoredEffects=null) {

		if (isClientOnly) { // Can skip all this logic on the client
			return savedPower;
		}

		if (specialFaceDown) {
			return 0;
		}

		if (dirtyPower) {
			
			if (ignoredEffects == null) {
				ignoredEffects = new List<CardEffect>();
			}

			// The power is the printed power plus every ChangePower amount. For example, 3000 with
			// +1000 on the card and +500 from another card gives 4500.
			int tempPower = identity.power;
			foreach(AppliedEffect appliedEffect in appliedEffects) {
				if (appliedEffect.effectType == AppliedEffectType.ChangePower) {
					tempPower += appliedEffect.amount;
				}
			}

			List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.ChangesPower);

			foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
				if (appliedEffect.effectType == AppliedEffectType.ChangePower) {
					tempPower += appliedEffect.amount;
				}
			}

			savedPower = tempPower;
			dirtyPower = false;
			return tempPower;
		}

		return savedPower;
	}

	/// <summary>
	/// Estimates power during the opponent's next turn. It swaps turnPlayer and defendingPlayer on
	/// the shared game object so that the effects from other cards are gathered as if it were the
	/// other player's turn, then restores both fields. From this card's own effects it counts only
	/// ChangePower entries marked untilEndOfOpponentsTurn, while every ChangePower from other cards
	/// is counted.
	/// </summary>
	public int PredictOpponentsTurnPower() {
		
		int tempPower = identity.power;

		Player currentTurnPlayer = owner.game.turnPlayer;
		Player currentDefendingPlayer = owner.game.defendingPlayer;
		owner.game.turnPlayer = currentDefendingPlayer;
		owner.game.defendingPlayer = currentTurnPlayer;

		foreach (AppliedEffect appliedEffect in appliedEffects) {
			if (appliedEffect.effectType == AppliedEffectType.ChangePower && appliedEffect.untilEndOfOpponentsTurn) {
				tempPower += appliedEffect.amount;
			}
		}

		List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(null, GetAppliedType.ChangesPower);

		foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
			if (appliedEffect.effectType == AppliedEffectType.ChangePower) {
				tempPower += appliedEffect.amount;
			}
		}

		// The estimate is written into savedPower, but dirtyPower is set so the next GetPower
		// recomputes the real value instead of returning this estimate.
		savedPower = tempPower;
		dirtyPower = true;

		// The restore must stay paired with the swap above; otherwise the game would carry on with
		// the two players' roles reversed.
		owner.game.turnPlayer =currentTurnPlayer;
		owner.game.defendingPlayer = currentDefendingPlayer;

		return tempPower;
	}

	/// <summary>
	/// Follows the same steps as GetCost: printed soul plus every ChangeSoul amount, cached until
	/// dirtySoul is set.
	/// </summary>
	public int GetSoul(List<CardEffect> ignoredEffects=null) {

		if (specialFaceDown) {
			return 0;
		}

		if (isClientOnly) { // Can skip all this logic on the client
			return savedSoul;
		}

		if (dirtySoul) {
			
			if (ignoredEffects == null) {
				ignoredEffects = new List<CardEffect>();
			}

			int tempSoul = identity.soul;
			foreach(AppliedEffect appliedEffect in appliedEffects) {
				if (appliedEffect.effectType == AppliedEffectType.ChangeSoul) {
					tempSoul += appliedEffect.amount;
				}
			}

			List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.ChangesSoul);

			foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
				if (appliedEffect.effectType == AppliedEffectType.ChangeSoul) {
					tempSoul += appliedEffect.amount;
				}
			}

			savedSoul = tempSoul;
			dirtySoul = false;
			return tempSoul;
		}

		return savedSoul;
	}

	/// <summary>
	/// Finds the first matching effect, searching this card's own effects before those coming from
	/// other cards, so effectFound prefers the card's own entry. By the code, GreatPerformance is
	/// reported only when the card is not in Reverse position and sits in the owner's
	/// middleCenterStage.
	/// </summary>
	public bool HasAppliedEffect(AppliedEffectType effectType, List<CardEffect> ignoredEffects, out AppliedEffect effectFound) { // Returns true and sets effectFound if this card has the applied effect
		effectFound = null;

		if (effectType == AppliedEffectType.GreatPerformance) { // If this is great performance, must be on center stage and reverse to have it
			if (position == CardPosition.Reverse || location != owner.middleCenterStage) {
				return false;
			}
		}

		foreach (AppliedEffect appliedEffect in appliedEffects) { // Find it on this card first
			if (appliedEffect.effectType == effectType) {
				effectFound = appliedEffect;
				return true;
			}
		}

		List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects);

		foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
			if (appliedEffect.effectType == effectType) {
				effectFound = appliedEffect;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Convenience overload for callers that only need the yes/no answer and not the matching
	/// effect.
	/// </summary>
	public bool HasAppliedEffect(AppliedEffectType effectType, List<CardEffect> ignoredEffects=null) {
		AppliedEffect appliedEffect;
		return HasAppliedEffect(effectType, ignoredEffects, out appliedEffect);
	}

	/// <summary>
	/// The checks run in order. A climax needs the climax phase on the owner's turn, an empty
	/// climax area, no CannotPlayClimax effect, and either a matching color or
	/// IgnoreColorRequirement. Any other card is first screened by CannotBePlayed and the event
	/// timing and repeat rules, then tested separately against the main phase and the counter step.
	/// </summary>
	public bool CanPlayFromHand() { // Can use this function to determine whether a card can be played currently.

		if (identity.category == CardCategory.Climax) {
			if (owner.game.phase == Phase.Climax && owner.game.turnPlayer == owner && owner.climax.size == 0 && !owner.CheckForAppliedEffect(AppliedEffectType.CannotPlayClimax) && (owner.HasMatchingColor(this) || HasAppliedEffect(AppliedEffectType.IgnoreColorRequirement))) {
				return true;
			}
			
		} else {

			if (HasAppliedEffect(AppliedEffectType.CannotBePlayed)) {
				return false;
			}
			if (identity.category == CardCategory.Event) {
				bool validForTiming = false;
				// An event qualifies for timing if at least one Event-category written effect has
				// no requirement or passes TestIfStatement.
				foreach(CardEffect cardEffect in writtenEffects) {
					if (cardEffect.category == CardEffectCategory.Event) {
						if (cardEffect.activationRequirement == "" || TestIfStatement(cardEffect.activationRequirement, this)) {
							validForTiming = true;
						}
					}
				}
				if (!validForTiming) {
					return false;
				}

				// One CannotUseEvents effect on any of the owner's stage characters blocks every
				// event.
				foreach(DeckCard stageCard in owner.GetCardsInLocation(GameLocation.Stage)) {
					if (stageCard.HasAppliedEffect(AppliedEffectType.CannotUseEvents)) {
						return false;
					}
				}

				bool playerHasNoRepeatedEventsEffect = false;
				// This scan covers GameLocation.AnyStage, while the CannotUseEvents scan above
				// covers only GameLocation.Stage. The flag only records whether NoRepeatedEvents
				// is present.
				foreach(DeckCard stageCard in owner.GetCardsInLocation(GameLocation.AnyStage)) {
					if (stageCard.HasAppliedEffect(AppliedEffectType.NoRepeatedEvents)) {
						playerHasNoRepeatedEventsEffect = true;
					}
				}
				if (playerHasNoRepeatedEventsEffect) {
					Debug.Log("No Repeated Events");
					// The name is checked against the names played this turn by both players, so
					// an event already played by either side is refused.
					if (owner.cardNamesPlayedThisTurn.Contains(name) || owner.opponent.cardNamesPlayedThisTurn.Contains(name)) {
						Debug.Log("Cannot play repeated event");
						return false;
					}
				}
			}

			// A level 0 card skips the color requirement. Cards above the owner's level never pass
			// this branch.
			if (owner.game.phase == Phase.Main && owner.game.turnPlayer == owner && GetLevel() <= owner.level) { // Check if able to play this character in the main phase
				if (GetLevel() == 0 || owner.HasMatchingColor(this) || HasAppliedEffect(AppliedEffectType.IgnoreColorRequirement)) {
					if (IsEvent()) {
						int costCountingReservedStock = 0;
						foreach(DeckCard stageCard in owner.GetCardsInLocation(GameLocation.Stage)) {
							// A stage card may let markers stand in for stock, either outright or
							// when the condition in the effect's stringParam holds for that stage
							// card.
							bool canSendMarkerInsteadOfStockForEventCost = stageCard.HasAppliedEffect(AppliedEffectType.CanSendMarkerInsteadOfStockForEventCost);
							AppliedEffect appliedEffect;
							if (!canSendMarkerInsteadOfStockForEventCost && stageCard.HasAppliedEffect(AppliedEffectType.CanSendMarkerInsteadOfStockForEventCostIf, null, out appliedEffect)) {
								if (TestIfStatement(appliedEffect.stringParam, stageCard)) {
									canSendMarkerInsteadOfStockForEventCost = true;
								}
							}
							if (canSendMarkerInsteadOfStockForEventCost) {
								// Each such card adds its slot's size minus itself. For example, a
								// slot holding the card and 2 markers has size 3 and adds 2, so 1
								// stock plus 2 markers covers a cost of 3.
								costCountingReservedStock += stageCard.location.size-1;
							}
						}
						
						if (costCountingReservedStock + owner.stock.size >= GetCost()) {
							return true;
						}
						
					}

					if (owner.stock.size >= GetCost()) {
						return true;
					}
				}
			}

			// In the counter step only the defending player may play. Events are exempt from the
			// color requirement here, whereas in the main phase they must match color.
			if (owner.game.phase == Phase.Attack && owner.game.combatStep == CombatStep.Counter) { // Check if able to play this character in the counter step
				if (owner.game.defendingPlayer == owner && GetLevel() <= owner.level) {
					if (GetLevel() == 0 || IsEvent() || owner.HasMatchingColor(this) || HasAppliedEffect(AppliedEffectType.IgnoreColorRequirement)) {
						if (IsEvent()) {
							int costCountingReservedStock = 0;
							foreach(DeckCard stageCard in owner.GetCardsInLocation(GameLocation.Stage)) {
								bool canSendMarkerInsteadOfStockForEventCost = stageCard.HasAppliedEffect(AppliedEffectType.CanSendMarkerInsteadOfStockForEventCost);
								AppliedEffect appliedEffect;
								if (!canSendMarkerInsteadOfStockForEventCost && stageCard.HasAppliedEffect(AppliedEffectType.CanSendMarkerInsteadOfStockForEventCostIf, null, out appliedEffect)) {
									if (TestIfStatement(appliedEffect.stringParam, stageCard)) {
										canSendMarkerInsteadOfStockForEventCost = true;
									}
								}
								if (canSendMarkerInsteadOfStockForEventCost) {
									costCountingReservedStock += stageCard.location.size-1;
								}
							}
						
							if (costCountingReservedStock + owner.stock.size >= GetCost()) {
								return true;
							}
						}

						if (owner.stock.size >= GetCost()) {
							return true;
						}
					}
				}
			}
		}



		return false;
	}

	/// <summary>
	/// Movement permission is decided entirely by the "CanMove" rule in TestIfStatement.
	/// </summary>
	public bool CanMove(List<CardEffect> ignoredEffects=null) {
		return TestIfStatement("CanMove", ignoredEffects:ignoredEffects);
	}

	/// <summary>
	/// Returns the first card GetCardsInLocation reports as facing this one, or null when there is
	/// none.
	/// </summary>
	public DeckCard GetFacing() {
		List<DeckCard> facingCards = owner.GetCardsInLocation(GameLocation.Facing, this);
		if (facingCards.Count > 0) {
			return facingCards[0];
		}
		return null;
	}

	/// <summary>
	/// Resets the stage-only state when the card leaves the stage. The stage UI is hidden locally,
	/// and on the server also on clients through the RPC. Applied effects are cleared so that
	/// stage-only modifiers do not follow the card. The card is set back to Stand, and any effects
	/// the owner had scheduled for it are dropped.
	/// </summary>
	public void LeaveStage() {
		onStage = false;
		playedThisTurn = false;
		stageUI.SetActive(false);

		if (isServer) {
			Rpc_SetStageUIActive(false);
		}

		DirtyStats();

		appliedEffects.Clear();
		StartCoroutine(ChangeBattlePosition(CardPosition.Stand));

		owner.UpdateStageStats();

		dontStandDuringNextStandPhase = false;

		owner.RemoveScheduledEffectsForCard(this);

		UpdatePreviewText();

		// If the card was the current attacker, the game is told to skip to the end of the battle.
		if (owner.attackingCharacter == this) {
			owner.game.skipToEndOfBattle = true;
		}
	}

	/// <summary>
	/// The stage UI is shown only for characters, but every card entering the stage gets onStage
	/// set and triggers the owner's stage stats refresh.
	/// </summary>
	public void EnterStage() {
		onStage = true;

		if (IsCharacter()) {
			stageUI.SetActive(true);

			if (isServer) {
				Rpc_SetStageUIActive(true);
			}
		}

		owner.UpdateStageStats();

		dontStandDuringNextStandPhase = false;

		UpdatePreviewText();
	}

	/// <summary>
	/// Loops over a ToArray copy because removing items from a List while enumerating it directly
	/// would throw. Every effect loses its appliedThisTurn mark, EndOfTurn effects are dropped, and
	/// the per-turn flags are reset.
	/// </summary>
	void OnEndTurn() {
		foreach (AppliedEffect appliedEffect in appliedEffects.ToArray()) {
			appliedEffect.appliedThisTurn = false;
			if (appliedEffect.until == AppliedEffect.Until.EndOfTurn) {
				appliedEffects.Remove(appliedEffect);
			}
		}

		playedThisTurn = false;
		hasBeenUsed = false;
		hasBeenRested = false;
	}

	/// <summary>
	/// Runs before OnEndTurn so appliedThisTurn still reflects this turn. An EndOfYourNextTurn
	/// effect applied during this turn survives, and is removed at the end of the owner's following
	/// turn.
	/// </summary>
	public void OnEndMyTurn() {
		foreach (AppliedEffect appliedEffect in appliedEffects.ToArray()) {
			if (appliedEffect.until == AppliedEffect.Until.EndOfYourNextTurn && !appliedEffect.appliedThisTurn) {
				appliedEffects.Remove(appliedEffect);
			}
			// One effect can meet both conditions; the second Remove then finds nothing and does
			// no harm.
			if (appliedEffect.untilEndOfOpponentsTurn && appliedEffect.opponentsEffect && !appliedEffect.appliedThisTurn) {
				appliedEffects.Remove(appliedEffect);
			}
		}

		OnEndTurn();
	}

	/// <summary>
	/// Drops this side's own untilEndOfOpponentsTurn effects unless they were applied during the
	/// turn that is ending. The effects marked opponentsEffect are handled instead in OnEndMyTurn.
	/// </summary>
	public void OnEndOpponentsTurn() {
		foreach (AppliedEffect appliedEffect in appliedEffects.ToArray()) {
			if (appliedEffect.untilEndOfOpponentsTurn && !appliedEffect.opponentsEffect && !appliedEffect.appliedThisTurn) {
				appliedEffects.Remove(appliedEffect);
			}
		}

		OnEndTurn();

		owner.UpdateStageStats(); // Update to remove bonuses given by this character
	}

	/// <summary>
	/// "any" and "none" are matched without regard to case, but other traits must match exactly,
	/// including case.
	/// </summary>
	public bool HasTrait(string trait, List<CardEffect> ignoredEffects) {

		if (specialFaceDown) {
			return false;
		}

		if (trait.ToLower() == "any") {
			return true;
		}
		if (trait.ToLower() == "none") {
			return GetTraits(ignoredEffects).Count == 0;
		}

		return GetTraits(ignoredEffects).Contains(trait);
	}

	/// <summary>
	/// The cache is used only while the card is on stage or in the owner's hand. Elsewhere the
	/// traits are always recomputed. A copy is returned so callers cannot change savedTraits.
	/// </summary>
	public List<string> GetTraits(List<CardEffect> ignoredEffects=null) {
		if (!dirtyTraits) {
			if (onStage || (owner != null && location == owner.hand)) { // Saves traits when you can't gain/lose traits easily
			 	return new List<string>(savedTraits);
			}
		}

		List<string> tempTraits = new List<string>();

		// The face-down and LoseAllTraits early returns give an empty list without updating the
		// cache.
		if (specialFaceDown) {
			return tempTraits;
		}

		if (ignoredEffects == null) {
			ignoredEffects = new List<CardEffect>();
		}

		List<AppliedEffect> appliedEffectsOnOthers = new List<AppliedEffect>();

		if (owner) {
			appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.ChangesTraits);
		
			foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
				if (appliedEffect.effectType == AppliedEffectType.LoseAllTraits) {
					return tempTraits;
				}
			}

			foreach (AppliedEffect appliedEffect in appliedEffects) {
				if (appliedEffect.effectType == AppliedEffectType.LoseAllTraits) {
					return tempTraits;
				}
			}
		}

		// If the opponent has CharactersInOpponentsDeckLoseAllTraits, a character in the owner's
		// deck has no traits, and that empty result is cached.
		if (owner != null && realLocation == owner.deck && IsCharacter() && owner.opponent.CheckForAppliedEffect(AppliedEffectType.CharactersInOpponentsDeckLoseAllTraits)) {
			savedTraits = tempTraits.ToArray();
			dirtyTraits = false;

			return tempTraits;
		}

		// Reads three printed trait slots, so identity.traits must hold at least three entries.
		// Null or empty slots are skipped.
		for (int i=0; i<3; i++) {
			if (identity.traits[i] != null && identity.traits[i] != "") {
				tempTraits.Add(identity.traits[i]);
			}
		}

		if (owner == null) {
			savedTraits = tempTraits.ToArray();
			dirtyTraits = false;

			return tempTraits;
		}

		owner.GetAllAppliedEffectsOfType(
			new AppliedEffectType[] {
				AppliedEffectType.GiveOtherCardsTraitAnywhere,
				AppliedEffectType.GiveOtherCardsAllOpponentsTraits,
				AppliedEffectType.CopyTraitsFrom
			},
			ignoredEffects, out List<DeckCard> cards, out List<AppliedEffect> appliedEffectList,
			GetAppliedType.ChangesTraits
		);

		// appliedEffectList[i] and cards[i] are parallel lists; cards[i] is the card that holds
		// the i-th effect and is the card against which its condition is tested.
		for (int i=0; i<appliedEffectList.Count; i++) {

			if (appliedEffectList[i].effectType == AppliedEffectType.GiveOtherCardsTraitAnywhere) {
				// stringParam must hold a space: the text before it is the trait, with underscores
				// turned into spaces, and the rest is the condition. For example, "Big_Cat cond"
				// gives the trait "Big Cat" and the condition "cond".
				string traitGivenString = appliedEffectList[i].stringParam.Substring(0,appliedEffectList[i].stringParam.IndexOf(" "));
				traitGivenString = traitGivenString.Replace("_", " ");
				string cardConditionString = appliedEffectList[i].stringParam.Substring(appliedEffectList[i].stringParam.IndexOf(" ")+1);

				if (TestIfStatement(cardConditionString, cards[i], ignoredEffects: ignoredEffects)) {
					if (!tempTraits.Contains(traitGivenString)) {
						tempTraits.Add(traitGivenString);
					}
				}
			}

			if (appliedEffectList[i].effectType == AppliedEffectType.GiveOtherCardsAllOpponentsTraits) {

				if (TestIfStatement(appliedEffectList[i].stringParam, cards[i], ignoredEffects:ignoredEffects)) {
					List<string> opponentsTraits = new List<string>();

					// Gathers the union of the traits of the opponent's stage characters by
					// calling GetTraits on each of them.
					foreach (DeckCard opponentsCharacter in owner.opponent.GetCardsInLocation(GameLocation.Stage, this)) {
						foreach (string trait in opponentsCharacter.GetTraits(ignoredEffects)) {
							if (!opponentsTraits.Contains(trait)) {
								opponentsTraits.Add(trait);
							}
						}
					}

					foreach (string trait in opponentsTraits) {
						if (!tempTraits.Contains(trait)) {
							tempTraits.Add(trait);
						}
					}
				}
			}
		
			// Here the other stage card runs the test with this card as the argument, and every
			// card that passes contributes all of its traits.
			if (appliedEffectList[i].effectType == AppliedEffectType.CopyTraitsFrom) {
				foreach (DeckCard deckCard in owner.GetCardsInLocation(GameLocation.AnyStage)) {
					if (deckCard != this && deckCard.TestIfStatement(appliedEffectList[i].stringParam, this, ignoredEffects:ignoredEffects)) {
						foreach (string trait in deckCard.GetTraits(ignoredEffects)) {
							if (!tempTraits.Contains(trait)) {
								tempTraits.Add(trait);
							}
						}
					}
				}
			}
			
		}

		// Gains are applied from other cards first and then from this card, skipping duplicates.
		// Losses come after every gain, so a trait that is both given and lost ends up absent.
		foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
			if (appliedEffect.effectType == AppliedEffectType.GiveTrait && !tempTraits.Contains(appliedEffect.stringParam)) {
				if (realLocation == owner.deck && name.Contains("Roxas")) {
					Debug.Log("Roxas should be gaining the " + appliedEffect.stringParam + " trait in the deck.");
				}
				tempTraits.Add(appliedEffect.stringParam);
			}
		}

		foreach (AppliedEffect appliedEffect in appliedEffects) {
			if (appliedEffect.effectType == AppliedEffectType.GiveTrait && !tempTraits.Contains(appliedEffect.stringParam)) {
				tempTraits.Add(appliedEffect.stringParam);
			}
		}

		foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
			if (appliedEffect.effectType == AppliedEffectType.LoseTrait && tempTraits.Contains(appliedEffect.stringParam)) {
				tempTraits.Remove(appliedEffect.stringParam);
			}
		}

		foreach (AppliedEffect appliedEffect in appliedEffects) {
			if (appliedEffect.effectType == AppliedEffectType.LoseTrait && tempTraits.Contains(appliedEffect.stringParam)) {
				tempTraits.Remove(appliedEffect.stringParam);
			}
		}

		savedTraits = tempTraits.ToArray();
		dirtyTraits = false;

		return tempTraits;
	}

	/// <summary>
	/// A tag counts whether it is printed on the card identity or was added at runtime to
	/// extraTags.
	/// </summary>
	public bool HasTag(AICardTags tag) {
		return identity.aiTags.Contains(tag) || extraTags.Contains(tag);
	}

	public bool SameIdentity(DeckCard other) {
		if (other == null) {
			return false;
		}
		return identity.SameCard(other.identity);
	}

	public bool IsComboWith(DeckCard other) {
		return identity.IsComboWith(other.identity);
	}

	/// <summary>
	/// Counts partners among who's hand and stage cards, excluding this card itself.
	/// </summary>
	public int CountCombo(Player who) { // Number of who's cards in hand and on stage that combo with this card
		List<DeckCard> cards = who.GetCardsInLocation(GameLocation.Hand);
		cards.AddRange(who.GetCardsInLocation(GameLocation.Stage));
		int count = 0;
		foreach (DeckCard card in cards) {
			if (card != this && IsComboWith(card)) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// For each partner, the higher of the two levels is taken, and the result is the highest of
	/// these across all partners. For example, this card at level 1 with partners at levels 2 and 0
	/// gives 2.
	/// </summary>
	public int GetComboLevel(Player who) { // Level from which this card's combo with who's cards can be used, 0 without a partner
		int level = 0;
		foreach (DeckCard card in who.myCards) {
			if (card != this && IsComboWith(card)) {
				level = Mathf.Max(level, Mathf.Max(GetLevel(), card.GetLevel()));
			}
		}
		return level;
	}

	/// <summary>
	/// A tie counts as reversed. For example, 3000 + 500 against a facing card of 3500 returns
	/// true. With no facing card it always returns false.
	/// </summary>
	public bool WouldBeReversed(int powerChange) {
		DeckCard facing = GetFacing();
		return facing != null && GetPower() + powerChange <= facing.GetPower();
	}

	/// <summary>
	/// The card can attack unless CannotAttack applies or all three kinds of attack (frontal, side
	/// and direct) are blocked.
	/// </summary>
	public bool CanAttackAnything() {
		return !HasAppliedEffect(AppliedEffectType.CannotAttack) && !(HasAppliedEffect(AppliedEffectType.CannotFrontalAttack) && HasAppliedEffect(AppliedEffectType.CannotSideAttack) && HasAppliedEffect(AppliedEffectType.CannotDirectAttack));
	}

	public bool HasFriendsInLocation(GameLocation location) {
		foreach (DeckCard card in owner.GetCardsInLocation(location)) {
			if (card != this && IsComboWith(card)) {
				return true;
			}
		}
		return false;
	}

	public WeissCard GetIdentity() {
		return identity;
	}

	public string name {
		get {
			return identity.name;
		}
	}

	public string id {
		get {
			return identity.id;
		}
	}

	/// <summary>
	/// Printed value straight from identity, untouched by effects, unlike GetLevel.
	/// </summary>
	public int originalLevel {
		get {
			return identity.level;
		}
	}

	/// <summary>
	/// Printed value straight from identity, untouched by effects, unlike GetPower.
	/// </summary>
	public int originalPower {
		get {
			return identity.power;
		}
	}
	public int backupValue {
		get {
			return identity.backupValue;
		}
	}

	/// <summary>
	/// Only acts in Online mode. The owner sees any face-up card that has a location; the opponent
	/// also needs that location not to be hiddenFromOpponent.
	/// </summary>
	public void UpdateOnlineVisibility() {
		if (owner && owner.game.gameMode == GameManager.GameMode.Online) {
			online_visibleToOwner = faceUp && location != null;

			online_visibleToOpponent = faceUp && location != null && !location.hiddenFromOpponent;
		}
	}

	/// <summary>
	/// When this card is the top card of its stage location, the text is also copied to the
	/// location so the slot can show it.
	/// </summary>
	public void UpdatePreviewText() {
		savedPreviewText = GetCardPreviewText();
		
		if (onStage && location != null && location.topCard == this) {
			location.topCardDescription = savedPreviewText;
		}
	}

	/// <summary>
	/// Builds TextMeshPro rich text. Printed traits that are currently lost are struck through,
	/// gained traits follow in blue, then come extra effects with visible text, then red notes on
	/// the card's state, and finally the printed text in black, passed through
	/// identity.EnrichenText.
	/// </summary>
	string GetCardPreviewText() {
		string previewText = "";
		if (IsCharacter() || identity.traits[0] != "") {
			List<string> traits = GetTraits();

			foreach (string printedTrait in identity.traits) {
				if (printedTrait != "") {
					if (!traits.Contains(printedTrait)) {
						previewText += "<s>";
					}
					previewText += "«" + printedTrait + "» ";
					if (!traits.Contains(printedTrait)) {
						previewText += "</s>";
					}
				}
			}

			previewText += "<color=#0000FF>";

			foreach (string trait in traits) { // Show traits gained/not in printed text
				// A trait counts as gained when it is in none of the three printed slots.
				if (identity.traits[0] != trait && identity.traits[1] != trait && identity.traits[2] != trait) {
					previewText += "«" + trait + "» ";
				}
			}
			previewText += "\n";
			previewText += "</color>";
		}

		previewText += "<color=#0000FF>";
		foreach (CardEffect cardEffect in ListAllEffects()) {
			// Skips effects already in the printed text, and also effects with empty text.
			if (!writtenEffects.Contains(cardEffect) && cardEffect.text != "") { // Do not include effects such as opponent's that do not display
				previewText += cardEffect.text + "\n";
			}
		}

		if (owner != null) {
			previewText += "<color=#FF0000>";

			// These notes appear only while the card is in the owner's hand, and the notes below
			// only while it is on stage.
			if (location == owner.hand) {
				if (HasAppliedEffect(AppliedEffectType.IgnoreColorRequirement)) {
					previewText += "* May be played ignoring color requirement.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.GainCounter)) {
					previewText += "* Gains counter icon (can be played during the backup step).\n";
				}
			}

			if (onStage) {
				if (HasAppliedEffect(AppliedEffectType.CannotMove) || HasAppliedEffect(AppliedEffectType.CannotMoveExceptBy)) {
					previewText += "* Cannot move.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.CannotStand)) {
					previewText += "* Cannot stand during the stand phase.\n";
				}
				
				if (dontStandDuringNextStandPhase) {
					previewText += "* Will not stand during the next stand phase.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.FreeSideAttack)) {
					previewText += "* May side attack without soul penalty.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.CannotAttack)) {
					previewText += "* Cannot attack.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.CannotFrontalAttack)) {
					previewText += "* Cannot frontal attack.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.CannotSideAttack)) {
					previewText += "* Cannot side attack.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.CannotDirectAttack)) {
					previewText += "* Cannot direct attack.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.CannotBeChosen)) {
					previewText += "* Cannot be chosen by opponent's effects.\n";
				}

				if (HasAppliedEffect(AppliedEffectType.CannotDealDamage)) {
					previewText += "* Cannot deal damage to players.\n";
				}
			}

			// Effects from other cards are combined with this card's own for the color, cost and
			// name notes.
			List<AppliedEffect> allAppliedEffects = GetExtraAppliedEffects(null, GetAppliedType.AllEffects);

			foreach (AppliedEffect appliedEffect in appliedEffects) {
				allAppliedEffects.Add(appliedEffect);
			}

			foreach (AppliedEffect appliedEffect in allAppliedEffects) {
				if (appliedEffect.effectType == AppliedEffectType.GainColor) {
					previewText += "* This card is also " + appliedEffect.stringParam + ".\n";
				}

				if (appliedEffect.effectType == AppliedEffectType.ChangeColor) {
					previewText += "* This card's color has changed to " + appliedEffect.stringParam + ".\n";
				}

				if (appliedEffect.effectType == AppliedEffectType.ChangeCost) {
					// The cost note shows the size of the change, so -1 reads "decreased by 1". An
					// amount of 0 adds nothing.
					if (appliedEffect.amount > 0) {
						previewText += "* This card's cost is increased by " + appliedEffect.amount + ".\n";
					}
					if (appliedEffect.amount < 0) {
						previewText += "* This card's cost is decreased by " + -appliedEffect.amount + ".\n";
					}
				}

				if (appliedEffect.effectType == AppliedEffectType.GainName) {
					previewText += "* This card's name is also treated as \"" + appliedEffect.stringParam + "\".\n";
				}
			}
		}
		previewText += "<color=#000000>";

		previewText += identity.text;

		previewText = identity.EnrichenText(previewText);

		return previewText;

	}

	/// <summary>
	/// The cache is read and written only for calls without an ignore list, so a filtered call
	/// never replaces savedNames. On a cache hit the savedNames list itself is returned, so callers
	/// must not modify it.
	/// </summary>
	public List<string> GetAllNames(List<CardEffect> ignoredEffects = null) { // Returns a list of this card's name and any other names added by effects
		bool unfiltered = ignoredEffects == null || ignoredEffects.Count == 0;
		if (!dirtyNames && unfiltered) {
			return savedNames;
		}

		if (ignoredEffects == null) {
			ignoredEffects = new List<CardEffect>();
		}

		List<string> tempNames = new List<string>();

		// A face-down card has no names, and that empty result is not cached.
		if (specialFaceDown) {
			return tempNames;
		}

		// The printed name always comes first, followed by every GainName value from other cards
		// and then from this card. Duplicates are not removed.
		tempNames.Add(name);

		if (owner != null) {
			List<AppliedEffect> appliedEffectsOnOthers = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.AllEffects);

			foreach (AppliedEffect appliedEffect in appliedEffects) {
				appliedEffectsOnOthers.Add(appliedEffect);
			}

			foreach (AppliedEffect appliedEffect in appliedEffectsOnOthers) {
				if (appliedEffect.effectType == AppliedEffectType.GainName) {
					tempNames.Add(appliedEffect.stringParam);
				}
			}
		}

		if (unfiltered) {
			dirtyNames = false;
			savedNames = tempNames;
		}
		return tempNames;
	}

	/// <summary>
	/// Returns true as soon as any name of this card appears among the other card's names, counting
	/// names gained from effects.
	/// </summary>
	public bool SameNameAs(DeckCard other, List<CardEffect> ignoredEffects = null) { // Can be used to see if two cards are the same card by name (including name gains)
		if (specialFaceDown) {
			return false;
		}

		if (ignoredEffects == null) {
			ignoredEffects = new List<CardEffect>();
		}
		List<string> names = GetAllNames(ignoredEffects);
		List<string> otherNames = other.GetAllNames(ignoredEffects);
		foreach (string name in names) {
			if (otherNames.Contains(name)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The comparison ignores case and surrounding whitespace on both sides.
	/// </summary>
	public bool HasName(string str, List<CardEffect> ignoredEffects = null) {
		
		if (specialFaceDown) {
			return false;
		}

		if (ignoredEffects == null) {
			ignoredEffects = new List<CardEffect>();
		}
		List<string> names = GetAllNames(ignoredEffects);
		foreach (string name in names) {
			if (name.ToLower().Trim() == str.ToLower().Trim()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A face-down card has no icons. Unfiltered calls use a cached array and return a copy of it.
	/// Otherwise the printed trigger comes first, then the conditional icon if its condition
	/// passes, then one icon for each passing AddToOtherCardsTriggerIcon effect.
	/// </summary>
	public List<TriggerIcon> GetTriggerIcons(List<CardEffect> ignoredEffects=null) {
		List<TriggerIcon> triggerIcons = new List<TriggerIcon>();

		if (specialFaceDown) {
			return triggerIcons;
		}

		bool unfiltered = ignoredEffects == null || ignoredEffects.Count == 0;
		if (!dirtyTriggerIcon && unfiltered) {
			return new List<TriggerIcon>(savedTriggerIcons);
		}
		
		triggerIcons.Add(identity.trigger);

		if (owner && identity.conditionalTrigger != null && TestIfStatement(identity.conditionalTrigger.condition, this, ignoredEffects:ignoredEffects)) {
			triggerIcons.Add(identity.conditionalTrigger.icon);
		}

		if (owner) {
			// These effects are gathered with a null ignore list, so the caller's ignoredEffects
			// reach only the condition tests and do not exclude the effects themselves.
			owner.GetAllAppliedEffectsOfType(AppliedEffectType.AddToOtherCardsTriggerIcon, null, out List<DeckCard> cardsWithEffect, out List<AppliedEffect> appliedEffectList);

			for (int i=0; i<appliedEffectList.Count; i++) {
				if (TestIfStatement(appliedEffectList[i].stringParam, cardsWithEffect[i], ignoredEffects:ignoredEffects)) {
					// The effect's amount is cast directly to a TriggerIcon value.
					triggerIcons.Add((TriggerIcon)appliedEffectList[i].amount);
				}
			}
		}

		if (unfiltered) {
			savedTriggerIcons = triggerIcons.ToArray();
			dirtyTriggerIcon = false;
		}

		return triggerIcons;
	}

	/// <summary>
	/// Reads only this card's own TempLabel effects, in list order. Labels from other cards are not
	/// included.
	/// </summary>
	public List<string> GetTempLabels() {
		List<string> tempLabels = new List<string>();

		foreach (AppliedEffect appliedEffect in appliedEffects) {  // Add all labels to the temp list
			if (appliedEffect.effectType == AppliedEffectType.TempLabel) {
				tempLabels.Add(appliedEffect.stringParam);
			}
		}

		return tempLabels;
	}
}
